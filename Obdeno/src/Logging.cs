/*
 * Each method passes its arguments straight through to ILogging and returns what it returns;
 * nothing is buffered or filtered here.
 */
using System;

namespace Obdeno
{
    /// <summary>
    /// Static facade over the registered ILogging; each call resolves the current registration.
    /// </summary>
    public static class Logging
    {
        private static ILogging Logger => AppContainer.Resolve<ILogging>();

        public static void Log(string message) => Logger.Log(message);

        public static void LogObject(object obj) => Logger.LogObject(obj);

        /// <summary>
        /// The exception defaults to null, so a message alone can be logged; the ILogging
        /// implementation then receives the null.
        /// </summary>
        public static void LogError(string message, Exception exception = null) => Logger.LogError(message, exception);

        public static void LogError(Exception exception) => Logger.LogError(exception);

        public static void LogDebug(string message) => Logger.LogDebug(message);

        public static string ReadLogFile() => Logger.ReadLogFile();
    }
}
