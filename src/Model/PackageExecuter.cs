/*
 * Runs a package's Deploy-Application entry point as a separate elevated process, either through
 * PowerShell or through the package's Deploy-Application.exe, and records the outcome in a
 * PackageExecutionResult. SetPackage must be called first, since it creates the Result that every
 * later step writes into. Execute builds the process, waits for it by polling, derives success and
 * a message from errors and the exit code, then looks up the toolkit log file. The call blocks its
 * thread until the deployment finishes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace PSADTPackageWizard.Model
{
    public class PackageExecuter : BaseModel
    {
        private PackageExecutionResult _result;
        public Package Package { get; set; }
        /// <summary>
        /// Passed as -DeploymentType; also forms the result message and the log file name, for
        /// example "Install".
        /// </summary>
        public string DeploymentType { get; set; }
        public string LogfileDirectoryPath { get; set; }
        public Process RunProcess { get; set; }
        public bool UseDeployApplicationExe { get; set; }
        public string DeployMode { get; set; }
        public PackageExecutionResult Result
        {
            get
            {
                return _result;
            }
            set
            {
                _result = value;
                NotifyPropertyChanged("Result");
            }
        }

        public PackageExecuter()
        {
            DeploymentType = "Install";
            DeployMode = "NonInteractive";
        }

        /// <summary>
        /// Each call starts a fresh Result for the new package, dropping the previous run's data.
        /// </summary>
        public void SetPackage(Package package)
        {
            this.Package = package;
            Result = new PackageExecutionResult(package);
        }

        public void Execute()
        {
            try
            {
                Process process = null;

                if (UseDeployApplicationExe)
                    process = CreateRunProcessWithDeployApplicationExe();
                else
                    process = CreateRunProcessWithPowershellExe();

                RunProcess = process;

                // Start failures are caught inside and stored in Result.Error, so the steps below
                // still run.
                ExecuteRunProcess();

                CreatePackageExecutionResult();

                // The log is read after the process has exited, so it covers the whole run.
                GetLogfileContent();
                RunProcess.Dispose();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ExecuteRunProcess()
        {
            try
            {
                Result.StartDate = DateTime.Now;

                var stopWatch = new System.Diagnostics.Stopwatch();

                Result.IsExecuting = true;
                stopWatch.Start();
                RunProcess.Start();

                // Checks once a second, so Duration can exceed the actual run time by up to about
                // a second.
                while (!RunProcess.HasExited)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                stopWatch.Stop();
                Result.IsExecuting = false;
                Result.Duration = stopWatch.Elapsed;
                Result.Completed = true;
                // Marks success only for having run; the exit code is judged afterwards in
                // CreatePackageExecutionResult.
                Result.Success = true;
            }
            catch (Exception e)
            {
                Result.IsExecuting = false;
                Result.Completed = true;
                Result.Success = false;
                Result.Error = e;
            }
        }

        private Process CreateRunProcessWithPowershellExe()
        {
            // Uses Windows PowerShell under the WinDir directory.
            string powershellExePath = Path.Combine(Environment.GetEnvironmentVariable("WinDir"), @"System32\WindowsPowerShell\v1.0\PowerShell.exe");
            var process = new Process();
            process.StartInfo.FileName = powershellExePath;

            // Example with the defaults: -ExecutionPolicy Bypass -NoProfile -NoLogo -WindowStyle
            // Hidden -File "<package>\Deploy-Application.ps1" -DeploymentType Install -DeployMode
            // NonInteractive.
            process.StartInfo.Arguments = string.Format(
                "{0} -File \"{1}\" -DeploymentType {2} -DeployMode {3}",
                "-ExecutionPolicy Bypass -NoProfile -NoLogo -WindowStyle Hidden",
                Path.Combine(this.Package.Directory.FullName, "Deploy-Application.ps1"),
                this.DeploymentType,
                this.DeployMode);

            process.StartInfo.WorkingDirectory = this.Package.Directory.FullName;
            // The runas verb asks for elevation.
            process.StartInfo.Verb = "runas";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            return process;
        }

        private Process CreateRunProcessWithDeployApplicationExe()
        {
            string deployApplicationPath = Path.Combine(this.Package.Directory.FullName, "Deploy-Application.exe");
            string deployApplicationScriptPath = Path.Combine(this.Package.Directory.FullName, "Deploy-Application.ps1");
            // Removes -NoWait and -nowait, only in these two spellings, from the package's script
            // on disk before the run; the change stays in the file.
            string deployApplicationScriptContent = File.ReadAllText(deployApplicationScriptPath, Encoding.UTF8).Replace("-NoWait", "").Replace("-nowait", "");
            File.WriteAllText(deployApplicationScriptPath, deployApplicationScriptContent);
            var process = new Process();
            process.StartInfo.FileName = deployApplicationPath;

            process.StartInfo.Arguments = string.Format(
                "-DeploymentType {0} -DeployMode {1}",
                this.DeploymentType,
                this.DeployMode);

            // The working directory is the package folder, and elevation is requested through
            // runas.
            process.StartInfo.WorkingDirectory = this.Package.Directory.FullName; process.StartInfo.Verb = "runas";
            return process;
        }

        /// <summary>
        /// Success needs a run without error and exit code 0, and overwrites the Success value set
        /// during the run. A process that failed to start has no exit code to read.
        /// </summary>
        private void CreatePackageExecutionResult()
        {
            if (Result.Error == null) Result.ExitCode = RunProcess.ExitCode;
            Result.Success = Result.Error == null && Result.ExitCode == 0;
            if (Result.Success)
            {
                // Appending "ation" to the deployment type gives "Installation" for "Install" and
                // "Uninstallation" for "Uninstall".
                Result.ResultMessage = DeploymentType + "ation was successfully executed";
            }
            else
            {
                // Example: exit code 1 with no error gives "Installation was not successfully
                // executed (Exitcode: 1).".
                Result.ResultMessage = DeploymentType + "ation was not successfully executed (Exitcode: " + Result.ExitCode;
                if (Result.Error != null)
                {
                    Result.ResultMessage += ", " + Result.Error.GetType().Name + ": " + Result.Error.Message;
                    if (Result.Error.InnerException != null)
                    {
                        Result.ResultMessage += "\nInnerException: " + Result.Error.InnerException.Message;
                    }
                }

                Result.ResultMessage += ").";
            }

        }

        private void GetLogfileContent()
        {
            string logfilePath = GenerateLogFilePath(Package, DeploymentType);

            if (File.Exists(logfilePath))
            {
                Result.Logfile = new FileInfo(logfilePath);
                string content = File.ReadAllText(logfilePath, Encoding.UTF8);
                Result.LogfileContent = content;
            }
            else
            {
                // Logfile stays null in this case; only the content carries the notice.
                Result.LogfileContent = "Couldn't find the logfile.";
            }
        }

        private string GenerateLogFilePath(Package package, string deploymentType)
        {
            string logfilePath = "";
            // Spaces are removed from each of the six script values before they are joined.
            string logFileName = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_PSAppDeployToolkit_{6}.log",
                package.DeploymentScript.AppVendor.Value.Replace(" ", ""),
                package.DeploymentScript.AppName.Value.Replace(" ", ""),
                package.DeploymentScript.AppVersion.Value.Replace(" ", ""),
                package.DeploymentScript.AppArch.Value.Replace(" ", ""),
                package.DeploymentScript.AppLang.Value.Replace(" ", ""),
                package.DeploymentScript.AppRevision.Value.Replace(" ", ""),
                deploymentType);

            // Empty fields leave runs of underscores; longer runs are collapsed first because one
            // pass over "__" would turn four underscores into two. Example: vendor Acme, name
            // Tool, version 1.0 and three empty fields give
            // Acme_Tool_1.0____PSAppDeployToolkit_Install.log, which becomes
            // Acme_Tool_1.0_PSAppDeployToolkit_Install.log.
            logFileName = logFileName.Replace("_______", "_");
            logFileName = logFileName.Replace("______", "_");
            logFileName = logFileName.Replace("_____", "_");
            logFileName = logFileName.Replace("____", "_");
            logFileName = logFileName.Replace("___", "_");
            logFileName = logFileName.Replace("__", "_");
            logfilePath = Path.Combine(this.Package.Toolkit.Config.GetLogfileDirectory().FullName, logFileName);

            if (File.Exists(logfilePath))
            {
                return logfilePath;
            }

            // The second candidate drops the deployment type:
            // Acme_Tool_1.0_PSAppDeployToolkit.log.
            logfilePath = logfilePath.Replace("_" + deploymentType, "");
            if (File.Exists(logfilePath))
            {
                return logfilePath;
            }

            string vendor = package.DeploymentScript.AppVendor.Value.Replace(" ", "");
            // The third candidate puts two extra underscores after the vendor:
            // Acme___Tool_1.0_PSAppDeployToolkit.log.
            logfilePath = Path.Combine(Path.GetDirectoryName(logfilePath), Path.GetFileName(logfilePath).Replace(vendor, vendor + "__"));
            if (File.Exists(logfilePath))
            {
                return logfilePath;
            }

            // The last candidate is returned even if it does not exist; GetLogfileContent checks
            // existence itself.
            return logfilePath;
        }
    }
}
