/*
 * Holds the settings for importing and deploying one application to SCCM: server, site, content
 * share, collection, distribution group, account, schedule and detection method. Every bound
 * property raises a change notification. Some setters keep related values in step: the collection
 * type switches the shown collection name, and the date and time parts are merged into AvailableAt
 * and AvailableEndsAt. Validate checks the fields only while DoValidation is true, and it adds the
 * deploy-only fields when ValidationType is "deploy".
 */
using System;
using System.Collections.Generic;

namespace PSADTPackageWizard.Model
{
    public class SccmApplicationImportData : BaseModel
    {
        /// <summary>
        /// String properties start as empty strings (see the fields below), so the Trim calls in
        /// Validate only meet null if a caller assigns null.
        /// </summary>
        public string PackagePath
        {
            get
            {
                return _packagePath;
            }
            set
            {
                _packagePath = value;
                NotifyPropertyChanged("PackagePath");
            }
        }
        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
                NotifyPropertyChanged("Server");
            }
        }
        public string SiteCode
        {
            get
            {
                return _siteCode;
            }
            set
            {
                _siteCode = value;
                NotifyPropertyChanged("SiteCode");
            }
        }
        public string ContentSharePath
        {
            get
            {
                return _contentSharePath;
            }
            set
            {
                _contentSharePath = value;
                NotifyPropertyChanged("ContentSharePath");
            }
        }
        private bool _isDeviceCollection;
        public bool IsDeviceCollection
        {
            get
            {
                return _isDeviceCollection;
            }
            // Switching the type shows the name last entered for that type. For example, with
            // device "A" and user "B", turning the flag off sets Collection to "B", and turning it
            // back on restores "A". The Collection setter writes the same name back into the
            // per-type field, because the flag is already updated.
            set
            {
                _isDeviceCollection = value;
                if (_isDeviceCollection)
                    Collection = DeviceCollection;
                else
                    Collection = UserCollection;
                // The deployment method must be chosen again after a type switch. While it is
                // empty, Validate("DeploymentMethod") reports it.
                DeploymentMethod = "";
                NotifyPropertyChanged("IsDeviceCollection");
                NotifyPropertyChanged("IsUserCollection");
            }
        }
        /// <summary>
        /// Has no field of its own; it is always the inverse of IsDeviceCollection.
        /// </summary>
        public bool IsUserCollection
        {
            get
            {
                return !_isDeviceCollection;
            }
            // Delegates to IsDeviceCollection, which already raises both notifications, so they
            // fire twice here.
            set
            {
                IsDeviceCollection = !value;
                NotifyPropertyChanged("IsDeviceCollection");
                NotifyPropertyChanged("IsUserCollection");
            }
        }
        /// <summary>
        /// A single editable name that writes through to whichever per-type field the current flag
        /// selects.
        /// </summary>
        public string Collection
        {
            get
            {
                return _collection;
            }
            set
            {
                _collection = value;
                if (_isDeviceCollection)
                    DeviceCollection = _collection;
                else
                    UserCollection = _collection;
                NotifyPropertyChanged("Collection");
            }
        }

        /// <summary>
        /// Holds the last name entered for device collections. Setting it directly doesn't update
        /// Collection.
        /// </summary>
        public string DeviceCollection
        {
            get
            {
                return _deviceCollection;
            }
            set
            {
                _deviceCollection = value;
                NotifyPropertyChanged("DeviceCollection");
            }
        }
        public string UserCollection
        {
            get
            {
                return _userCollection;
            }
            set
            {
                _userCollection = value;
                NotifyPropertyChanged("UserCollection");
            }
        }
        public string DistributionPointGroup
        {
            get
            {
                return _distributionPointGroup;
            }
            set
            {
                _distributionPointGroup = value;
                NotifyPropertyChanged("DistributionPointGroup");
            }
        }
        /// <summary>
        /// Within this class, the account fields are only read by Validate, which requires domain
        /// and user together.
        /// </summary>
        public string AccountDomain
        {
            get
            {
                return _accountDomain;
            }
            set
            {
                _accountDomain = value;
                NotifyPropertyChanged("AccountDomain");
            }
        }
        public string AccountUserName
        {
            get
            {
                return _accountUserName;
            }
            set
            {
                _accountUserName = value;
                NotifyPropertyChanged("AccountUserName");
            }
        }
        public string AccountPassword
        {
            get
            {
                return _accountPassword;
            }
            set
            {
                _accountPassword = value;
                NotifyPropertyChanged("AccountPassword");
            }
        }


        /// <summary>
        /// Stays DateTime.MinValue until a date is assigned. Validate treats that value as "no
        /// start time chosen".
        /// </summary>
        private DateTime _availableAt;
        public DateTime AvailableAt
        {
            get
            {
                return _availableAt;
            }
            // Only the date part of the value is kept, and the time comes from the hour and minute
            // fields. A value at 15:45 with hour 8 and minute 30 is stored as 08:30 on the same
            // day, with seconds dropped. An hour or minute field out of range makes this throw
            // ArgumentOutOfRangeException.
            set
            {
                _availableAt = new DateTime(value.Year,value.Month,value.Day, AvailableAtHour, AvailableAtMinute,0);
                NotifyPropertyChanged("AvailableAt");
            }
        }
        private int _availableAtHour;
        public int AvailableAtHour
        {
            get
            {
                return _availableAtHour;
            }
            set
            {
                _availableAtHour = value;
                // Once a date is picked, this reassigns AvailableAt, whose setter rebuilds the time
                // from the hour and minute fields. The field is already updated at that point, so
                // the result is the same. An hour outside 0 to 23 then throws an
                // ArgumentOutOfRangeException. Until a date is picked, AvailableAt stays unset.
                if (AvailableAt != DateTime.MinValue) AvailableAt = new DateTime(AvailableAt.Year, AvailableAt.Month, AvailableAt.Day, _availableAtHour, AvailableAt.Minute, 0,0);
                NotifyPropertyChanged("AvailableAtHour");
            }
        }
        private int _availableAtMinute;
        public int AvailableAtMinute
        {
            get
            {
                return _availableAtMinute;
            }
            set
            {
                _availableAtMinute = value;
                // Once a date is picked, a minute outside 0 to 59 throws an
                // ArgumentOutOfRangeException after the field has already been stored.
                if (AvailableAt != DateTime.MinValue) AvailableAt = new DateTime(AvailableAt.Year, AvailableAt.Month, AvailableAt.Day, AvailableAt.Hour, _availableAtMinute, 0,0);
                NotifyPropertyChanged("AvailableAtMinute");
            }
        }




        /// <summary>
        /// Built the same way as AvailableAt; DateTime.MinValue means no end date is chosen.
        /// </summary>
        private DateTime _availableEndsAt;
        public DateTime AvailableEndsAt
        {
            get
            {
                return _availableEndsAt;
            }
            set
            {
                _availableEndsAt = value;
                _availableEndsAt = new DateTime(value.Year, value.Month, value.Day, AvailableEndsAtHour, AvailableEndsAtMinute, 0);
                NotifyPropertyChanged("AvailableEndsAt");
            }
        }
        private int _availableEndsAtHour;
        public int AvailableEndsAtHour
        {
            get
            {
                return _availableEndsAtHour;
            }
            // Unlike the start hour, this always reassigns AvailableEndsAt. With no date set, the
            // result is the first day of year one at the given hour, which no longer equals
            // DateTime.MinValue in Validate. An hour outside 0 to 23 throws
            // ArgumentOutOfRangeException after the field is stored.
            set
            {
                _availableEndsAtHour = value;
                AvailableEndsAt = new DateTime(AvailableEndsAt.Year, AvailableEndsAt.Month, AvailableEndsAt.Day, _availableEndsAtHour, AvailableEndsAt.Minute, 0,0);
                NotifyPropertyChanged("AvailableEndsAtHour");
            }
        }
        private int _availableEndsAtMinute;
        public int AvailableEndsAtMinute
        {
            get
            {
                return _availableEndsAtMinute;
            }
            // Same pattern for the end minute. A value outside 0 to 59 throws
            // ArgumentOutOfRangeException after the field has been stored.
            set
            {
                _availableEndsAtMinute = value;
                AvailableEndsAt = new DateTime(AvailableEndsAt.Year, AvailableEndsAt.Month, AvailableEndsAt.Day, AvailableEndsAt.Hour, _availableEndsAtMinute, 0,0);
                NotifyPropertyChanged("AvailableEndsAtMinute");
            }
        }


        /// <summary>
        /// Passed unchanged to the import and deploy scripts. Validate doesn't check it; it checks
        /// DetectionMethod and its detail fields instead.
        /// </summary>
        public string DetectionCode
        {
            get
            {
                return _detectionCode;
            }
            set
            {
                _detectionCode = value;
                NotifyPropertyChanged("DetectionCode");
            }
        }
        /// <summary>
        /// Validate compares this against the exact texts "Custom PowerShell Code", "File Path",
        /// "Registry Key" and "Registry Value". Any other non-empty text passes without further
        /// checks.
        /// </summary>
        public string DetectionMethod
        {
            get
            {
                return _detectionMethod;
            }
            set
            {
                _detectionMethod = value;
                NotifyPropertyChanged("DetectionMethod");
            }
        }

        public string DetectionRegistryKeyPath
        {
            get
            {
                return _detectionRegistryKeyPath;
            }
            set
            {
                _detectionRegistryKeyPath = value;
                NotifyPropertyChanged("DetectionRegistryKeyPath");
            }
        }

        public string DetectionRegistryValueName
        {
            get
            {
                return _detectionRegistryValueName;
            }
            set
            {
                _detectionRegistryValueName = value;
                NotifyPropertyChanged("DetectionRegistryValueName");
            }
        }

        /// <summary>
        /// No rule in Validate reads this value.
        /// </summary>
        public string DetectionRegistryValueContent
        {
            get
            {
                return _detectionRegistryValueContent;
            }
            set
            {
                _detectionRegistryValueContent = value;
                NotifyPropertyChanged("DetectionRegistryValueContent");
            }
        }

        public string DetectionFilePath
        {
            get
            {
                return _detectionFilePath;
            }
            set
            {
                _detectionFilePath = value;
                NotifyPropertyChanged("DetectionFilePath");
            }
        }

        public string DetectionCustomCode
        {
            get
            {
                return _detectionCustomCode;
            }
            set
            {
                _detectionCustomCode = value;
                NotifyPropertyChanged("DetectionCustomCode");
            }
        }

        /// <summary>
        /// Holds the displayed text; SccmApplicationDeployer maps it to the script's value.
        /// </summary>
        public string DeploymentMethod
        {
            get
            {
                return _deploymentMethod;
            }
            set
            {
                _deploymentMethod = value;
                NotifyPropertyChanged("DeploymentMethod");
            }
        }
        /// <summary>
        /// A plain property without notification. While it is false, both Validate overloads return
        /// at once, so no errors are added or cleared.
        /// </summary>
        public bool DoValidation
        {
            get
            {
                return _doValidation;
            }
            set
            {
                _doValidation = value;
            }
        }

        /// <summary>
        /// Only the exact text "deploy" adds the deployment fields. It starts as null, which
        /// matches nothing.
        /// </summary>
        public string ValidationType
        {
            get
            {
                return _validationType;
            }
            set
            {
                _validationType = value;
            }
        }
        #region Variables

        string _packagePath = "";
        string _server = "";
        string _siteCode = "";
        string _contentSharePath = "";
        string _collection = "";
        string _deviceCollection = "";
        string _userCollection = "";
        string _distributionPointGroup = "";
        string _accountDomain = "";
        string _accountUserName = "";
        string _accountPassword = "";
        string _detectionCode = "";
        string _detectionMethod = "";
        string _detectionRegistryKeyPath = "";
        string _detectionRegistryValueName = "";
        string _detectionRegistryValueContent = "";
        string _detectionFilePath = "";
        string _detectionCustomCode = "";
        string _deploymentMethod = "";
        string _validationType;

        #endregion

        bool _doValidation = false;

        #region Validation

        /// <summary>
        /// Checks the fields that import and deploy both need, then adds distribution group,
        /// deployment method, and end and start times for "deploy". AccountPassword isn't in either
        /// list, so it is only checked when Validate("AccountPassword") is called.
        /// </summary>
        public override void Validate()
        {
            if (!DoValidation)
                return;
            Validate("Server");
            Validate("SiteCode");
            Validate("ContentSharePath");
            Validate("Collection");
            Validate("DetectionMethod");
            Validate("AccountDomain");
            Validate("AccountUserName");
            if (ValidationType == "deploy")
            {
                Validate("DistributionPointGroup");
                Validate("DeploymentMethod");
                Validate("AvailableEndsAt");
                Validate("AvailableAt");
            }
        }


        public override void Validate(string propertyName)
        {
            if (!DoValidation)
                return;

            // Removes the previous error for the passed name first, so a property that now passes
            // loses its old message. Names not matched below are only cleared.
            RefreshValidationErrorsFor(propertyName);

            if (propertyName.Equals("Server"))
            {
                // Whitespace-only input counts as empty here and in the other Trim checks.
                if (Server.Trim().Equals(string.Empty))
                {
                    NotifyPropertyError(propertyName, "Please specify the full qualified domain name of the SCCM Server.");
                }
            }
            else if (propertyName.Equals("SiteCode"))
            {
                if (SiteCode.Trim().Equals(""))
                {
                    NotifyPropertyError("SiteCode", "Please specify the SCCM Site Code.");
                }
            }
            else if (propertyName.Equals("ContentSharePath"))
            {
                if (ContentSharePath.Trim().Equals(""))
                {
                    NotifyPropertyError("ContentSharePath", "Please specify the path to SCCM Content Share where the application content will be accessable.");
                }
            }
            else if (propertyName.Equals("Collection"))
            {
                if (Collection.Trim().Equals(""))
                {
                    NotifyPropertyError("Collection", "Please specify the SCCM Collection name to which the application will be linked to.");
                }
            }
            else if (propertyName.Equals("DistributionPointGroup"))
            {
                if (DistributionPointGroup.Trim().Equals(""))
                {
                    NotifyPropertyError("DistributionPointGroup", "Please specify the SCCM Distribution Group.");
                }
            }
            else if (propertyName.Equals("AccountDomain"))
            {
                // Domain and user go together. Only a user flags the domain, only a domain flags
                // the user, and both empty or both filled passes.
                if (AccountDomain.Trim()== "" && AccountUserName.Trim()!="")
                {
                    NotifyPropertyError(propertyName, "Please specify domain of the specified user.");
                }
            }
            else if (propertyName.Equals("AccountUserName"))
            {
                if (AccountDomain.Trim() != "" && AccountUserName.Trim() == "")
                {
                    NotifyPropertyError(propertyName, "Please specify user who is authorized to manage the SCCM Server and has access to the SCCM content share.");
                }
            }
            else if (propertyName.Equals("AccountPassword"))
            {
                // A password is required only when both domain and user are filled. It isn't
                // trimmed, so a single space counts as a password.
                if (AccountDomain.Trim() != "" && AccountUserName.Trim() != "")
                {
                    if (AccountPassword == "")
                    {
                        NotifyPropertyError(propertyName, "Please specify the password for the user account.");
                    }
                }
            }
            else if (propertyName.Equals("AvailableAt") || propertyName.Equals("AvailableAtHour") || propertyName.Equals("AvailableAtMinute"))
            {
                // Date, hour and minute share one check, and the related keys are cleared so that
                // fixing any of them removes the errors shown on the others.
                RefreshValidationErrorsFor("AvailableAtDateString");
                RefreshValidationErrorsFor("AvailableAtHour");
                RefreshValidationErrorsFor("AvailableAtMinute");
                // Only an unset date fails. Any chosen date passes, and the start is never
                // compared with the end.
                if (AvailableAt == DateTime.MinValue)
                {
                    NotifyPropertyError("AvailableAt", "Please select the start time.");
                    NotifyPropertyError("AvailableAtDateString", "Please select the start time.");
                    NotifyPropertyError("AvailableAtHour", "Please select the start time.");
                    NotifyPropertyError("AvailableAtMinute", "Please select the start time.");
                }
            }
            else if (propertyName.Equals("AvailableEndsAt") || propertyName.Equals("AvailableEndsAtHour") || propertyName.Equals("AvailableEndsAtMinute"))
            {
                // Same shared check for the end date and its hour and minute.
                RefreshValidationErrorsFor("AvailableEndsAtDateString");
                RefreshValidationErrorsFor("AvailableEndsAtHour");
                RefreshValidationErrorsFor("AvailableEndsAtMinute");
                if (AvailableEndsAt == DateTime.MinValue)
                {
                    NotifyPropertyError("AvailableEndsAt", "Please select the end time.");
                    NotifyPropertyError("AvailableEndsAtDateString", "Please select the end time.");
                    NotifyPropertyError("AvailableEndsAtHour", "Please select the end time.");
                    NotifyPropertyError("AvailableEndsAtMinute", "Please select the end time.");
                }
            }
            else if (propertyName.Equals("DetectionMethod") || propertyName.Equals("DetectionCustomCode") || propertyName.Equals("DetectionFilePath") || propertyName.Equals("DetectionRegistryKeyPath") || propertyName.Equals("DetectionRegistryValueName"))
            {
                // Clears every detection detail key, so switching methods removes errors left on
                // the previous method's fields.
                RefreshValidationErrorsFor("DetectionCustomCode");
                RefreshValidationErrorsFor("DetectionFilePath");
                RefreshValidationErrorsFor("DetectionRegistryKeyPath");
                RefreshValidationErrorsFor("DetectionRegistryValueName");
                // The missing-method error is stored under the name passed in, which may be a
                // detail field rather than DetectionMethod.
                if (DetectionMethod.Trim().Equals(""))
                {
                    NotifyPropertyError(propertyName, "Please select which detection method should be used.");
                }
                else if (DetectionMethod.Equals("Custom PowerShell Code"))
                {
                    if (DetectionCustomCode.Trim().Equals(""))
                    {
                        NotifyPropertyError("DetectionCustomCode", "Please specify a the PowerShell Code to detect application deployment state.");
                    }
                }
                else if (DetectionMethod.Equals("File Path"))
                {
                    if (DetectionFilePath.Trim().Equals(""))
                    {
                        NotifyPropertyError("DetectionFilePath", "Please specify a valid file path.\nExample: C:\\ProgramFiles\\7-Zip\\7z.exe.");
                    }
                }
                else if (DetectionMethod.Equals("Registry Key"))
                {
                    // "Registry Key" requires only the key path, while "Registry Value" below
                    // requires both the key path and the value name.
                    if (DetectionRegistryKeyPath.Trim().Equals(""))
                    {
                        NotifyPropertyError("DetectionRegistryKeyPath", "Please specify a file path for detection.");
                    }
                }
                else if (DetectionMethod.Equals("Registry Value"))
                {
                    if (DetectionRegistryKeyPath.Trim().Equals(""))
                    {
                        NotifyPropertyError("DetectionRegistryKeyPath", "Please specify a valid registry key path.\nExample: HKEY_LOCAL_MACHINE\\Software\\Microsoft.");
                    }
                    if (DetectionRegistryValueName.Trim().Equals(""))
                    {
                        NotifyPropertyError("DetectionRegistryValueName", "Please specify a valid registry value name.");
                    }
                }
            }
            else if (propertyName.Equals("DeploymentMethod"))
            {
                if (DeploymentMethod.Trim().Equals(""))
                {
                    NotifyPropertyError("DeploymentMethod", "Please select the method for the deployment.");
                }
            }
        }
        /// <summary>
        /// Deletes the stored error for one name if present; a missing name is ignored.
        /// </summary>
        private void RefreshValidationErrorsFor(string propertyName)
        {
            if (ValidationErrors.ContainsKey(propertyName))
                ValidationErrors.Remove(propertyName);
        }

        #endregion
    }
}
