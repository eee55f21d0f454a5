// Stand-in for the in-house chassis: logging as console lines "yyyy-MM-dd HH:mm:ss.fff LEVEL message".
using System;
using System.Runtime.CompilerServices;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        private static readonly object sync = new object();

        public static void Debug(string message, [CallerMemberName] string caller = "")
        {
            Write("DEBUG", message, caller);
        }

        public static void Info(string message, [CallerMemberName] string caller = "")
        {
            Write("INFO", message, caller);
        }

        public static void Warn(string message)
        {
            Write("WARN", message, null);
        }

        public static void Warn(string message, Exception exception)
        {
            Write("WARN", message + Environment.NewLine + exception, null);
        }

        public static void Error(string message)
        {
            Write("ERROR", message, null);
        }

        public static void Error(Exception exception)
        {
            Write("ERROR", exception?.ToString(), null);
        }

        public static void Log(Exception exception)
        {
            Write("ERROR", exception?.ToString(), null);
        }

        private static void Write(string level, string message, string caller)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " "
                       + (string.IsNullOrEmpty(caller) ? string.Empty : "[" + caller + "] ") + message;
            lock (sync)
            {
                Console.Out.WriteLine(line);
            }
        }
    }
}
