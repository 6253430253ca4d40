/*
 * Runs a package once as a test: Execute adds a timestamped suffix to the app name, copies the
 * package (or the toolkit directory when the package has none) into a fresh temp folder with the
 * regenerated Deploy-Application.ps1, starts it with a "runas" verb through PowerShell.exe or
 * Deploy-Application.exe for the chosen DeploymentType, and waits for it to exit. The exit code
 * then sets Completed, Success and ResultMessage, the temp folder is deleted, and the toolkit's
 * log is read into LogfileContent and deleted. Only Success, ResultMessage and LogfileContent
 * raise property-change notifications. Whatever happens, the app name and toolkit are restored
 * afterwards and the script code is regenerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace PSADTPackageWizard.Model
{
    public class TestRun : BaseModel
    {
        public Package Package
        {
            get; set;
        }

        public string DeploymentType
        {
            get;set;
        }

        public string LogfileDirectoryPath
        {
            get; set;
        }

        public FileInfo Logfile
        {
            get; set;
        }

        public Process RunProcess
        {
            get; set;
        }

        public bool Completed
        {
            get; set;
        }

        public bool UseDeployApplicationExe
        {
            get; set;
        }

        private IPackageWriter _packageWriter;

        /// <summary>
        /// Set by SavePackageInTempDirectory and read by both process builders and
        /// DeleteTempDirectory, so the save has to run first.
        /// </summary>
        private string _tempDirectoryPath;

        private bool _success;

        private string _resultMessage;

        private string _logfileContent;

        public bool Success
        {
            get
            {
                return _success;
            }

            set
            {
                _success = value;
                NotifyPropertyChanged("Success");
            }
        }

        public string ResultMessage
        {
            get
            {
                return _resultMessage;
            }

            set
            {
                _resultMessage = value;
                NotifyPropertyChanged("ResultMessage");
            }
        }

        public string LogfileContent
        {
            get
            {
                return _logfileContent;
            }

            set
            {
                _logfileContent = value;
                NotifyPropertyChanged("LogfileContent");
            }
        }

        /// <summary>
        /// Nothing runs here; set UseDeployApplicationExe before calling Execute to choose the
        /// launcher.
        /// </summary>
        public TestRun(Package package, string deploymentType, IPackageWriter packageWriter)
        {

            _packageWriter = packageWriter;
            DeploymentType = deploymentType;
            Package = package;

        }

        public void Execute() 
        {
            
            string appNameBackup = Package.DeploymentScript.AppName.Value;
            PSADToolkit toolkitBackup = Package.Toolkit;
            // Example: an app name "MyApp" becomes "MyApp-Test" followed by 14 digits (year
            // through second), so the test's log name differs from the real package's.
            Package.DeploymentScript.AppName.Value += string.Format("-Test{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));
            try
            {
                
                // The script is regenerated inside this call, so the copy carries the suffixed app
                // name.
                SavePackageInTempDirectory();
                Process runProcess = null;
                if (UseDeployApplicationExe)
                    runProcess = CreateRunProcessWithDeployApplicationExe();
                else
                    runProcess = CreateRunProcessWithPowershellExe();

                RunProcess = runProcess;
                // ExecuteRunProcess shows a message box if starting fails and clears RunProcess,
                // so CreateTestResult reads no exit code from a process that never started.
                ExecuteRunProcess();
                // Must come before Dispose, because it reads ExitCode from RunProcess.
                CreateTestResult();
                if (RunProcess != null) RunProcess.Dispose();
                DeleteTempDirectory();
                // Runs while AppName still carries the test suffix, so the generated log name
                // includes that same suffix.
                GetLogfileContent();
                DeleteLogfile();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block restores the package even when copying or starting fails.
                Package.Toolkit = toolkitBackup;
                Package.DeploymentScript.AppName.Value = appNameBackup;
                // Regenerated after the name is restored, so the package's script code no longer
                // contains the test suffix.
                Package.DeploymentScript.RefreshScriptCode();
            }
            
        }

        private void DeleteLogfile()
        {
            // Logfile is set only when GetLogfileContent found the log, so nothing is deleted
            // otherwise.
            if (Logfile != null)
            {
                try
                {
                    // A delete refused for access reasons is ignored; any other error propagates
                    // out of Execute.
                    Logfile.Delete();
                }
                catch (UnauthorizedAccessException)
                {
                    // Nothing
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        private void SavePackageInTempDirectory()
        {
            Package.DeploymentScript.RefreshScriptCode();
            // Gives a folder such as %TEMP%\PackageWizard\Tests\<PackageName>-<timestamp>, with
            // the package copied into a <PackageName> subfolder inside it.
            _tempDirectoryPath = Path.Combine(Path.GetTempPath(), "PackageWizard", "Tests", string.Format("{0}-{1}", Package.PackageName, DateTime.Now.ToString("yyyyMMddHHmmss")));
            string packageInTempDirectoryPath = Path.Combine(_tempDirectoryPath, Package.PackageName);
            string sourcepath = Package.Directory == null ? Package.Toolkit.Directory.FullName : Package.Directory.FullName;
            // The copy runs first, so the write below replaces the copied Deploy-Application.ps1
            // with the current script code.
            CopyDirectory(sourcepath, packageInTempDirectoryPath);

            // Save the new Deploy-Script
            File.WriteAllText(Path.Combine(packageInTempDirectoryPath, "Deploy-Application.ps1"), Package.DeploymentScript.ScriptCode);

        }

        private void CopyDirectory(string sourceDirectoryPath, string destinationDirectoryPath)
        {
            DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(sourceDirectoryPath);

            // Every subdirectory is listed here; those that receive a file are removed below,
            // leaving only directories with no direct files to create afterwards.
            List<string> directories = sourceDirectoryInfo.GetDirectories("*", SearchOption.AllDirectories).Select(dir => dir.FullName).ToList();

            FileInfo[] sourceFileInfos = sourceDirectoryInfo.GetFiles("*", SearchOption.AllDirectories);

            foreach (FileInfo sourceFileInfo in sourceFileInfos)
            {
                // Replace turns the absolute source path into an absolute destination path, and
                // Path.Combine then returns that second, rooted argument unchanged. Example:
                // source C:\Pkg, destination C:\Tmp\P, file C:\Pkg\Files\a.msi gives
                // C:\Tmp\P\Files\a.msi.
                string destinationFilePath = Path.Combine(destinationDirectoryPath, sourceFileInfo.FullName.Replace(sourceDirectoryPath, destinationDirectoryPath));
                FileInfo destinationFileInfo = new FileInfo(destinationFilePath);
                if (!destinationFileInfo.Directory.Exists)
                {
                    destinationFileInfo.Directory.Create();
                }
                    // CopyTo without overwrite throws if the target file already exists.
                    sourceFileInfo.CopyTo(destinationFileInfo.FullName);
                    // Removes only the file's own directory; a parent listed without direct files
                    // is still created below, which is harmless because CreateDirectory accepts
                    // existing paths.
                    directories.Remove(sourceFileInfo.Directory.FullName);
                
            }


            // Create empty directories
            foreach (var item in directories)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(item);
                string destinationSubdirectoryPath = Path.Combine(destinationDirectoryPath, directoryInfo.FullName.Replace(sourceDirectoryPath, destinationDirectoryPath));
                Directory.CreateDirectory(destinationSubdirectoryPath);
            }
        }


        private void ExecuteRunProcess()
        {
            try
            {
                // The "runas" verb asks the shell to start the process elevated.
                RunProcess.Start();
                // Blocks the calling thread with no timeout until the script exits.
                RunProcess.WaitForExit();
            }
            catch (Exception exc)
            {
                // Any exception from Start or WaitForExit ends up here; clearing RunProcess makes
                // CreateTestResult report that the run could not be started.
                MessageBox.Show("Exception:" + exc.Message);
                RunProcess = null;
            }
        }

        private Process CreateRunProcessWithPowershellExe()
        {
            // PowerShell.exe is taken from the fixed System32 path under the WinDir environment
            // variable.
            string filePath = Path.Combine(Environment.GetEnvironmentVariable("WinDir"), @"System32\WindowsPowerShell\v1.0\PowerShell.exe");

            Process process = new Process();
            process.StartInfo.FileName = filePath;
            // Example arguments: -ExecutionPolicy Bypass -NoProfile -NoLogo -WindowStyle Hidden
            // -File "<temp>\<PackageName>\Deploy-Application.ps1" -DeploymentType Install.
            process.StartInfo.Arguments = string.Format(
                @"{0} -File ""{1}"" -DeploymentType {2}",
        "-ExecutionPolicy Bypass -NoProfile -NoLogo -WindowStyle Hidden",
        Path.Combine(_tempDirectoryPath, Package.PackageName, "Deploy-Application.ps1"),
        DeploymentType
        );
            // The working directory is the package copy, so relative paths in the script resolve
            // inside it.
            process.StartInfo.WorkingDirectory = Path.Combine(_tempDirectoryPath, Package.PackageName);

            process.StartInfo.Verb = "runas";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            return process;
        }

        private Process CreateRunProcessWithDeployApplicationExe()
        {
            // Deploy-Application.exe is expected to be among the files copied into the temp
            // package.
            string deployApplicationPath = Path.Combine(_tempDirectoryPath, Package.PackageName, "Deploy-Application.exe");
            // Delete all "-NoWait"
            string scriptPath = Path.Combine(_tempDirectoryPath, Package.PackageName, "Deploy-Application.ps1");
            string scriptContent = File.ReadAllText(scriptPath, Encoding.UTF8);
            // Only these two exact spellings are removed from the temp copy of the script; other
            // casings such as "-NOWAIT" stay.
            scriptContent = scriptContent.Replace("-NoWait", "").Replace("-nowait", "");
            File.WriteAllText(scriptPath, scriptContent);

            Process process = new Process();
            process.StartInfo.FileName = deployApplicationPath;
            process.StartInfo.Arguments = string.Format("-DeploymentType {0}", DeploymentType);
            process.StartInfo.WorkingDirectory = Path.Combine(_tempDirectoryPath, Package.PackageName);

            process.StartInfo.Verb = "runas";
            return process;
        }

        private void CreateTestResult()
        {
            Completed = true;
            // Success needs a started process that exited with code 0.
            Success = RunProcess != null && RunProcess.ExitCode == 0;
            if (Success)
            {
                // The DeploymentType is joined with "ation": "Install" gives "Installation" and
                // "Uninstall" gives "Uninstallation".
                ResultMessage = DeploymentType + "ation was successfully executed";
            }
            else
            {
                ResultMessage = RunProcess == null ? $"{DeploymentType}ation could not be started." :
                $"{DeploymentType}ation was not successfully executed (Exitcode: {RunProcess.ExitCode}).";
            }
        }

        /// <summary>
        /// Retries every 500 ms until the folder is gone, because files may stay locked for a
        /// moment after the script exits. After 20 tries the folder is left in the temp folder.
        /// </summary>
        private void DeleteTempDirectory()
        {
            int tries = 0;
            do
            {
                try
                {
                    Directory.Delete(_tempDirectoryPath, true);
                } catch (Exception)
                {
                    // Sleeps only after a failed attempt; with at most 20 attempts the wait tops
                    // out at about 10 seconds.
                    System.Threading.Thread.Sleep(500);
                }
                
            }
            while (Directory.Exists(_tempDirectoryPath) && ++tries < 20);
        }

        private void GetLogfileContent()
        {
             
            string expectedPath = GenerateLogFilePath(Package, DeploymentType);
            
            if (File.Exists(expectedPath))
            {
                // Setting Logfile here is what allows DeleteLogfile to remove the log afterwards.
                Logfile = new FileInfo(expectedPath);
                string content = File.ReadAllText(expectedPath, Encoding.UTF8);
                LogfileContent = content;
            }
            else
            {
                LogfileContent = "Couldn't find the logfile.";
            }

        }

        private string GenerateLogFilePath(Package package, string deploymentType)
        {
            

            // Example: vendor "Vendor Co", name "My App", version "1.0", arch "x64", language
            // "EN", revision "01" and type Install give
            // "VendorCo_MyApp_1.0_x64_EN_01_PSAppDeployToolkit_Install.log", with all spaces
            // removed from each field.
            string logFileName = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_PSAppDeployToolkit_{6}.log", 
            package.DeploymentScript.AppVendor.Value.Replace(" ", ""),
            package.DeploymentScript.AppName.Value.Replace(" ", ""),
            package.DeploymentScript.AppVersion.Value.Replace(" ", ""),
            package.DeploymentScript.AppArch.Value.Replace(" ", ""),
            package.DeploymentScript.AppLang.Value.Replace(" ", ""),
            package.DeploymentScript.AppRevision.Value.Replace(" ", ""),
            deploymentType);
            // Empty fields leave runs of underscores, and replacing the longest runs first
            // collapses each to one: empty arch, language and revision turn
            // "1.0____PSAppDeployToolkit" into "1.0_PSAppDeployToolkit".
            logFileName = logFileName.Replace("_______", "_");
            logFileName = logFileName.Replace("______", "_");
            logFileName = logFileName.Replace("_____", "_");
            logFileName = logFileName.Replace("____", "_");
            logFileName = logFileName.Replace("___", "_");
            logFileName = logFileName.Replace("__", "_");

            // The log is looked up in the directory taken from the toolkit configuration, not in
            // the temp package copy.
            string expectedPath = Path.Combine(package.Toolkit.Config.GetLogfileDirectory().FullName, logFileName);
            if (File.Exists(expectedPath))
                return expectedPath;
            else
            {
                // Second candidate: the same name without the "_<DeploymentType>" part, for
                // example ending in "_PSAppDeployToolkit.log".
                expectedPath = expectedPath.Replace("_" + deploymentType, "");
                if (File.Exists(expectedPath))
                    return expectedPath;
                else
                {
                    string vendor = package.DeploymentScript.AppVendor.Value.Replace(" ", "");
                    // Third candidate: two underscores inserted after each occurrence of the
                    // vendor text, so "Vendor_App_..." becomes "Vendor___App_...".
                    expectedPath = Path.Combine(Path.GetDirectoryName(expectedPath), Path.GetFileName(expectedPath).Replace(vendor, vendor + "__"));
                    // This third candidate is returned whether it exists or not, leaving the
                    // existence check to GetLogfileContent.
                    if (File.Exists(expectedPath))
                        return expectedPath;
                    else
                        return expectedPath;
                }
            }

        }

    }
}
