/*
 * Deploys a packaged application to an SCCM collection by running an external PowerShell deploy
 * script with arguments taken from an SccmApplicationImportData. The constructor checks that the
 * script exists. DeployApplication changes into the script's folder, calls the script by relative
 * name in the same PowerShell call, and returns whatever PowershellExecuter gives back.
 */
using PSADTPackageWizard.Model;
using System;
using System.IO;

namespace PSADTPackageWizard.Model
{
    public class SccmApplicationDeployer
    {
        private PowershellExecuter _psExecuter;
        private FileInfo _powershellDeployScriptFile;

        /// <summary>
        /// Throws FileNotFoundException if the path doesn't exist at construction. The file isn't
        /// checked again before each deployment.
        /// </summary>
        public SccmApplicationDeployer(string powershellDeployScriptPath)
        {
            if (!File.Exists(powershellDeployScriptPath))
                throw new FileNotFoundException("The deploy script doesn't exists at path: " + powershellDeployScriptPath);

            _powershellDeployScriptFile = new FileInfo(powershellDeployScriptPath);
            _psExecuter = new PowershellExecuter();
        }

        public PowershellExecutionResult DeployApplication(SccmApplicationImportData importData, string accountName, string accountPassword)
        {
            // Maps the displayed choice to the script's value. Text containing "On Demand" becomes
            // OnDemand, text containing "Application Catalog" becomes
            // AfterUserRequestAndAdminApproval, and anything else passes through unchanged. A null
            // DeploymentMethod throws NullReferenceException here.
            string deploymentMethod = importData.DeploymentMethod;
            if(importData.DeploymentMethod.Contains("On Demand"))
                deploymentMethod = "OnDemand";
            else if(importData.DeploymentMethod.Contains("Application Catalog"))
            {
                deploymentMethod = "AfterUserRequestAndAdminApproval";
            }


            // Changing directory first lets the script be called as .\name. Both commands are
            // joined with a semicolon so they run in one invocation.
            string changeDirectoryScript = string.Format("cd '{0}'", EscapeArgument(_powershellDeployScriptFile.Directory.FullName));

            // Every value except the script name and the two dates is escaped and placed inside
            // single quotes. The collection name comes from DeviceCollection or UserCollection
            // depending on IsDeviceCollection, and CollectionType is set to the matching literal
            // Device or User. The dates use the current culture's default ToString.
            string script = 
                string.Format(@"{0} -PackagePath '{1}' -CollectionName '{2}' -CollectionType '{3}' -DistributionPointGroupName '{4}' -DetectionCode '{5}' -DeploymentMethod '{6}' -AvailableAt '{7}' -AvailableEndsAt '{8}' -Account '{9}' -Password '{10}' -SccmServer '{11}' -SiteCode '{12}' -SccmContentPath '{13}'",
                ".\\" + _powershellDeployScriptFile.Name,
                EscapeArgument(importData.PackagePath),
                EscapeArgument(importData.IsDeviceCollection ? importData.DeviceCollection : importData.UserCollection),
                importData.IsDeviceCollection ? "Device" : "User",
                EscapeArgument(importData.DistributionPointGroup),
                EscapeArgument(importData.DetectionCode),
                EscapeArgument(deploymentMethod),
                importData.AvailableAt.ToString(),
                importData.AvailableEndsAt.ToString(),
                EscapeArgument(accountName),
                EscapeArgument(accountPassword),
                EscapeArgument(importData.Server),
                EscapeArgument(importData.SiteCode),
                EscapeArgument(importData.ContentSharePath));

            PowershellExecutionResult result = _psExecuter.ExecuteScript(changeDirectoryScript + ";" + script);

            return result;
        }

        /// <summary>
        /// Doubles each single quote, which is how PowerShell writes a literal quote inside a
        /// single-quoted string, so it's becomes it''s. A null value is returned as is, and
        /// string.Format renders it as empty text.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
