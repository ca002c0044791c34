/*
 * Declares the callbacks that code elsewhere uses to show and hide busy and progress indicators.
 */
namespace MelviRix.Monitor
{
    public interface IBusyIndicator
    {
        void ShowBusyIndicator();
        void HideBusyIndicator();

        void ShowProgressIndicator(string tip);
        void HideProgressIndicator();
        void UpdateProgressIndicator(int progress, string tip="");
    }
}
