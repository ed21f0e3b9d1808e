/*
 * Writes each message to the console as one line, prefixed by local time to the millisecond and a
 * bracketed level such as [ERROR].
 */
using System;

namespace Logs
{
    /// <summary>
    /// 日志：每条一行，带时间和级别，写到控制台
    /// </summary>
    public static class Logger
    {
        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}");
        }
    }
}
