/*
 * A named, described object that adds nothing to PSADTObject.
 */
namespace PSADTPackageWizard.Model
{
    public class PSADTParameter : PSADTObject
    {
        public PSADTParameter(string name, string description) : base(name, description)
        {

        }
    }
}
