/*
 * Pairs an SccmImportPackage with the text outcome of its import run. Replacing either one raises
 * a change notification for that property.
 */
using PSADTPackageWizard.Model;
using System.Xml.Serialization;

namespace PSADTPackageWizard.Model
{
    public class SccmImportExecutionResult : BaseModel
    {
        private SccmImportPackage _importPackage;
        public SccmImportPackage ImportPackage
        {
            get
            {
                return _importPackage;
            }
            set
            {
                _importPackage = value;
                NotifyPropertyChanged("ImportPackage");
            }
        }

        private string _executionResult;
        public string ExecutionResult
        {
            get
            {
                return _executionResult;
            }
            set
            {
                _executionResult = value;
                NotifyPropertyChanged("ExecutionResult");
            }
        }
    }
}
