using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Animation;

namespace PSADTPackageWizard.ViewModel
{
    /// <summary>
    /// Base for all view models. Provides property change notification and per-property validation
    /// messages kept in ValidationErrors.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            // A null name, or a property with no entry, gets an empty list rather than null.
            if (propertyName != null && ValidationErrors.ContainsKey(propertyName))
                return ValidationErrors[propertyName];
            else
                return new List<string>();
        }

        public bool HasErrors
        {
            get
            {
                // True when any property has at least one message. A key holding an empty list
                // does not count.
                return ValidationErrors.Values.FirstOrDefault(f => f.Count > 0) != null;
            }
        }

        /// <summary>
        /// Assigns a property error the desired error message and fires the ErrorsChanged event.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="errorMessage"></param>
        public void NotifyPropertyError(string propertyName, string errorMessage)
        {
            // Do we have an error flag on the property yet?
            if (ValidationErrors.ContainsKey(propertyName))
            {
                // If the error isn't already asscoiated with the field, add it.
                if (!ValidationErrors[propertyName].Contains(errorMessage))
                    ValidationErrors[propertyName].Add(errorMessage);
            }
            // This property has no errors yet, add one.
            else
            {
                // A message already listed for a property is not added twice, but ErrorsChanged is
                // still raised below in that case.
                ValidationErrors.Add(propertyName, new List<string> { errorMessage });
            }

            // Notify the View of the error state change.
            if (ErrorsChanged != null)
                ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Provides global validation.
        /// </summary>
        public virtual void Validate()
        {
            // Virtual method. Override this method to provide specific global validation for a ViewModel object.
        }

        /// <summary>
        /// Provides specific validation by property name.
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void Validate(string propertyName)
        {
            // Virtual method. Override this method to provide specific validation for a property within a ViewModel instance.
        }

        // Property used to store validation results.
        // Using a string key allows results to be tied to a specific property within the ViewModel.
        public Dictionary<string, List<string>> ValidationErrors = new Dictionary<string, List<string>>();
    }
}
