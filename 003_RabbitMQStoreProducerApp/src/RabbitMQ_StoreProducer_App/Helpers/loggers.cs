/*
 * Thin static wrappers that send error, warning and info messages to one log4net logger named
 * after this class; the exception argument for errors is optional.
 */
using System;

namespace RabbitMQStoreProducer_App.Helpers
{
    public class loggers
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(loggers));

        public static void LogErrorMessage(string msg, Exception ex = null)
        {
            log.Error(msg, ex);
        }

        public static void LogWarnMessage(string msg)
        {
            log.Warn(msg);
        }

        public static void LogInfoMessage(string msg)
        {
            log.Info(msg);
        }
    }
}
