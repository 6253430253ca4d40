/*
 * Identifies a package or a container by a GUID, a path, or both. Two identifiers are equal when
 * they share the same non-empty GUID or the same non-empty path, so a path-only identifier matches
 * a full one that has that path.
 */
using System;

namespace PSADTPackageWizard.Model
{
    public class FilesystemEntityID
    {
        public Guid ID { get; private set; }
        public string Path { get; set; }
        public FilesystemEntityID(Guid id, string path)
        {
            this.ID = id;
            this.Path = path;
        }

        public FilesystemEntityID(Guid id)
        {
            this.ID = id;
            this.Path = string.Empty;
        }

        public FilesystemEntityID(string path)
        {
            this.ID = Guid.Empty;
            this.Path = path;
        }

        public override bool Equals(object obj)
        {
            FilesystemEntityID entityID = obj as FilesystemEntityID;
            if (entityID == null) return false;
            bool idEquals = ID != Guid.Empty && ID.Equals(entityID.ID);
            bool pathEquals = Path != null && Path != string.Empty && Path == entityID.Path;
            return idEquals || pathEquals;
        }

        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }

        public override string ToString()
        {
            // The text is the GUID followed by a hyphen and the path when the path is non-empty,
            // and GetHashCode hashes that same string.
            string id = ID.ToString();

            if (Path != null && Path != string.Empty)
                id = id + "-" + this.Path;

            return id;
        }
    }
}
