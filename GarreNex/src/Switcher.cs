using System.Windows.Controls;

namespace GarreNex
{
    /// <summary>
    /// The screens the kiosk can show; Default is the contact card of the directory during a call.
    /// </summary>
    public enum ControlScreen
    {
        Default,
        MainWindow,
        ContactDirectory,
        Receptionist,
        Registration,
        Checkout,
        PurgeSearchScreen
    }

    /// <summary>
    /// A page that takes state when it is switched to.
    /// </summary>
    public interface ISwitchable
    {
        void UtilizeState(object state);
    }

    /// <summary>
    /// Switches the page that the kiosk window shows.
    /// </summary>
    public static class Switcher
    {
        public static ParentWindow pageSwitcher;
        public static ControlScreen currentScreen = ControlScreen.MainWindow;

        public static void Switch(UserControl newPage)
        {
            pageSwitcher.Navigate(newPage);
        }
    }
}
