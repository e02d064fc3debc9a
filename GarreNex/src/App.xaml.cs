using System;
using System.Configuration;
using System.Windows;

namespace GarreNex
{
    /// <summary>
    /// Starts the kiosk window; a failure to start is logged and shown.
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                new ParentWindow().Show();
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Could not start : " + ex);
                MessageBox.Show("Could not start.\r\n" + ex.Message, ConfigurationManager.AppSettings["appName"], MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
            }
        }
    }
}
