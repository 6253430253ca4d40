/*
 * Base model carrying a Name and a Description that raise change notifications when set. Wherever
 * it is converted to text, such as in list controls, it shows as its Name.
 */
namespace PSADTPackageWizard.Model
{
    public class PSADTObject : BaseModel
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.NotifyPropertyChanged("Name");
            }
        }


        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                this.NotifyPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Leaves both Name and Description null.
        /// </summary>
        public PSADTObject() { }
        public PSADTObject(string name)
        {
            this.Name = name;
        }
        public PSADTObject(string name, string description) : this(name)
        {
            this.Description = description;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
