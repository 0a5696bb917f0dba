/*
 * Logging contract: messages, errors with optional exceptions, debug output, whole objects, and
 * reading back the log file.
 */
using System;

namespace Obdeno
{
    public interface ILogging
    {
        void Log(string message);
        void LogError(string error, Exception exception = null);
        void LogError(Exception exception);
        void LogDebug(string message);
        string ReadLogFile();
		void LogObject(Object obj);
    }
}
