// Stand-in for TsDotNetLib, the maker's helper library (can't be had): the registry check and the log file that DarkMode calls.
using System;
using System.IO;

namespace TsDotNetLib
{
    public static class Registry
    {
        public static bool ValueExistsLM(string keyPath, string valueName)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key != null && key.GetValue(valueName) != null;
            }
        }
    }

    public enum LogType
    {
        FILE,
        ERROR
    }

    public class Log
    {
        private static readonly object _lock = new object();
        private readonly string _path;
        private readonly string _name;

        public Log(string path, string name)
        {
            _path = path;
            _name = name;
        }

        public static void LogWrite(Log log, LogType type, string method, string message)
        {
            if (log == null)
            {
                return;
            }
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2} {3}: {4}{5}", DateTime.Now, type, log._name, method, message, Environment.NewLine);
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(log._path));
                File.AppendAllText(log._path, line);
            }
        }
    }
}
