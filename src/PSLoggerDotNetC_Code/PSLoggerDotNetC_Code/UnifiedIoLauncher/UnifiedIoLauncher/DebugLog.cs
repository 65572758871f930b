using System;
using System.IO;

using Microsoft.Win32;

namespace HP.SSF.Common
{
    public static class DebugLog
    {
        private static readonly object Sync = new object();
        private static StreamWriter writer;

        public static bool IsDebug { get; private set; }

        // Debug is on when the registry key exists under HKEY_LOCAL_MACHINE or when isDebug is set.
        public static void Init(string registryKey, string logFolder, string logName, bool isDebug)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                IsDebug = isDebug || key != null;
            }
            if (IsDebug)
            {
                Directory.CreateDirectory(logFolder);
                writer = new StreamWriter(Path.Combine(logFolder, logName + ".log"), true) { AutoFlush = true };
            }
        }

        public static void LogWithProductInfo(string entryAssembly, string executingAssembly, string productVersion, bool starting)
        {
            LogDebugMessage(string.Format(
                "{0} ({1}) version {2} {3}", entryAssembly, executingAssembly, productVersion, starting ? "starting" : "stopping"));
        }

        public static void LogDebugMessage(string message)
        {
            lock (Sync)
            {
                if (writer != null)
                {
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
                }
            }
        }

        public static void Flush(bool close)
        {
            lock (Sync)
            {
                if (writer == null)
                {
                    return;
                }
                writer.Flush();
                if (close)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
    }
}
