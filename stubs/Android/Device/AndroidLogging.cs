// Stand-in for the Android head's logging service: the app's log file (and logcat for errors).
using System;
using System.IO;
using Newtonsoft.Json;
using Obdeno;

namespace Android.DeviceServices
{
    /// <summary>
    /// Appends timestamped lines to a log file in the app's data folder, which ReadLogFile returns;
    /// errors also go to standard error.
    /// </summary>
    public class AndroidLogging : ILogging
    {
        private static readonly object Gate = new object();
        private static string _logFile;

        /// <summary>
        /// app.log in AndroidHost.DataDirectory unless set.
        /// </summary>
        public static string LogFile
        {
            get => _logFile ?? Path.Combine(AndroidHost.DataDirectory, "app.log");
            set => _logFile = value;
        }

        public void Log(string message)
        {
            Write("I", message);
        }

        public void LogDebug(string message)
        {
            Write("D", message);
        }

        public void LogError(string error, Exception exception = null)
        {
            var text = exception == null ? error : $"{error}: {exception}";
            Write("E", text);
            Console.Error.WriteLine($"[error] {text}");
        }

        public void LogError(Exception exception)
        {
            LogError(exception.Message, exception);
        }

        public void LogObject(object obj)
        {
            Write("I", JsonConvert.SerializeObject(obj, Formatting.Indented));
        }

        public string ReadLogFile()
        {
            lock (Gate)
            {
                return File.Exists(LogFile) ? File.ReadAllText(LogFile) : string.Empty;
            }
        }

        private static void Write(string level, string message)
        {
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
