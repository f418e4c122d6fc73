using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Codes
{
    /// <summary>
    /// Appends one dated line per entry to a log file under the data folder. Logging must never
    /// break the caller, so every failure is swallowed.
    /// </summary>
    public static class AppLogger
    {
        private static readonly object s_gate = new object();

        public static string LogFolder()
        {
            return Path.Combine(ConfigStorage.DataFolder, "logs");
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Warn(string message)
        {
            Write("WARN", message);
        }

        public static void Error(string message, Exception ex = null)
        {
            Write("ERROR", ex == null ? message : message + " " + ex);
        }

        private static void Write(string level, string message)
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                    + " [" + level + "] " + message + Environment.NewLine;
                lock (s_gate)
                {
                    Directory.CreateDirectory(LogFolder());
                    File.AppendAllText(Path.Combine(LogFolder(), "KeyGuard.log"), line, Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
