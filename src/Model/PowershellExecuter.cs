/*
 * Runs PowerShell script text in-process on a reusable runspace and turns the output and error
 * streams into lists of strings. The runspace opened in the constructor is kept for later scripts,
 * so state such as variables can carry over between calls, and it is replaced only when it is no
 * longer open. Dispose releases the current runspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace PSADTPackageWizard.Model
{
    public class PowershellExecuter : IDisposable
    {
        private Runspace _runspace;

        public PowershellExecuter()
        {
            CreateRunspace();
        }

        public PowershellExecutionResult ExecuteScript(string scriptCode)
        {
            PowershellExecutionResult result;
            using (PowerShell shell = PreparePowershell(scriptCode))
            {
                var outputStream = shell.Invoke();
                result = CreateResult(outputStream, shell.Streams.Error);
                // Output and errors have already been copied into the result before the streams
                // are cleared.
                shell.Streams.ClearStreams();
            }
            return result;
        }

        public PowershellExecutionResult ExecuteScript(string scriptCode, string context)
        {
            return ExecuteScript(scriptCode);
        }

        private PowerShell PreparePowershell(string powershellCommand)
        {
            CreateRunspace();
            var shell = PowerShell.Create();
            shell.Runspace = _runspace;
            shell.AddScript(powershellCommand);

            return shell;
        }

        private void CreateRunspace()
        {
            // An open runspace is reused; otherwise a new one replaces it.
            if (_runspace != null && _runspace.RunspaceStateInfo.State == RunspaceState.Opened) return;
            _runspace = RunspaceFactory.CreateRunspace();
            if (_runspace.RunspaceStateInfo.State != RunspaceState.Opened) _runspace.Open();
        }

        private PowershellExecutionResult CreateResult(Collection<PSObject> outputStream, PSDataCollection<ErrorRecord> errorStream)
        {
            var result = new PowershellExecutionResult();
            result.IsCompleted = true;
            result.OutputLines = FormatOutput(outputStream);
            result.ErrorLines = FormatErrors(errorStream);

            return result;
        }

        private List<string> FormatOutput(Collection<PSObject> outputObjects)
        {
            var result = new List<string>();
            foreach (var o in outputObjects)
            {
                // Null output objects are skipped, so there can be fewer lines than pipeline
                // objects.
                if (o == null) continue;
                result.Add(o.ToString());
            }
            return result;
        }

        private List<string> FormatErrors(PSDataCollection<ErrorRecord> errors)
        {
            var result = new List<string>();
            foreach (ErrorRecord e in errors)
            {
                // Uses the exception's full ToString text, with type and stack trace, rather than
                // only its message.
                result.Add(e.Exception.ToString());
            }
            return result;
        }

        public void Dispose()
        {
            _runspace.Dispose();
        }
    }
}
