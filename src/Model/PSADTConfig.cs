/*
 * Reads an XML configuration file into a tree of editable sections and settings, saves it back,
 * and finds the log folder it points to. The constructor calls Load, which parses the file and
 * reads its version. Load then wraps each child of the root whose name ends in "_options" as a
 * section, with one setting per child element. Each setting keeps its XML element and writes every
 * Value change into it, so Save only has to serialize the same XmlDocument. AllSettings indexes
 * those same setting objects by name across all sections, and GetLogfileDirectory reads from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace PSADTPackageWizard.Model
{
    public class PSADTConfig : PSADTObject
    {
        public string FilePath { get; set; }
        public XmlDocument XmlDocument { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Rebuilt by each Load call, with one entry per "_options" element in document order.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<PSADTConfigSection> _sections;
        public System.Collections.ObjectModel.ObservableCollection<PSADTConfigSection> Sections
        {
            get
            {
                return _sections;
            }

            set
            {
                _sections = value;
                NotifyPropertyChanged("Sections");
            }
        }

        /// <summary>
        /// Keyed by element local name across every section, so a name repeated in two sections
        /// makes Dictionary.Add throw during Load.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, PSADTConfigSetting> _allSettings;
        public System.Collections.Generic.Dictionary<string, PSADTConfigSetting> AllSettings
        {
            get
            {
                return _allSettings;
            }
            set
            {
                _allSettings = value;
                NotifyPropertyChanged("AllSettings");
            }
        }

        public PSADTConfig(string filePath)
        {
            FilePath = filePath;
            Load();
        }

        /// <summary>
        /// Tries the Config_Version element first. It falls back to a version written anywhere in
        /// the markup as "AppDeployToolkitConfig Version: x.y.z", and returns "-" when neither is
        /// found.
        /// </summary>
        private string ExtractVersion()
        {
            string version = "-";

            string xPath = "//Config_File/Config_Version";

            var versionNode = XmlDocument.SelectSingleNode(xPath) as XmlElement;
            if (versionNode != null)
            {
                version = versionNode.InnerText;
            }
            else
            {
                // extract version for 3.7.0 and higher
                Regex regex = new Regex(@"AppDeployToolkitConfig Version: (?<Version>\d+\.\d+\.\d+)");
                // InnerXml includes comment text, so the regex also finds a version written inside
                // an XML comment.
                var versionMatch = regex.Match(XmlDocument.InnerXml);
                if (versionMatch.Groups["Version"].Success)
                {
                    version = versionMatch.Groups["Version"].Value;
                }
            }

            return version;
        }

        /// <summary>
        /// Replaces the document and both collections, so setting objects from an earlier load stay
        /// bound to the old XmlDocument and their edits are not saved.
        /// </summary>
        public void Load()
        {
            XmlDocument = new XmlDocument();
            // A null resolver stops the load from fetching external entities or DTDs.
            XmlDocument.XmlResolver = null;
            // Passing true lets StreamReader pick the encoding from a byte order mark.
            using (TextReader tr = new StreamReader(FilePath, true))
            {
                XmlDocument.Load(tr);
            }

            Sections = new System.Collections.ObjectModel.ObservableCollection<PSADTConfigSection>();
            AllSettings = new Dictionary<string, PSADTConfigSetting>();

            Version = ExtractVersion();

            var xPath = "/AppDeployToolkit_Config/*";
            var nodes = XmlDocument.SelectNodes(xPath);
            foreach (XmlNode node in nodes)
            {
                // ToLower makes the suffix check case-insensitive, so "Toolkit_Options" and
                // "UI_OPTIONS" both become sections.
                if (node.LocalName.ToLower().EndsWith("_options"))
                {
                    // create section
                    XmlElement xmlElement = node as XmlElement;
                    PSADTConfigSection section = new PSADTConfigSection(xmlElement);

                    for (int i = 0; i < xmlElement.ChildNodes.Count; i++)
                    {
                        XmlNode childNode = xmlElement.ChildNodes[i];
                        // A comment is taken as the description of the setting added just before
                        // it in the same section.
                        if (childNode.NodeType == XmlNodeType.Comment)
                        {
                            // get description for the last setting
                            var lastSetting = section.Settings[section.Settings.Count - 1];
                            // Keeps only the text before the first CR or LF character, e.g. " Log
                            // folder\r\n more" gives " Log folder".
                            lastSetting.Description = childNode.InnerText.Split(System.Environment.NewLine.ToCharArray())[0];
                            // skip the comment
                            continue;
                        }

                        // Every remaining child node is cast to an element and becomes a setting
                        // that holds it, added both to the section and to AllSettings.
                        XmlElement childElement = childNode as XmlElement;
                        PSADTConfigSetting newSetting = new PSADTConfigSetting(childElement);
                        section.Settings.Add(newSetting);

                        AllSettings.Add(newSetting.Name, newSetting);
                    }


                    Sections.Add(section);
                }
            }
        }

        public void Save()
        {
            // UnicodeEncoding(false, true) writes UTF-16 little-endian with a byte order mark, and
            // append false overwrites the whole file.
            using (System.IO.TextWriter writer = new System.IO.StreamWriter(FilePath, false, new System.Text.UnicodeEncoding(false, true)))
            {
                XmlDocument.Save(writer);
            }
        }

        /// <summary>
        /// Uses Toolkit_LogPath, else MSI_LogPath, else Logs\Software under %windir%, and returns
        /// null when the resolved folder does not exist.
        /// </summary>
        public DirectoryInfo GetLogfileDirectory()
        {
            string logPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), @"Logs\Software"); ; //logging details
            if (AllSettings.ContainsKey("Toolkit_LogPath"))
            {
                logPath = AllSettings["Toolkit_LogPath"].Value;
            }
            else if (AllSettings.ContainsKey("MSI_LogPath"))
            {
                logPath = AllSettings["MSI_LogPath"].Value;
            }

            // is it an environment variable? then get destination environment variable
            if (logPath.StartsWith("$"))
            {
                Regex regex = new Regex("((\\$.{3})(?<EnvironmentVariableName>[^\\\\]*))?(?<Path>.*)(\\n)?");
                var match = regex.Match(logPath);
                string envVar = match.Groups["EnvironmentVariableName"].Value.ToLower();
                string path = match.Groups["Path"].Value;
                logPath = Environment.GetEnvironmentVariable(envVar) + path;
            }

            if (Directory.Exists(logPath))
            {
                return new System.IO.DirectoryInfo(logPath);
            }

            return null;
        }
    }

    /// <summary>
    /// Groups the settings of one "_options" element; Name is its local name and Settings starts
    /// empty for Load to fill.
    /// </summary>
    public class PSADTConfigSection : PSADTObject
    {
        private XmlElement _xmlElement;
        public System.Collections.ObjectModel.ObservableCollection<PSADTConfigSetting> Settings { get; set; }

        public XmlElement XmlElement
        {
            get
            {
                return _xmlElement;
            }

            set
            {
                _xmlElement = value;
                NotifyPropertyChanged("XmlElement");
            }
        }

        public PSADTConfigSection(XmlElement xmlElement)
        {
            XmlElement = xmlElement;
            Name = XmlElement.LocalName;
            Settings = new System.Collections.ObjectModel.ObservableCollection<PSADTConfigSetting>();
        }
    }

    public class PSADTConfigSetting : PSADTVariable
    {
        private XmlElement _xmlElement;
        private string _displayName;
        private string _value;
        private string _dataType;

        /// <summary>
        /// Updates this field, the inherited PSADTVariable.Value and the element text together, so
        /// the bound UI and the document written by Save agree.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
                base.Value = value;
                XmlElement.InnerText = value;
                NotifyPropertyChanged("Value");
            }
        }

        public XmlElement XmlElement
        {
            get
            {
                return _xmlElement;
            }
            set
            {
                _xmlElement = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                _displayName = value;
                NotifyPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Declared anew here, so it is separate from the inherited DataType, which the
        /// parameterless base constructor leaves unset.
        /// </summary>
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

        /// <summary>
        /// XmlElement must be assigned before Value, because the Value setter writes into the
        /// element.
        /// </summary>
        public PSADTConfigSetting(XmlElement xmlElement)
        {
            XmlElement = xmlElement;
            Name = xmlElement.LocalName;
            Value = xmlElement.InnerText;
            DataType = GetDataType(Value);

            // For example "Toolkit_LogPath" displays as "Toolkit LogPath".
            DisplayName = Name.Replace("_", " ");
        }

        /// <summary>
        /// Checks in a fixed order: "True" or "false" gives bool, and "1" gives integer because
        /// bool.TryParse rejects it. An existing directory gives path, and anything else gives
        /// string. The path result depends on the folders present on the machine that runs it.
        /// </summary>
        public string GetDataType(string value)
        {
            // set data type
            string type = "string";
            bool boolean;
            int integer;
            if (bool.TryParse(value, out boolean))
            {
                type = "bool";
            }
            else if (int.TryParse(value, out integer))
            {
                type = "integer";
            }
            else if (Directory.Exists(value))
            {
                type = "path";
            }

            return type;


        }
    }
}
