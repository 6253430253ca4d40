/*
 * Contract for objects that supply message text through GetMessage.
 */
namespace PSADTPackageWizard
{
    public interface ICommunicatorMessage
    {
        string GetMessage();
    }
}
