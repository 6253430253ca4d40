/*
 * Generic repository for reference-type entities: get by key, save, delete, and reload one or all.
 */
namespace PSADTPackageWizard.Model
{
    public interface IRepository<TEntity,TKey> where TEntity : class
    {
        TEntity GetById(TKey id);
        void Save(TEntity entity);
        void Delete(TEntity entity);

        void Reload(TEntity entity);
        void Reload();
    }
}
