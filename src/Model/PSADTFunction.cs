/*
 * Holds one parsed toolkit function. The name and full help text come from PSADTObject; this class
 * adds a one-line summary, the documented parameters and the example lines, each raising a change
 * notification when replaced. Every constructor goes through the name-only one, which creates
 * empty collections so a parser can add parameters and examples straight away.
 */
using System.Collections.ObjectModel;

namespace PSADTPackageWizard.Model
{
    public class PSADTFunction : PSADTObject
    {
        private string _shortDescription;
        public string ShortDescription
        {
            get { return _shortDescription; }
            set
            {
                _shortDescription = value;
                this.NotifyPropertyChanged("ShortDescription");
            }
        }

        private ObservableCollection<PSADTVariable> _parameters;
        /// <summary>
        /// Replacing the collection notifies through this setter; adding to it relies on the
        /// collection's own change events.
        /// </summary>
        public ObservableCollection<PSADTVariable> Parameters
        {
            get { return _parameters; }
            set
            {
                _parameters = value;
                this.NotifyPropertyChanged("Parameters");
            }
        }

        private ObservableCollection<string> _examples;

        public ObservableCollection<string> Examples
        {
            get { return _examples; }
            set
            {
                _examples = value;
                this.NotifyPropertyChanged("Examples");
            }
        }

        public PSADTFunction(string name) : base(name)
        {
            this.Name = name;
            this.ShortDescription = "";
            this.Parameters = new ObservableCollection<PSADTVariable>();
            this.Examples = new ObservableCollection<string>();
        }
        public PSADTFunction(string name, string description) : this(name)
        {
            this.Description = description;
        }
        public PSADTFunction(string name, string description, string shortDescription) : this(name)
        {
            this.Description = description;
            this.ShortDescription = shortDescription;
        }
    }
}
