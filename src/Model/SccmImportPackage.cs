
/*
 * Couples a package with the SCCM import settings used for it. The one-argument constructor starts
 * with a new SccmApplicationImportData holding its defaults. The two-argument constructor stores
 * the given instance by reference, so every holder of that object sees the same edits.
 */
namespace PSADTPackageWizard.Model
{
    public class SccmImportPackage : BaseModel
    {
        private Package _package;
        public Package Package
        {
            get
            {
                return _package;
            }
            set
            {
                _package = value;
                NotifyPropertyChanged("Package");
            }
        }

        private SccmApplicationImportData _sccmApplicationImportData;
        public SccmApplicationImportData SccmApplicationImportData
        {
            get
            {
                return _sccmApplicationImportData;
            }
            set
            {
                _sccmApplicationImportData = value;
                NotifyPropertyChanged("SccmApplicationImportData");
            }
        }

        public SccmImportPackage(Package package)
        {
            this.Package = package;
            this.SccmApplicationImportData = new SccmApplicationImportData();
        }

        public SccmImportPackage(Package package, SccmApplicationImportData sccmApplicationImportData)
        {
            this.Package = package;
            this.SccmApplicationImportData = sccmApplicationImportData;
        }
    }
}
