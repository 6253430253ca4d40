/*
 * Splash screen contract that takes progress messages and a load-complete signal.
 */
namespace PSADTPackageWizard.View
{
    public interface ISplashScreen
    {
        void AddMessage(string message);
        void LoadComplete();
    }
}
