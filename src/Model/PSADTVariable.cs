/*
 * Represents a named script variable with a current value, a default and flags for whether it is
 * required or in use. Its setters raise change notifications. DefaultValue and IsUsed feed back
 * into Value, so an empty value picks up the default.
 */
using System.Collections.Generic;

namespace PSADTPackageWizard.Model
{
    public class PSADTVariable : PSADTObject
    {
        public PSADTVariable()
            : base()
        {

        }

        public PSADTVariable(string name)
            : base(name)
        {
            // Replace removes every "$", not only the leading one, so "$app$Name" becomes
            // "appName".
            Name = name.StartsWith("$") ? name.Replace("$", "") : name;
            DataType = "string";
            IsMandatory = false;
            PossibleValues = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Chains through the (name, value) constructor with the description as its value, so Value
        /// briefly holds the description until the assignment below replaces it.
        /// </summary>
        public PSADTVariable(string name, string description, string value)
            : this(name, description)
        {
            Name = name.StartsWith("$") ? name.Replace("$", "") : name;
            Description = description;
            Value = value;
            DataType = "string";
            IsMandatory = false;
            PossibleValues = new System.Collections.Generic.List<string>();
        }

        public PSADTVariable(string name, string value)
            : this(name)
        {
            Name = name.StartsWith("$") ? name.Replace("$", "") : name;
            Value = value;
            DataType = "string";
            IsMandatory = false;
            PossibleValues = new System.Collections.Generic.List<string>();
        }

        private string _value = "";
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        /// <summary>
        /// For example Name "appName" and Value "Foo" give $appName = "Foo".
        /// </summary>
        public override string ToString()
        {
            return string.Format("${0} = \"{1}\"", Name, Value);
        }

        // will be prepended with $
        public string FullName
        {
            get
            {
                return "$" + Name;
            }
        }

        private bool _isUsed;
        public bool IsUsed
        {
            get
            {
                // A mandatory variable always reports as used, whatever was last assigned here.
                return _isUsed || this.IsMandatory;
            }
            set
            {
                _isUsed = value;

                // Re-assigning DefaultValue runs its setter, which raises a notification and
                // refills an empty Value from the default.
                if (_isUsed == false)
                    this.DefaultValue = this.DefaultValue;

                NotifyPropertyChanged("IsUsed");
            }
        }

        private string _dataType;
        public string DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                _dataType = value;
                NotifyPropertyChanged("DataType");
            }
        }

        private string _defaultValue = "";
        public string DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                _defaultValue = value;
                NotifyPropertyChanged("DefaultValue");

                // init value with default value if nothing is there
                if (this.Value == "" && _defaultValue != "")
                    this.Value = _defaultValue;
            }
        }

        private bool _isMandatory;
        public bool IsMandatory
        {
            get
            {
                return _isMandatory;
            }
            set
            {
                _isMandatory = value;
                NotifyPropertyChanged("IsMandatory");
            }
        }

        private List<string> _possibleValues;
        public List<string> PossibleValues
        {
            get
            {
                return _possibleValues;
            }
            set
            {
                _possibleValues = value;
                NotifyPropertyChanged("PossibleValues");
            }
        }
    }
}
