using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
namespace PSADTPackageWizard.Model
{
    /// <summary>
    /// Base class for models
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies clients that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // Validation runs only when someone is subscribed to PropertyChanged. Without a
            // subscriber, neither Validate nor the event runs.
            if (PropertyChanged != null)
            {
                Validate(propertyName);
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;


        public Dictionary<String, List<String>> ValidationErrors = new Dictionary<String, List<String>>();

        /// <summary>
        /// Never returns null, because an unknown or null property name yields an empty list, which
        /// is what WPF bindings expect.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            //if the errors dictionary contains the requested propertyName then return it otherwise return a new list
            if (propertyName != null && ValidationErrors.ContainsKey(propertyName))
                return ValidationErrors[propertyName];
            else
                return new List<String>();
        }

        public bool HasErrors
        {
            //get whether any of the lists in the dictionary contain at least 1 item
            get
            {
                // A key whose list is empty does not count as an error.
                var propertyErrorList = ValidationErrors.Values.FirstOrDefault(f => f.Count > 0);
                return propertyErrorList != null;
            }
        }


        /// <summary>
        /// Adds the message to the property's list, skipping duplicates, then raises ErrorsChanged.
        /// Nothing in this class ever removes an entry.
        /// </summary>
        public void NotifyPropertyError(String propertyName, String errorMessage)
        {
            if (ValidationErrors.ContainsKey(propertyName))
            {
                if (!ValidationErrors[propertyName].Contains(errorMessage))
                        ValidationErrors[propertyName].Add(errorMessage);
            }
            else
            {
                ValidationErrors.Add(propertyName, new List<string>(){errorMessage});
            }

            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public virtual void Validate()
        {

        }
        public virtual void Validate(String propertyName)
        {

        }
    }
}
