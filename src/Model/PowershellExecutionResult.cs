/*
 * Carries the text output and error lines of one PowerShell script run, as filled in by
 * PowershellExecuter.
 */
using System.Collections.Generic;
using System.Linq;

namespace PSADTPackageWizard.Model
{
    public class PowershellExecutionResult
    {
        public List<string> OutputLines { get; set; }
        public List<string> ErrorLines { get; set; }
        public bool IsCompleted { get; set; }

        public bool IsErrorOccurred
        {
            get
            {
                // Any error line, even from a non-terminating error, marks the run as
                // unsuccessful.
                return ErrorLines.Count > 0;
            }
        }

        public bool Successful
        {
            get
            {
                // A fresh instance is not completed, so it reports false until a run sets
                // IsCompleted.
                return (this.IsCompleted && !IsErrorOccurred);
            }
        }

        public PowershellExecutionResult()
        {
            OutputLines = new List<string>();
            ErrorLines = new List<string>();
            IsCompleted = false;
        }

        public override string ToString()
        {
            string result = "";
            result += "Output:\n";
            result += string.Join("\n", OutputLines.ToArray());
            result += "\nErrors:\n";
            result += string.Join("\n", ErrorLines.ToArray());
            result += "\nIsCompleted: " + IsCompleted.ToString();
            result += "\nIsErrorOccurred: " + IsErrorOccurred.ToString();
            result += "\nSucessful:  " + Successful.ToString();
            return result;
        }
    }
}
