/*
 * Imports a packaged application into SCCM by running an external PowerShell import script. It
 * follows the same change-directory-then-run pattern as the deployer, but passes only the package
 * path, detection code, credentials, server, site code and content share path. The constructor
 * checks that the script exists.
 */
using System;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class SccmApplicationImporter
    {
        private PowershellExecuter _psExecuter;
        private FileInfo _powershellImportScriptFile;

        /// <summary>
        /// Throws FileNotFoundException if the script is missing at construction. It isn't checked
        /// again before each import.
        /// </summary>
        public SccmApplicationImporter(string powershellImportScriptPath)
        {
            if (!File.Exists(powershellImportScriptPath))
                throw new FileNotFoundException("The import script doesn't exists at path: " + powershellImportScriptPath);

            _powershellImportScriptFile = new FileInfo(powershellImportScriptPath);
            _psExecuter = new PowershellExecuter();
        }

        public PowershellExecutionResult ImportApplication(SccmApplicationImportData importData, string accountName, string accountPassword)
        {
            // Moves into the script's folder so it can be called as .\name. Both commands run in
            // one invocation, joined by a semicolon.
            string changeDirectoryScript = string.Format("cd '{0}'", EscapeArgument(_powershellImportScriptFile.Directory.FullName));
            // Every value except the script name is escaped and wrapped in single quotes. A null
            // value becomes empty quotes through string.Format.
            string script = 
                string.Format(@"{0} -PackagePath '{1}' -DetectionCode '{2}' -Account '{3}' -Password '{4}' -SccmServer '{5}' -SiteCode '{6}' -SccmContentPath '{7}'",
                ".\\" + _powershellImportScriptFile.Name,
                            EscapeArgument(importData.PackagePath),
                            EscapeArgument(importData.DetectionCode),
                            EscapeArgument(accountName),
                            EscapeArgument(accountPassword),
                            EscapeArgument(importData.Server),
                            EscapeArgument(importData.SiteCode),
                            EscapeArgument(importData.ContentSharePath));

            PowershellExecutionResult result = _psExecuter.ExecuteScript(changeDirectoryScript + ";" + script);

            return result;
        }

        /// <summary>
        /// Doubles single quotes so each value stays one PowerShell single-quoted literal; it's
        /// becomes it''s, and null passes through.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
