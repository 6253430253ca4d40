/*
 * Holds the text of a PowerShell deployment script read from disk and keeps it in step with
 * editable values taken from it. Loading stores the file in ScriptCode. ParseScriptCodeParts then
 * uses regular expressions to turn the assignments under the "## Variables: Application" and "##
 * Variables: Package" headers into PSADTAppVariable objects, and to cut out six marked install and
 * uninstall section bodies. ReplaceScriptCodeParts works the other way: it writes the current
 * variable values and section bodies into a copy of ScriptCode and stores the copy only when the
 * text changed. AddCustomVariable and RemoveCustomVariable edit the script text and the
 * CustomVariables collection together, and validation reports errors from five of the variables
 * under this model's property names.
 */
using PSADTPackageWizard;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Linq;
using MahApps.Metro;
using MahApps.Metro.Controls;
using System.Dynamic;
using System.Windows.Documents;
using System.Security.Principal;

namespace PSADTPackageWizard.Model
{
    /// <summary>
    /// Every property setter raises NotifyPropertyChanged with its own name, so bindings see it
    /// when a variable object or a section body is replaced. Each parse swaps the PSADTAppVariable
    /// properties for new objects, so code that keeps a reference to one of them holds the old
    /// object after RefreshScriptCodeParts.
    /// </summary>
    public class PSADTDeploymentScript : BaseModel
    {
        #region Fields

        /// <summary>
        /// Set by the constructors after Load finishes; no other member of this class reads it.
        /// </summary>
        private String _filePath = null;
        /// <summary>
        /// Full script text. ParseScriptCodeParts reads from it, and ReplaceScriptCodeParts,
        /// AddCustomVariable and RemoveCustomVariable store edited copies back into it.
        /// </summary>
        private String _scriptCode = null;

        /// <summary>
        /// Bodies of the six marked sections as parsed. Each is trimmed of line breaks and trailing
        /// tabs and then ends with Environment.NewLine plus two tabs.
        /// </summary>
        private String _preInstallationScriptCode = null;
        private String _installationScriptCode = null;
        private String _postInstallationScriptCode = null;

        private String _preUninstallationScriptCode = null;
        private String _uninstallationScriptCode = null;
        private String _postUninstallationScriptCode = null;

        #region Application Variables

        /// <summary>
        /// Standard variables. Load creates them with only a name, and ParseScriptCodeParts swaps
        /// in the parsed objects whose names match.
        /// </summary>
        private PSADTAppVariable _packageType = null;
        private PSADTAppVariable _packageName = null;

        private PSADTAppVariable _appTargetOS = null;
        private PSADTAppVariable _appVendor = null;
        private PSADTAppVariable _appName = null;
        private PSADTAppVariable _appVersion = null;
        private PSADTAppVariable _appArch = null;
        private PSADTAppVariable _appLang = null;
        /// <summary>
        /// Numeric form of appRevision; its setter writes the two-digit text into
        /// AppRevision.Value.
        /// </summary>
        private Int32 _appRevisionNumber = 0;

        private PSADTAppVariable _appRevision = null;
        private PSADTAppVariable _appScriptVersion = null;
        private PSADTAppVariable _appScriptDate = null;
        /// <summary>
        /// Date behind AppScriptDate; its setter writes the formatted text into
        /// AppScriptDate.Value.
        /// </summary>
        private DateTime _appScriptDateTime;
        private PSADTAppVariable _appScriptAuthor = null;

        #endregion

        /// <summary>
        /// Variables from the application block whose IsCustom flag is set, one per name; rebuilt
        /// on every parse.
        /// </summary>
        private ObservableCollection<PSADTAppVariable> _customVariables = null;

        #endregion

        #region Public Properties

        public String FilePath
        {
            get { return _filePath; }
            set { _filePath = value; NotifyPropertyChanged("FilePath"); }
        }

        /// <summary>
        /// Assigning new text does not parse it; call RefreshScriptCodeParts to bring the variables
        /// and section bodies in line with it.
        /// </summary>
        public String ScriptCode
        {
            get { return _scriptCode; }
            set { _scriptCode = value; NotifyPropertyChanged("ScriptCode"); }
        }


        /// <summary>
        /// Edited section bodies reach ScriptCode only through RefreshScriptCode; setting these
        /// properties alone leaves the script text unchanged.
        /// </summary>
        public String PreInstallationScriptCode
        {
            get { return _preInstallationScriptCode; }
            set { _preInstallationScriptCode = value; NotifyPropertyChanged("PreInstallationScriptCode"); }
        }

        public String InstallationScriptCode
        {
            get { return _installationScriptCode; }
            set { _installationScriptCode = value; NotifyPropertyChanged("InstallationScriptCode"); }
        }

        public String PostInstallationScriptCode
        {
            get { return _postInstallationScriptCode; }
            set { _postInstallationScriptCode = value; NotifyPropertyChanged("PostInstallationScriptCode"); }
        }


        public String PreUninstallationScriptCode
        {
            get { return _preUninstallationScriptCode; }
            set { _preUninstallationScriptCode = value; NotifyPropertyChanged("PreUninstallationScriptCode"); }
        }

        public String UninstallationScriptCode
        {
            get { return _uninstallationScriptCode; }
            set { _uninstallationScriptCode = value; NotifyPropertyChanged("UninstallationScriptCode"); }
        }

        public String PostUninstallationScriptCode
        {
            get { return _postUninstallationScriptCode; }
            set { _postUninstallationScriptCode = value; NotifyPropertyChanged("PostUninstallationScriptCode"); }
        }

        #region Application Variables

        public PSADTAppVariable PackageType
        {
            get { return _packageType; }
            set { _packageType = value; NotifyPropertyChanged("PackageType"); }
        }

        public PSADTAppVariable PackageName
        {
            get { return _packageName; }
            set { _packageName = value; NotifyPropertyChanged("PackageName"); }
        }




        public PSADTAppVariable AppTargetOS
        {
            get { return _appTargetOS; }
            set { _appTargetOS = value; NotifyPropertyChanged("AppTargetOS"); }
        }

        public PSADTAppVariable AppVendor
        {
            get { return _appVendor; }
            set { _appVendor = value; NotifyPropertyChanged("AppVendor"); }
        }

        public PSADTAppVariable AppName
        {
            get { return _appName; }
            set { _appName = value; NotifyPropertyChanged("AppName"); }
        }

        public PSADTAppVariable AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; NotifyPropertyChanged("AppVersion"); }
        }

        public PSADTAppVariable AppArch
        {
            get { return _appArch; }
            set { _appArch = value; NotifyPropertyChanged("AppArch"); }
        }

        public PSADTAppVariable AppLang
        {
            get { return _appLang; }
            set { _appLang = value; NotifyPropertyChanged("AppLang"); }
        }


        /// <summary>
        /// The setter needs AppRevision to be non-null, so that object must be assigned before the
        /// number. Values below 10 get a leading zero: 3 becomes "03", while 12 stays "12".
        /// </summary>
        public Int32 AppRevisionNumber
        {
            get { return _appRevisionNumber; }
            set
            {
                _appRevisionNumber = value;
                AppRevision.Value = _appRevisionNumber < 10 ? "0" + _appRevisionNumber : _appRevisionNumber.ToString();
                NotifyPropertyChanged("AppRevisionNumber");
            }
        }

        public PSADTAppVariable AppRevision
        {
            get { return _appRevision; }
            set { _appRevision = value; NotifyPropertyChanged("AppRevision"); }
        }

        public PSADTAppVariable AppScriptVersion
        {
            get { return _appScriptVersion; }
            set { _appScriptVersion = value; NotifyPropertyChanged("AppScriptVersion"); }
        }

        public PSADTAppVariable AppScriptDate
        {
            get { return _appScriptDate; }
            set { _appScriptDate = value; NotifyPropertyChanged("AppScriptDate"); }
        }

        /// <summary>
        /// The setter needs AppScriptDate to be non-null. It joins month, day and year with slashes
        /// and pads month and day to two digits, so month 3, day 5 gives "03/05/" followed by the
        /// year.
        /// </summary>
        public DateTime AppScriptDateTime
        {
            get { return _appScriptDateTime; }
            set
            {
                _appScriptDateTime = value;
                String curMonth = _appScriptDateTime.Month < 10 ? "0" + _appScriptDateTime.Month : _appScriptDateTime.Month.ToString();
                String curDay = _appScriptDateTime.Day < 10 ? "0" + _appScriptDateTime.Day : _appScriptDateTime.Day.ToString();
                String curDate = String.Format("{0}/{1}/{2}", curMonth, curDay, _appScriptDateTime.Year);
                AppScriptDate.Value = curDate;
                NotifyPropertyChanged("AppScriptDateTime");
            }
        }

        public PSADTAppVariable AppScriptAuthor
        {
            get { return _appScriptAuthor; }
            set { _appScriptAuthor = value; NotifyPropertyChanged("AppScriptAuthor"); }
        }

        #endregion

        /// <summary>
        /// Each parse replaces the collection with a new instance rather than clearing it, so
        /// listeners bound to the old instance must react to the PropertyChanged notification.
        /// </summary>
        public ObservableCollection<PSADTAppVariable> CustomVariables
        {
            get { return _customVariables; }
            set { _customVariables = value; NotifyPropertyChanged("CustomVariables"); }
        }


        #endregion

        #region Overrides

        /// <summary>
        /// Checks the five user-editable variables in turn; the other standard variables are not
        /// validated here.
        /// </summary>
        public override void Validate()
        {
            Validate("AppVendor");
            Validate("AppName");
            Validate("AppVersion");
            Validate("AppLang");
            Validate("AppScriptAuthor");
        }

        /// <summary>
        /// Clears any earlier error for the property. It then asks the matching child variable to
        /// validate its Value and, if the child has errors, re-raises the first one under this
        /// model's property name. A name outside the five handled here only has its old error
        /// removed.
        /// </summary>
        public override void Validate(string propertyName)
        {
            if (ValidationErrors.ContainsKey(propertyName))
                ValidationErrors.Remove(propertyName);

            if (propertyName == "AppVendor")
            {
                AppVendor.Validate("Value");
                if (AppVendor.HasErrors)
                {
                    NotifyPropertyError(propertyName, AppVendor.ValidationErrors["Value"].First());
                }
            }
            else if (propertyName == "AppName")
            {
                AppName.Validate("Value");
                if (AppName.HasErrors)
                {
                    NotifyPropertyError(propertyName, AppName.ValidationErrors["Value"].First());
                }
            }
            else if (propertyName == "AppVersion")
            {
                AppVersion.Validate("Value");
                if (AppVersion.HasErrors)
                {
                    NotifyPropertyError(propertyName, AppVersion.ValidationErrors["Value"].First());
                }
            }
            else if (propertyName == "AppLang")
            {
                AppLang.Validate("Value");
                if (AppLang.HasErrors)
                {
                    NotifyPropertyError(propertyName, AppLang.ValidationErrors["Value"].First());
                }
            }
            else if (propertyName == "AppScriptAuthor")
            {
                AppScriptAuthor.Validate("Value");
                if (AppScriptAuthor.HasErrors)
                {
                    NotifyPropertyError(propertyName, AppScriptAuthor.ValidationErrors["Value"].First());
                }
            }
        }

        #endregion

        #region Constructor 

        /// <summary>
        /// Load runs before FilePath is set, so a missing or unreadable file throws from
        /// File.ReadAllText and the object is never created.
        /// </summary>
        public PSADTDeploymentScript(String scriptPath)
        {
            Load(scriptPath);
            FilePath = scriptPath;
        }

        /// <summary>
        /// Same as the path constructor, using the file's full path.
        /// </summary>
        public PSADTDeploymentScript(FileInfo scriptFile)
        {
            Load(scriptFile.FullName);
            FilePath = scriptFile.FullName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters here. The named placeholder variables must exist before parsing, because
        /// the parse looks up the parsed objects by these names and keeps a placeholder when an
        /// optional variable is absent. The defaults below run after parsing because the parse
        /// replaces the objects they set.
        /// </summary>
        private void Load(String scriptPath)
        {
            CustomVariables = new ObservableCollection<PSADTAppVariable>();

            PackageName = new PSADTAppVariable("packageName");
            PackageType = new PSADTAppVariable("packageType");

            AppTargetOS = new PSADTAppVariable("appTargetOS");
            AppVendor = new PSADTAppVariable("appVendor");
            AppName = new PSADTAppVariable("appName");
            AppVersion = new PSADTAppVariable("appVersion");
            AppArch = new PSADTAppVariable("appArch");
            AppLang = new PSADTAppVariable("appLang");
            AppRevision = new PSADTAppVariable("appRevision");
            AppScriptVersion = new PSADTAppVariable("appScriptVersion");
            AppScriptDate = new PSADTAppVariable("appScriptDate");
            AppScriptAuthor = new PSADTAppVariable("appScriptAuthor");

            // Parsing reads ScriptCode rather than the file, so the text must be stored before
            // ParseScriptCodeParts runs.
            String scriptText = File.ReadAllText(scriptPath);
            ScriptCode = scriptText;
            ParseScriptCodeParts();

            // Defaults fill values the script left empty. They are applied only here, not when
            // RefreshScriptCodeParts parses again.
            if (String.IsNullOrEmpty(AppArch.Value))
                AppArch.Value = "Any";

            // The script date is reset to the current local time on every load, overriding the
            // date read from the file.
            DateTime now = DateTime.Now;
            AppScriptDateTime = now;

            string defaultValueAuthorName = "<author name>";
            if (String.IsNullOrEmpty(AppScriptAuthor.Value.ToString()) || AppScriptAuthor.Value == defaultValueAuthorName)
            {
                string userName = WindowsIdentity.GetCurrent().Name.Split('\\')[1];
                AppScriptAuthor.Value = userName;
            }

            // PackageType and AppTargetOS keep their placeholders when the script has no such
            // assignment. These defaults give them values that ReplaceScriptCodeParts can later
            // write out.
            if (String.IsNullOrEmpty(PackageType.Value))
            {
                PackageType.Value = "Application";
            }

            if (String.IsNullOrEmpty(AppTargetOS.Value))
            {
                AppTargetOS.Value = "Any";
            }
        }

        /// <summary>
        /// Writes the current variable values and section bodies into ScriptCode; the counterpart
        /// of RefreshScriptCodeParts.
        /// </summary>
        public void RefreshScriptCode()
        {
            ReplaceScriptCodeParts();
        }

        /// <summary>
        /// Re-reads variables and section bodies from ScriptCode and replaces the variable objects
        /// and CustomVariables; Load's defaults are not applied again.
        /// </summary>
        public void RefreshScriptCodeParts()
        {
            ParseScriptCodeParts();
        }

        /// <summary>
        /// Reads ScriptCode in three steps: application variables, then package variables, then the
        /// six section bodies. The application block must assign appVendor, appName, appVersion,
        /// appArch, appLang, appRevision, appScriptVersion, appScriptDate and appScriptAuthor, or
        /// the dictionary lookups throw KeyNotFoundException. A name assigned twice in one block
        /// makes Dictionary.Add throw, and an appRevision value that is not an integer makes
        /// Int32.Parse throw.
        /// </summary>
        private void ParseScriptCodeParts()
        {
            #region Parse Variables

            #region Application Variables

            #region Fields

            // Takes the text between the "## Variables: Application" header and the first later
            // line starting with #* and a run of equals signs. Singleline lets the lazy body span
            // lines. Without the header the group is empty and no variables are found.
            Regex regexApplicationVariables = new Regex(@"(## Variables: Application)(?<ApplicationVariablesContent>.*?)(#\*=+)", RegexOptions.Singleline);
            Match matchApplicationVariables = regexApplicationVariables.Match(ScriptCode);

            // Only line-break characters are trimmed here; leading tabs on each line are taken up
            // by the assignment pattern's prefix group.
            String contentApplicationVariables = matchApplicationVariables.Groups["ApplicationVariablesContent"].Value.Trim(Environment.NewLine.ToCharArray());


            // Used twice. It is the set of characters stripped from the end of each section body,
            // and, turned into a string, the suffix appended afterwards: Environment.NewLine
            // followed by two tabs. The tab is listed twice, which gives the suffix two tabs and
            // does not change the trimming.
            List<char> trimChars = new List<char>(Environment.NewLine.ToArray());
            trimChars.Add('\t');
            trimChars.Add('\t');


            // Matches one assignment: optional leading tabs, an optional cast such as [string] or
            // [string[]] whose inner text becomes the data type, then $name = value. The value is
            // either a single- or double-quoted string running to the last matching quote on the
            // line, or a run of characters up to whitespace or a semicolon. The tab group repeats,
            // so the captured prefix holds only the last tab: one tab or empty. Example: tab +
            // "[string]$appName = 'Tool'" gives prefix tab, type "string", name "appName" and raw
            // value "'Tool'".
            Regex regexApplicationVariable = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>[^\s]*)\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            MatchCollection matchesApplicationVariable = regexApplicationVariable.Matches(contentApplicationVariables);

            Dictionary<String, PSADTAppVariable> dictApplicationVariables = new Dictionary<string, PSADTAppVariable>();
            CustomVariables = new ObservableCollection<PSADTAppVariable>();
            List<PSADTAppVariable> contentApplicationVariableList = new List<PSADTAppVariable>();

            #endregion

            #region Parse Application Variables

            foreach (Match curMatchAppVariable in matchesApplicationVariable)
            {
                // Quote characters of both kinds are trimmed from both ends, so 'Tool' becomes
                // Tool and an unquoted value is kept as it is.
                PSADTAppVariable newVariable = new PSADTAppVariable(curMatchAppVariable.Groups["VariableName"].Value, curMatchAppVariable.Groups["VariableValue"].Value.Trim("\"'".ToCharArray()));
                newVariable.Prefix = curMatchAppVariable.Groups["VariablePrefix"].Value;
                newVariable.DataType = curMatchAppVariable.Groups["VariableNormalDataType"].Value;

                dictApplicationVariables.Add(newVariable.Name, newVariable);
                contentApplicationVariableList.Add(newVariable);

                // Only variables that PSADTAppVariable flags as custom go into CustomVariables,
                // and a name already there is not added again.
                if (newVariable.IsCustom)
                {
                    Boolean shouldAdd = CustomVariables.SingleOrDefault((curCustomVar) => { return curCustomVar.Name == newVariable.Name; }) == null;
                    if (shouldAdd)
                        CustomVariables.Add(newVariable);
                }
            }
            #endregion

            #region Match Application Variables to PSADTAppVariable objects

            // appTargetOS is not a required variable
            if (dictApplicationVariables.ContainsKey(AppTargetOS.Name))
                AppTargetOS = dictApplicationVariables[AppTargetOS.Name];

            // Required variables: a missing name throws KeyNotFoundException, and the properties
            // after it stay unassigned.
            AppVendor = dictApplicationVariables[AppVendor.Name];
            AppName = dictApplicationVariables[AppName.Name];
            AppVersion = dictApplicationVariables[AppVersion.Name];
            AppArch = dictApplicationVariables[AppArch.Name];
            AppLang = dictApplicationVariables[AppLang.Name];

            // AppRevision must be assigned before AppRevisionNumber, whose setter writes into
            // AppRevision.Value. The parsed value is rewritten in padded form, so "1" becomes
            // "01".
            AppRevision = dictApplicationVariables[AppRevision.Name];

            AppRevisionNumber = Int32.Parse(dictApplicationVariables[AppRevision.Name].Value);

            AppScriptVersion = dictApplicationVariables[AppScriptVersion.Name];
            AppScriptDate = dictApplicationVariables[AppScriptDate.Name];
            AppScriptAuthor = dictApplicationVariables[AppScriptAuthor.Name];
            #endregion
            #endregion

            #region Package Variables

            #region Fields

            // The same dictionary variable is reused for the package block, so application entries
            // take no part in the lookups below.
            dictApplicationVariables = new Dictionary<string, PSADTAppVariable>();
            contentApplicationVariableList = new List<PSADTAppVariable>();

            // Same shape as the application block but under the "## Variables: Package" header;
            // this block is optional.
            Regex regexPackageVariables = new Regex(@"(## Variables: Package)(?<PackageVariablesContent>.*?)(#\*=+)", RegexOptions.Singleline);
            Match matchPackageVariables = regexPackageVariables.Match(ScriptCode);

            String contentPackageVariables = matchPackageVariables.Groups["PackageVariablesContent"].Value.Trim(Environment.NewLine.ToCharArray());
            Regex regexPackageVariable = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>[^\s]*)\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);

            MatchCollection matchesPackageVariable = regexPackageVariable.Matches(contentPackageVariables);

            #endregion

            #region Parse Package Variables

            foreach (Match curMatchPackageVariable in matchesPackageVariable)
            {
                PSADTAppVariable newVariable = new PSADTAppVariable(curMatchPackageVariable.Groups["VariableName"].Value, curMatchPackageVariable.Groups["VariableValue"].Value.Trim("\"'".ToCharArray()));
                newVariable.Prefix = curMatchPackageVariable.Groups["VariablePrefix"].Value;
                newVariable.DataType = curMatchPackageVariable.Groups["VariableNormalDataType"].Value;

                dictApplicationVariables.Add(newVariable.Name, newVariable);
                contentApplicationVariableList.Add(newVariable);
            }

            // Package variables are optional. When one is absent, the placeholder object from Load
            // or from an earlier parse is kept.
            if (dictApplicationVariables.ContainsKey(PackageType.Name))
                PackageType = dictApplicationVariables[PackageType.Name];

            if (dictApplicationVariables.ContainsKey(PackageName.Name))
                PackageName = dictApplicationVariables[PackageName.Name];

            #endregion

            #endregion

            #endregion

            #region Script Parts

            #region Pre-Installation Script Code

            // Each section is found by its header line. The pattern skips to the first separator
            // line after the header and captures the body up to the next separator. A missing
            // section gives an empty group, so its body becomes just the suffix: a line break and
            // two tabs.
            Regex regexPreInstallationScriptCode = new Regex(@"#?#\*\sPRE-INSTALLATION(.*?)(#?#\*=+)(?<PreInstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match matchPreInstallationScriptCode = regexPreInstallationScriptCode.Match(ScriptCode);

            // Line breaks are trimmed from both ends, then trailing line breaks and tabs, and the
            // fixed suffix is appended. Every body therefore ends the same way, whatever
            // whitespace the file had.
            PreInstallationScriptCode = matchPreInstallationScriptCode.Groups["PreInstallationContent"].Value.Trim(Environment.NewLine.ToCharArray());
            PreInstallationScriptCode = PreInstallationScriptCode.TrimEnd(trimChars.ToArray());
            PreInstallationScriptCode += new String(trimChars.ToArray());

            #endregion

            #region Installation Script Code

            // The pattern needs one whitespace character directly before INSTALLATION, so it does
            // not match the PRE-INSTALLATION, POST-INSTALLATION or UNINSTALLATION headers, where
            // other characters come before the word.
            Regex regexInstallationScriptCode = new Regex(@"#?#\*\sINSTALLATION(.*?)(#?#\*=+)(?<InstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match matchInstallationScriptCode = regexInstallationScriptCode.Match(ScriptCode);

            InstallationScriptCode = matchInstallationScriptCode.Groups["InstallationContent"].Value.Trim(Environment.NewLine.ToCharArray());
            InstallationScriptCode = InstallationScriptCode.TrimEnd(trimChars.ToArray());
            InstallationScriptCode += new String(trimChars.ToArray());

            #endregion

            #region Post-Installation Script Code

            // The post sections may also end at a tab followed by a closing brace, which covers a
            // body closed by a block end rather than a separator line. Whichever of the two comes
            // first ends the lazy match.
            Regex regexPostInstallationScriptCode = new Regex(@"#?#\*\sPOST-INSTALLATION(.*?)(#?#\*=+)(?<PostInstallationContent>.*?)((#?#\*=+)|(\t}))", RegexOptions.Singleline);
            Match matchPostInstallationScriptCode = regexPostInstallationScriptCode.Match(ScriptCode);

            PostInstallationScriptCode = matchPostInstallationScriptCode.Groups["PostInstallationContent"].Value.Trim(Environment.NewLine.ToCharArray());
            PostInstallationScriptCode = PostInstallationScriptCode.TrimEnd(trimChars.ToArray());
            PostInstallationScriptCode += new String(trimChars.ToArray());

            #endregion

            #region Pre-Uninstallation Script Code

            // Same scheme as the pre-installation section.
            Regex regexPreUninstallationScriptCode = new Regex(@"#?#\*\sPRE-UNINSTALLATION(.*?)(#?#\*=+)(?<PreUninstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match matchPreUninstallationScriptCode = regexPreUninstallationScriptCode.Match(ScriptCode);

            PreUninstallationScriptCode = matchPreUninstallationScriptCode.Groups["PreUninstallationContent"].Value.Trim(Environment.NewLine.ToCharArray());
            PreUninstallationScriptCode = PreUninstallationScriptCode.TrimEnd(trimChars.ToArray());
            PreUninstallationScriptCode += new String(trimChars.ToArray());

            #endregion

            #region Uninstallation Script Code

            // The whitespace required directly before UNINSTALLATION keeps this pattern from
            // matching the PRE-UNINSTALLATION and POST-UNINSTALLATION headers.
            Regex regexUninstallationScriptCode = new Regex(@"#?#\*\sUNINSTALLATION(.*?)(#?#\*=+)(?<UninstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match matchUninstallationScriptCode = regexUninstallationScriptCode.Match(ScriptCode);

            UninstallationScriptCode = matchUninstallationScriptCode.Groups["UninstallationContent"].Value.Trim(Environment.NewLine.ToCharArray());
            UninstallationScriptCode = UninstallationScriptCode.TrimEnd(trimChars.ToArray());
            UninstallationScriptCode += new String(trimChars.ToArray());

            #endregion

            #region Post-Uninstallation Script Code

            // Unlike the post-installation pattern, the tab before the closing brace is optional
            // here, so an unindented brace also ends the body.
            Regex regexPostUninstallationScriptCode = new Regex(@"#?#\*\sPOST-UNINSTALLATION(.*?)(#?#\*=+)(?<PostUninstallationContent>.*?)((#?#\*=+)|(\t?}))", RegexOptions.Singleline);
            Match matchPostUninstallationScriptCode = regexPostUninstallationScriptCode.Match(ScriptCode);

            PostUninstallationScriptCode = matchPostUninstallationScriptCode.Groups["PostUninstallationContent"].Value.Trim(Environment.NewLine.ToCharArray());
            PostUninstallationScriptCode = PostUninstallationScriptCode.TrimEnd(trimChars.ToArray());
            PostUninstallationScriptCode += new String(trimChars.ToArray());

            #endregion

            #endregion
        }

        /// <summary>
        /// Builds the new text in a local copy and assigns ScriptCode only at the end. Variable
        /// assignments are rewritten with regular expressions on the copy. Section bodies are
        /// located in the unchanged ScriptCode and swapped in the copy by plain text replacement,
        /// so the earlier variable edits do not change what the section lookups find.
        /// </summary>
        private void ReplaceScriptCodeParts()
        {
            String newScriptCode = ScriptCode;
            String doubleNewLineFormat = Environment.NewLine + Environment.NewLine;

            #region Application Variables

            #region Match Application Variables to PSADTAppVariable objects

            // Built from the variable's Name, so it matches that assignment anywhere in the
            // script, not only in the variables block, and Regex.Replace rewrites every match.
            // Leading tabs and any cast are part of the match, so the text from ToString replaces
            // the whole assignment.
            Regex appVendorReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppVendor.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appVendorReplaceRegex.Replace(newScriptCode, AppVendor.ToString());

            Regex appNameReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppName.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appNameReplaceRegex.Replace(newScriptCode, AppName.ToString());

            Regex appVersionReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppVersion.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appVersionReplaceRegex.Replace(newScriptCode, AppVersion.ToString());

            Regex appArchReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppArch.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appArchReplaceRegex.Replace(newScriptCode, AppArch.ToString());

            Regex appLangReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppLang.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appLangReplaceRegex.Replace(newScriptCode, AppLang.ToString());

            Regex appRevisionReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppRevision.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            // appRevision is written with the padded text that AppRevisionNumber last produced.
            newScriptCode = appRevisionReplaceRegex.Replace(newScriptCode, AppRevision.ToString());

            #region Script Version, Date and Author

            Regex appScriptVersionReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppScriptVersion.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appScriptVersionReplaceRegex.Replace(newScriptCode, AppScriptVersion.ToString());

            Regex appScriptDateReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppScriptDate.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            // AppScriptDate holds the slash-formatted text produced by the AppScriptDateTime
            // setter, which Load sets to the load time.
            newScriptCode = appScriptDateReplaceRegex.Replace(newScriptCode, AppScriptDate.ToString());

            Regex appScriptAuthorReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppScriptAuthor.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            newScriptCode = appScriptAuthorReplaceRegex.Replace(newScriptCode, AppScriptAuthor.ToString());

            #endregion

            #region appTargetOS

            Regex appTargetOSReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppTargetOS.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);

            // appTargetOS is optional in the script. If present, it is rewritten in place.
            // Otherwise its assignment is inserted on a new tab-indented line directly after the
            // appScriptAuthor assignment, which keeps its own matched text.
            if (appTargetOSReplaceRegex.IsMatch(newScriptCode))
            {
                newScriptCode = appTargetOSReplaceRegex.Replace(newScriptCode, AppTargetOS.ToString());
            }
            else
            {
                // NOTE: we also want to check and set the AppTargetOS - knowing it wasn't found above - we will place it after the appScriptAuthor
                Regex replaceRegexAppScriptAuthor = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + AppScriptAuthor.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);

                Match matchAppScriptAuthor = replaceRegexAppScriptAuthor.Match(newScriptCode);


                // Text of the first author assignment. If the script has none, Replace finds
                // nothing and appTargetOS is not written.
                var replacementValue = matchAppScriptAuthor.Value;


                replacementValue += Environment.NewLine + "\t";
                replacementValue += AppTargetOS.ToString();
                newScriptCode = replaceRegexAppScriptAuthor.Replace(newScriptCode, replacementValue);
            }


            #endregion

            #endregion

            #endregion

            #region Variables - Package

            Regex packageTypeReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + PackageType.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);
            Regex packageNameReplaceRegex = new Regex(@"(?<VariablePrefix>\t)*(?<VariableOuterDataType>\[(?<VariableNormalDataType>([^\[\]]+)(\[\])?)\])?(\$)(?<VariableName>" + PackageName.Name + @")\s*=\s*(?<VariableValue>'(.*)'|\""(.*)\""|([^\s;])*)", RegexOptions.None);

            // If either package assignment exists, both are rewritten; a Replace that finds no
            // match leaves the text unchanged.
            if (packageTypeReplaceRegex.IsMatch(newScriptCode) || packageNameReplaceRegex.IsMatch(newScriptCode))
            {
                newScriptCode = packageNameReplaceRegex.Replace(newScriptCode, PackageName.ToString());
                newScriptCode = packageTypeReplaceRegex.Replace(newScriptCode, PackageType.ToString());
            }
            else
            {
                // Checks for a package block placed before the application header; a new block is
                // built only when none is found.
                Regex packageVariablesRegex = new Regex(@"(## Variables: Package)(?<PackageVariablesContent>.*?)(## Variables: Application)", RegexOptions.Singleline);

                if (!packageVariablesRegex.IsMatch(newScriptCode))
                {
                    Regex regexApplicationVariables = new Regex(@"(## Variables: Application)(?<ApplicationVariablesContent>.*?)(#\*=+)", RegexOptions.Singleline);
                    Match matchApplicationVariables = regexApplicationVariables.Match(newScriptCode);

                    // The whole match, header and separator included, is kept so it can follow the
                    // new package lines. The result is a "## Variables: Package" line,
                    // tab-indented packageName and packageType lines, then a tab and the original
                    // application block.
                    String appVariablesContent = matchApplicationVariables.Value.Trim(Environment.NewLine.ToCharArray());

                    String replacement = "## Variables: Package" + Environment.NewLine;
                    replacement += "\t" + PackageName.ToString() + Environment.NewLine;
                    replacement += "\t" + PackageType.ToString() + Environment.NewLine;
                    replacement += "\t" + appVariablesContent;

                    newScriptCode = regexApplicationVariables.Replace(newScriptCode, replacement);
                }
            }
            #endregion

            #region Script Parts
            // Each section below is located in ScriptCode rather than the working copy. Its old
            // body is compared with the property after line breaks are trimmed from the old body's
            // ends.
            String currentScriptCodePart = "";

            #region Pre-Installation Script Code
            // This pattern must stay identical to the one in ParseScriptCodeParts, or the body
            // replaced here would differ from the body the property was read from.
            Regex preInstallationRegex = new Regex(@"#?#\*\sPRE-INSTALLATION(.*?)(#?#\*=+)(?<PreInstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match preInstallationMatch = preInstallationRegex.Match(ScriptCode);
            currentScriptCodePart = preInstallationMatch.Groups["PreInstallationContent"].Value;

            if (currentScriptCodePart != "" && currentScriptCodePart.Trim(Environment.NewLine.ToCharArray()) != PreInstallationScriptCode)
            {
                // String.Replace swaps every occurrence of the old body text, so a repeated body
                // would also change other places in the script. A section that is missing or
                // empty is left as it is. The new body is framed by blank lines.
                newScriptCode = newScriptCode.Replace(currentScriptCodePart, doubleNewLineFormat + PreInstallationScriptCode.Trim(Environment.NewLine.ToCharArray()) + doubleNewLineFormat);
            }
            #endregion

            #region Installation Script Code
            // Same check and replacement as the pre-installation body.
            Regex installationRegex = new Regex(@"#?#\*\sINSTALLATION(.*?)(#?#\*=+)(?<InstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match installationMatch = installationRegex.Match(ScriptCode);
            currentScriptCodePart = installationMatch.Groups["InstallationContent"].Value;

            if (currentScriptCodePart != "" && currentScriptCodePart.Trim(Environment.NewLine.ToCharArray()) != InstallationScriptCode)
            {
                newScriptCode = newScriptCode.Replace(currentScriptCodePart, doubleNewLineFormat + InstallationScriptCode.Trim(Environment.NewLine.ToCharArray()) + doubleNewLineFormat);
            }
            #endregion

            #region Post-Installation Script Code
            // Same end pattern as the parse, including the tab-and-brace ending, so the replaced
            // body spans exactly what was read.
            Regex postInstallationRegex = new Regex(@"#?#\*\sPOST-INSTALLATION(.*?)(#?#\*=+)(?<PostInstallationContent>.*?)((#?#\*=+)|(\t}))", RegexOptions.Singleline);
            Match postInstallationMatch = postInstallationRegex.Match(ScriptCode);
            currentScriptCodePart = postInstallationMatch.Groups["PostInstallationContent"].Value;

            if (currentScriptCodePart != "" && currentScriptCodePart.Trim(Environment.NewLine.ToCharArray()) != PostInstallationScriptCode)
            {
                newScriptCode = newScriptCode.Replace(currentScriptCodePart, doubleNewLineFormat + PostInstallationScriptCode.Trim(Environment.NewLine.ToCharArray()) + doubleNewLineFormat);
            }
            #endregion

            #region Pre-Uninstallation Script Code
            // Same check and replacement as the pre-installation body.
            Regex preUninstallationRegex = new Regex(@"#?#\*\sPRE-UNINSTALLATION(.*?)(#?#\*=+)(?<PreUninstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match preUninstallationMatch = preUninstallationRegex.Match(ScriptCode);
            currentScriptCodePart = preUninstallationMatch.Groups["PreUninstallationContent"].Value;

            if (currentScriptCodePart != "" && currentScriptCodePart.Trim(Environment.NewLine.ToCharArray()) != PreUninstallationScriptCode)
            {
                newScriptCode = newScriptCode.Replace(currentScriptCodePart, doubleNewLineFormat + PreUninstallationScriptCode.Trim(Environment.NewLine.ToCharArray()) + doubleNewLineFormat);
            }
            #endregion

            #region Uninstallation Script Code
            // Same check and replacement as the pre-installation body.
            Regex uninstallationRegex = new Regex(@"#?#\*\sUNINSTALLATION(.*?)(#?#\*=+)(?<UninstallationContent>.*?)(#?#\*=+)", RegexOptions.Singleline);
            Match uninstallationMatch = uninstallationRegex.Match(ScriptCode);
            currentScriptCodePart = uninstallationMatch.Groups["UninstallationContent"].Value;

            if (currentScriptCodePart != "" && currentScriptCodePart.Trim(Environment.NewLine.ToCharArray()) != UninstallationScriptCode)
            {
                newScriptCode = newScriptCode.Replace(currentScriptCodePart, doubleNewLineFormat + UninstallationScriptCode.Trim(Environment.NewLine.ToCharArray()) + doubleNewLineFormat);
            }
            #endregion

            #region Post-Uninstallation Script Code
            // Keeps the optional tab before the brace, matching the parse pattern for this
            // section.
            Regex postUninstallationRegex = new Regex(@"#?#\*\sPOST-UNINSTALLATION(.*?)(#?#\*=+)(?<PostUninstallationContent>.*?)((#?#\*=+)|(\t?}))", RegexOptions.Singleline);
            Match postUninstallationMatch = postUninstallationRegex.Match(ScriptCode);
            currentScriptCodePart = postUninstallationMatch.Groups["PostUninstallationContent"].Value;

            if (currentScriptCodePart != "" && currentScriptCodePart.Trim(Environment.NewLine.ToCharArray()) != PostUninstallationScriptCode)
            {
                newScriptCode = newScriptCode.Replace(currentScriptCodePart, doubleNewLineFormat + PostUninstallationScriptCode.Trim(Environment.NewLine.ToCharArray()) + doubleNewLineFormat);
            }
            #endregion

            #endregion

            // Assigning only on change avoids a PropertyChanged notification when nothing was
            // edited.
            if (newScriptCode != ScriptCode)
                ScriptCode = newScriptCode;

        }

        /// <summary>
        /// Returns without any change if the name is already in CustomVariables or listed in
        /// PSADTAppVariable.StandardApplicationVariables.
        /// </summary>
        public void AddCustomVariable(PSADTAppVariable variableToAdd)
        {
            var duplicateVariable = CustomVariables.FirstOrDefault((curVar) => { return curVar.Name == variableToAdd.Name; });
            Boolean shouldAdd = duplicateVariable == null && !PSADTAppVariable.StandardApplicationVariables.Contains(variableToAdd.Name);

            if (!shouldAdd)
                return;

            String newScriptCode = ScriptCode;
            String doubleNewLineFormat = Environment.NewLine + Environment.NewLine;

            // The single # also matches inside the "## Variables: Application" header. The body up
            // to the first separator is trimmed of line breaks and the new assignment is appended
            // on a tab-indented line. The result is framed by blank lines, with a trailing tab
            // before the separator.
            Regex appVariablesReplaceRegex = new Regex(@"(# Variables: Application)(?<ApplicationVariablesContent>.*?)(#\*=+)", RegexOptions.Singleline);
            Match matchApp = appVariablesReplaceRegex.Match(newScriptCode);
            String appVars = matchApp.Groups["ApplicationVariablesContent"].Value.Trim(Environment.NewLine.ToCharArray());

            String newAppVars = appVars + Environment.NewLine + "\t" + variableToAdd.ToString();
            newAppVars = doubleNewLineFormat + newAppVars + doubleNewLineFormat + "\t";

            // Plain text replacement of the old body, so identical text elsewhere in the script
            // changes too. If the header is missing, the body is empty and String.Replace throws
            // ArgumentException for the empty search string, before the variable reaches the
            // collection.
            newScriptCode = newScriptCode.Replace(matchApp.Groups["ApplicationVariablesContent"].Value, newAppVars);

            CustomVariables.Add(variableToAdd);
            
            if(newScriptCode != ScriptCode)
                ScriptCode = newScriptCode;
        }

        /// <summary>
        /// Removes every quoted assignment of the variable's name from the script, then drops the
        /// object from CustomVariables.
        /// </summary>
        public void RemoveCustomVariable(PSADTAppVariable variableToRemove)
        {
            String newScriptCode = ScriptCode;

            // Needs whitespace on both sides of = and a quoted value, and takes a trailing CRLF so
            // the line break goes too. For example, "[string]$myVar = 'x'" with its CRLF is
            // removed whole. Leading tabs are removed only together with a [type] cast, and an
            // unquoted assignment does not match and stays in the script.
            Regex matchRegEx = new Regex(@"(?<VariablePrefix>\t*\[.*\])*(\$)(?<VariableName>" + variableToRemove.Name + @")\s+=\s+(\""|\')(?<VariableValue>.*)(\""|\')(\r\n)?", RegexOptions.None);

            if (matchRegEx.IsMatch(ScriptCode))
            {
                newScriptCode = matchRegEx.Replace(newScriptCode, "");
            }
            
            if(newScriptCode != ScriptCode)
                ScriptCode = newScriptCode;

            // Collection.Remove compares items with Equals, so the object passed must equal one
            // the collection holds; the script text is edited either way.
            CustomVariables.Remove(variableToRemove);
        }
        #endregion
    }
}
