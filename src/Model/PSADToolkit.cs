/*
 * Loads a toolkit folder into memory. It locates the config file, main script, deployment template
 * and launcher executable anywhere beneath the folder, then reads the main script text to extract
 * functions with their help and parameter metadata, environment variable names and the toolkit
 * version. The constructor fixes the order: the file lookup must come first because every parser
 * and the PSADTConfig load read the FileInfo values it sets. Each parser rereads the main script
 * from disk instead of sharing the text, and text that the regular expressions do not match is
 * skipped rather than reported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class PSADToolkit : BaseModel
    {

        private PSADTConfig _config;
        public PSADTConfig Config
        {
            get { return _config; }
            set
            {
                _config = value;
                this.NotifyPropertyChanged("Config");
            }
        }

        /// <summary>
        /// Root folder given to the constructor; every file search starts here.
        /// </summary>
        private DirectoryInfo _directory;
        public DirectoryInfo Directory
        {
            get { return _directory; }
            set
            {
                _directory = value;
                this.NotifyPropertyChanged("Directory");
            }
        }

        /// <summary>
        /// Three-part version taken from the main script, or "-" when no version line matches.
        /// </summary>
        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                this.NotifyPropertyChanged("Version");
            }
        }

        /// <summary>
        /// True when the root folder has a direct subfolder named SupportFiles. Deeper folders are
        /// not searched, because GetDirectories is called without a recursive option.
        /// </summary>
        private bool _hasSupportFilesDirectory;
        public bool HasSupportFilesDirectory
        {
            get { return _hasSupportFilesDirectory; }
            set
            {
                _hasSupportFilesDirectory = value;
                this.NotifyPropertyChanged("HasSupportFilesDirectory");
            }
        }
        // Toolkit files
        private FileInfo _configFile;
        public FileInfo ConfigFile
        {
            get { return _configFile; }
            set
            {
                _configFile = value;
                this.NotifyPropertyChanged("ConfigFile");
            }
        }

        private FileInfo _mainFile;
        public FileInfo MainFile
        {
            get { return _mainFile; }
            set
            {
                _mainFile = value;
                this.NotifyPropertyChanged("MainFile");
            }
        }


        private FileInfo _deploymentScriptTemplateFile;
        public FileInfo DeploymentScriptTemplateFile
        {
            get { return _deploymentScriptTemplateFile; }
            set
            {
                _deploymentScriptTemplateFile = value;
                this.NotifyPropertyChanged("DeploymentScriptTemplateFile");
            }
        }


        private FileInfo _deployApplicationExeFile;
        public FileInfo DeployApplicationExeFile
        {
            get { return _deployApplicationExeFile; }
            set
            {
                _deployApplicationExeFile = value;
                this.NotifyPropertyChanged("DeployApplicationExeFile");
            }
        }

        /// <summary>
        /// One entry per function matched in the main script, in file order.
        /// </summary>
        private ObservableCollection<PSADTFunction> _functions;
        public ObservableCollection<PSADTFunction> Functions
        {
            get { return _functions; }
            set
            {
                _functions = value;
                this.NotifyPropertyChanged("Functions");
            }
        }

        /// <summary>
        /// Holds only the names of $env variables; each PSADTVariable is created from the name
        /// alone.
        /// </summary>
        private ObservableCollection<PSADTVariable> _environmentVariables;
        public ObservableCollection<PSADTVariable> EnvironmentVariables
        {
            get { return _environmentVariables; }
            set
            {
                _environmentVariables = value;
                this.NotifyPropertyChanged("EnvironmentVariables");
            }
        }

        /// <summary>
        /// Holds the two fixed entries dirFiles and dirSupportFiles, added by
        /// ParseToolkitVariables.
        /// </summary>
        private ObservableCollection<PSADTVariable> _scriptDirectoryVariables;
        public ObservableCollection<PSADTVariable> ScriptDirectoryVariables
        {
            get { return _scriptDirectoryVariables; }
            set
            {
                _scriptDirectoryVariables = value;
                this.NotifyPropertyChanged("ScriptDirectoryVariables");
            }
        }

        /// <summary>
        /// Any failing step throws out of the constructor. A missing file makes files[0] throw
        /// IndexOutOfRangeException, and an unreadable main script fails in File.ReadAllText.
        /// </summary>
        public PSADToolkit(string toolkitDirectoryPath)
        {

            this.Directory = new DirectoryInfo(toolkitDirectoryPath);
            this.Functions = new ObservableCollection<PSADTFunction>();
            this.EnvironmentVariables = new ObservableCollection<PSADTVariable>();
            this.ScriptDirectoryVariables = new ObservableCollection<PSADTVariable>();
            this.InitToolkitFiles();
            this.ParseToolkitFunctions();
            this.ParseToolkitVariables();
            this.Config = new PSADTConfig(this.ConfigFile.FullName);
            this.Version = this.ExtractVersion();
            this.HasSupportFilesDirectory = this.Directory.GetDirectories("SupportFiles").Length != 0;

        }


        /// <summary>
        /// Searches the whole tree for each file name. Apart from the template, it takes the first
        /// hit in the order the file system returns them; a name found nowhere makes the indexing
        /// throw.
        /// </summary>
        private void InitToolkitFiles()
        {
            // config file
            FileInfo[] files = this.Directory.GetFiles("AppDeployToolkitConfig.xml", System.IO.SearchOption.AllDirectories);
            this.ConfigFile = files[0];

            // main file
            files = this.Directory.GetFiles("AppDeployToolkitMain.ps1", System.IO.SearchOption.AllDirectories);
            this.MainFile = files[0];

            // template file
            files = this.Directory.GetFiles("Deploy-Application.ps1", System.IO.SearchOption.AllDirectories);
            // Drops copies whose folder or parent folder is named examples in any case, e.g.
            // root\Examples\VLC\Deploy-Application.ps1. Single then requires exactly one remaining
            // copy and throws InvalidOperationException for none or several.
            this.DeploymentScriptTemplateFile = files.Single(fi => fi.Directory.Name.ToLower() != "examples" && fi.Directory.Parent.Name.ToLower() != "examples");

            // exe-App file
            files = this.Directory.GetFiles("Deploy-Application.exe", System.IO.SearchOption.AllDirectories);
            this.DeployApplicationExeFile = files[0];

        }

        /// <summary>
        /// Parses the <b>AppDeployToolkitMain.ps1</b> script file for defined functions.<br>
        /// Gets the comment-based inline help and metadata of each function found.
        /// </summary>
        private void ParseToolkitFunctions()
        {
            string toolkitScriptContent = File.ReadAllText(this.MainFile.FullName);


            // Singleline lets dots span lines. A match needs, in order: Function and a name, an
            // opening brace, a <# ... #> help block, an optional [CmdletBinding(...)] and Param(.
            // The parameter block is then captured lazily up to the first run of CR, LF or tab
            // characters that is followed by a closing parenthesis.
            Regex functionRegex = new Regex(
                @"Function\s(?<FunctionName>[\w-:]*)\s+\{(.*?)\<\#(?<FunctionDescription>.*?)\#\>(\s+)(?<CmdletBindingTag>\[CmdletBinding\(.*?\)\])?(\s+)(?<ParamTag>Param(\s)?\(\s+)(?<ParamMetaData>.*?(\r|\n|\t)+(?=(\))))",
                (RegexOptions.Multiline | RegexOptions.Singleline));

            MatchCollection functionMatches = functionRegex.Matches(toolkitScriptContent);

            foreach (Match functionMatch in functionMatches)
            {

                string functionName = functionMatch.Groups["FunctionName"].Value;
                string functionDescription = functionMatch.Groups["FunctionDescription"].Value;
                string parameterMetaDataDescription = functionMatch.Groups["ParamMetaData"].Value;
                // Takes only the first line after .DESCRIPTION: the \s+ swallows the line break
                // and indentation, and the lazy capture stops at the next line end. Without a
                // .DESCRIPTION keyword the group fails and the short description is empty.
                Regex shortDescriptionRegex = new Regex(@"(\.DESCRIPTION)(\s+)(?<FunctionShortDescription>.*?)(\r?\n)", (RegexOptions.None));
                Match shortDescriptionMatch = shortDescriptionRegex.Match(functionDescription);
                string functionShortDescription = shortDescriptionMatch.Groups["FunctionShortDescription"].Value;

                // create function object
                PSADTFunction parsedFunction = new PSADTFunction(functionName, functionDescription, functionShortDescription);


                // manage function parameter descriptions
                Regex parameterDescriptionRegex = new Regex(
                    @"\.PARAMETER\s(?<ParameterName>[\w-]+)(\s*)(?<ParameterDescription>.*?)(\r?\n)", (RegexOptions.Singleline));
                // Help-text .PARAMETER entries create the function's parameter objects, in help
                // order and with only the first line of each description. A parameter declared in
                // Param but never documented gets no object.
                MatchCollection parameterDescriptionMatches = parameterDescriptionRegex.Matches(functionDescription);

                foreach (Match parameterMatch in parameterDescriptionMatches)
                {
                    string parameterName = parameterMatch.Groups["ParameterName"].Value;
                    string parameterDescription = parameterMatch.Groups["ParameterDescription"].Value;
                    PSADTVariable parsedParameter = new PSADTVariable(parameterName, parameterDescription, "");
                    parsedFunction.Parameters.Add(parsedParameter);
                }


                // manage function examples
                Regex exampleRegex = new Regex(@"\.EXAMPLE(\s*)(?<ExampleText>.*?)(\r?\n)", (RegexOptions.Singleline));
                // Each .EXAMPLE contributes only the first non-blank line after the keyword.
                MatchCollection exampleMatches = exampleRegex.Matches(functionDescription);
                foreach (Match exampleMatch in exampleMatches)
                {
                    string exampleText = exampleMatch.Groups["ExampleText"].Value;
                    parsedFunction.Examples.Add(exampleText);
                }

                // manage function parameter meta data
                ParseParameterMetaData(parameterMetaDataDescription, parsedFunction);

                this.Functions.Add(parsedFunction);
            }

        }



        /// <summary>
        /// Parses the parameter metadata description to get parameter metadata
        /// </summary>
        private void ParseParameterMetaData(string parameterMetaDataDescription, PSADTFunction parsedFunction)
        {
            // Each match starts at a [Parameter...] line. It then accepts, each optional and only
            // in this order, a [Validate...], an [Allow...], an [Alias...] and a second
            // [Validate...] line, followed by an optional [Type] and the $Name, then either a
            // default (after spaces or =, to line end) or a comma. Example:
            // [Parameter(Mandatory=$false)], [ValidateSet('x86','x64')], [string]$Arch = 'x86'
            // gives DataType string, ParameterName $Arch and DefaultValue 'x86'.
            Regex parameterMetaDataRegex = new Regex(@"(?<ParameterTag>\[Parameter[^\r\n]+(?=(\r\n?|\n)))((\s+)(?<ValidateTag>\[Validate[^\r\n]+(?=(\r\n?|\n))))?((\s+)(?<AllowTag>\[Allow[^\r\n]+(?=(\r\n?|\n))))?((\s+)(?<AliasTag>\[Alias[^\r\n]+(?=(\r\n?|\n))))?((\s+)(?<ValidateTag2>\[Validate[^\r\n]+(?=(\r\n?|\n))))?((\s+)(?<ParameterInfo>(\[(?<DataType>[\w\[\]].+)\]))?(?<ParameterName>\$[\w_:]+)(([\s=]+(?<DefaultValue>[^\r\n]+(?=(\r\n?|\n))))|\,))?", (RegexOptions.Multiline));

            MatchCollection parameterMetaDataMatches = parameterMetaDataRegex.Matches(parameterMetaDataDescription);

            foreach (Match metaMatch in parameterMetaDataMatches)
            {

                PSADTVariable parameter = null;

                string parameterName = metaMatch.Groups["ParameterName"].Value;
                string parameterDataType = metaMatch.Groups["DataType"].Value;
                string parameterDefaultValue = metaMatch.Groups["DefaultValue"].Value;
                string parameterTag = metaMatch.Groups["ParameterTag"].Value;
                string validateTag = metaMatch.Groups["ValidateTag"].Value;
                string validateTag2 = metaMatch.Groups["ValidateTag2"].Value;
                string allowTag = metaMatch.Groups["AllowTag"].Value;
                string aliasTag = metaMatch.Groups["AliasTag"].Value;


                // Strips the $ and finds the help-derived parameter by name, ignoring case, so
                // $Path finds the entry created from .PARAMETER path.
                string parameterNameTrimmed = parameterName.Replace("$", "");
                parameter = null;
                foreach (PSADTVariable searchParameter in parsedFunction.Parameters)
                {
                    if (searchParameter.Name.ToLower().Equals(parameterNameTrimmed.ToLower()))
                    {
                        parameter = searchParameter;
                        break;
                    }
                }

                // Parameter is null because the param tag was not specified in the function description
                if (parameter != null)
                {
                    // A plain substring test on the lower-cased tag: Mandatory=$true matches, but
                    // Mandatory = $true written with spaces is read as not mandatory.
                    bool isParameterMandatory = parameterTag.ToLower().Contains("mandatory=$true");
                    parameter.IsMandatory = isParameterMandatory;

                    // Stored lower-cased, e.g. [String[]] becomes string[]; empty when the Param
                    // line has no type.
                    string paramDataType = parameterDataType.ToLower();
                    parameter.DataType = paramDataType;

                    // Normalises the raw default in steps: drop trailing commas, then strip single
                    // or double quotes when the value is wrapped in them, then trim trailing line
                    // breaks and spaces from values mentioning $true or $false. Example:
                    // 'Continue', becomes 'Continue' and then Continue.
                    string parameterDefaultValueTrimmed = parameterDefaultValue;
                    parameterDefaultValueTrimmed = parameterDefaultValueTrimmed.EndsWith(",") ? parameterDefaultValueTrimmed.TrimEnd(",".ToCharArray()) : parameterDefaultValueTrimmed;
                    parameterDefaultValueTrimmed = (parameterDefaultValueTrimmed.StartsWith("'") && parameterDefaultValueTrimmed.EndsWith("'")) ? parameterDefaultValueTrimmed.Trim("'".ToCharArray()) : parameterDefaultValueTrimmed;
                    parameterDefaultValueTrimmed = (parameterDefaultValueTrimmed.StartsWith("\"") && parameterDefaultValueTrimmed.EndsWith("\"")) ? parameterDefaultValueTrimmed.Trim("\"".ToCharArray()) : parameterDefaultValueTrimmed;
                    parameterDefaultValueTrimmed = (parameterDefaultValueTrimmed.ToLower().Contains("$true") || parameterDefaultValueTrimmed.ToLower().Contains("$false")) ? parameterDefaultValueTrimmed.TrimEnd("\r\n ".ToCharArray()) : parameterDefaultValueTrimmed;
                    // A switch with no default, such as [switch]$Force, (the comma branch leaves
                    // DefaultValue empty) gets $false.
                    if (parameter.DataType == "switch" && parameterDefaultValueTrimmed == string.Empty) parameterDefaultValueTrimmed = "$false";
                    parameter.DefaultValue = parameterDefaultValueTrimmed;

                    // Get Validate Set values and convert them into the possible values.
                    bool isValidateSetTag = false;
                    string validSetText = "";
                    List<string> possibleValues = new List<string>();

                    // The first Validate slot wins. The second is used only when the first is not
                    // a ValidateSet, e.g. [ValidateNotNullorEmpty()] followed by
                    // [ValidateSet(...)].
                    if (validateTag.ToLower().Contains("validateset("))
                    {
                        isValidateSetTag = true;
                        validSetText = validateTag;
                    }
                    else if (validateTag2.ToLower().Contains("validateset("))
                    {
                        isValidateSetTag = true;
                        validSetText = validateTag2;
                    }

                    if (isValidateSetTag)
                    {

                        // Captures every quoted item, accepting either quote character at each
                        // end, so ValidateSet('x86','x64') yields x86 and x64. PossibleValues is
                        // assigned only when a ValidateSet exists; otherwise it is left untouched.
                        Regex validateSetRegex = new Regex(@"(?<Quote>([""']))(?<Value>(.*?))(?<Quote>([""']))", (RegexOptions.Singleline));
                        MatchCollection validateSetMatches = validateSetRegex.Matches(validSetText);

                        foreach (Match validateSetMatch in validateSetMatches)
                        {
                            possibleValues.Add(validateSetMatch.Groups["Value"].Value);
                        }
                        parameter.PossibleValues = possibleValues;
                    }

                }


            }
        }

        /// <summary>
        /// Parses the <b>AppDeployToolkitMain.ps1</b> script file to get the available variables
        /// </summary>
        private void ParseToolkitVariables()
        {
            string toolkitScriptContent = File.ReadAllText(this.MainFile.FullName);


            // Takes the text from the line after the first environment-variables marker comment up
            // to the next run of # characters. Without the marker the content is empty and no
            // environment variables are added.
            Regex variablesRegex = new Regex(@"(# Variables: Environment Variables|# Variables: Environment)(.*?)\n(?<EnvironmentVariablesContent>.*?)(#+)", (RegexOptions.Singleline));
            Match variablesMatch = variablesRegex.Match(toolkitScriptContent);
            string environmentVariablesContent = variablesMatch.Groups["EnvironmentVariablesContent"].Value;

            // With neither Multiline nor Singleline, each match stays on one line: an optional
            // bracketed cast, then $env..., spaces, =, spaces and the rest of the line. For
            // [string]$envProgramData = ... the captured name is envProgramData, and only that
            // name is stored.
            Regex environmentVariableRegex = new Regex(@"(?<VariablePrefix>\t*\[.*\])*(\$)(?<VariableName>env.*)\s+=\s+(?<VariableValue>.*)", RegexOptions.None);
            MatchCollection environmentVariableMatches = environmentVariableRegex.Matches(environmentVariablesContent);

            foreach (Match environmentVariableMatch in environmentVariableMatches)
            {
                string envVariablePrefix = environmentVariableMatch.Groups["VariablePrefix"].Value;
                string envVariableName = environmentVariableMatch.Groups["VariableName"].Value;
                string envVariableValue = environmentVariableMatch.Groups["VariableValue"].Value;

                PSADTVariable envVariable = new PSADTVariable(envVariableName);
                this.EnvironmentVariables.Add(envVariable);
            }

            // These two fixed entries are added after the scan, whether or not any environment
            // variables were found.
            this.ScriptDirectoryVariables.Add(new PSADTVariable("dirFiles", "Package Files directory", ""));
            this.ScriptDirectoryVariables.Add(new PSADTVariable("dirSupportFiles", "Package SupportFiles directory", ""));

        }


        /// <summary>
        /// Returns "-" unless the script has appDeployMainScriptVersion, whitespace, = and
        /// whitespace, followed on the same line by a dotted three-part number. For
        /// appDeployMainScriptVersion = [version]'3.8.4' the result is 3.8.4.
        /// </summary>
        private string ExtractVersion()
        {
            string version = "-";
            string toolkitScriptContent = File.ReadAllText(this.MainFile.FullName);

            Regex versionRegex = new Regex(@"appDeployMainScriptVersion\s+=\s+(.*)(?<Version>\d+\.\d+\.\d+)", RegexOptions.None);
            Match versionMatch = versionRegex.Match(toolkitScriptContent);

            if (versionMatch.Groups["Version"].Success)
            {
                version = versionMatch.Groups["Version"].Value;
            }

            return version;
        }



    }
}
