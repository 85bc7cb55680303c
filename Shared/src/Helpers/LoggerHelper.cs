using NLog;
using NLog.Config;
using NLog.Targets;
using Shared.Properties;

namespace Shared.Helpers
{
    /// <summary>
    /// Pomocnicza klasa do logowania
    /// </summary>
    public static class LoggerHelper
    {
        /// <summary>
        /// Globalny logger dostępny w całej aplikacji
        /// </summary>
        public static readonly Logger Logger;

        static LoggerHelper()
        {
            var config = new LoggingConfiguration();

            var fileTarget = new FileTarget("logfile")
            {
                FileName = "${basedir}/logs/log_${shortdate}.txt",
                Layout = "${longdate} | ${message} ${exception:format=ToString}"
            };

            config.AddTarget(fileTarget);
            config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);

            LogManager.Configuration = config;

            Logger = LogManager.GetLogger("GlobalLogger");
        }


        /// <summary>
        /// Loguje komunikat informacyjny i pokazuje komunikat MessageBox
        /// </summary>
        public static void InfoWithShow(string text)
        {
            Logger.Info(text);
            MessageHelper.ShowInfo(text);
        }

        /// <summary>
        /// Loguje błąd i pokazuje komunikat MessageBox
        /// </summary>
        public static void ErrorWithShow(string text)
        {
            Logger.Error(text);
            MessageHelper.ShowError(text);
        }

        /// <summary>
        /// Loguje ostrzeżenie i pokazuje komunikat MessageBox  
        /// </summary>
        public static void WarningWithShow(string text)
        {
            Logger.Warn(text);
            MessageHelper.ShowWarning(text);
        }
    }
}
