using log4net;
using log4net.Config;

namespace GarreNex
{
    /// <summary>
    /// The kiosk's one log, configured from the log4net section of App.config.
    /// </summary>
    public static class LoggingManager
    {
        public static readonly ILog log = CreateLog();

        private static ILog CreateLog()
        {
            XmlConfigurator.Configure();
            return LogManager.GetLogger("GarreNex");
        }
    }
}
