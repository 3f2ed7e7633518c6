using System;
using System.IO;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// The program's own log. Each line carries a timestamp and a level and goes to
    /// Log/yyyy-MM-dd.log under the program's base directory; errors also go to standard error.
    /// Callable from any thread, and it never throws: it is called inside catch blocks.
    /// </summary>
    public static class AppLog
    {
        private static readonly object _lock = new object();

        public static void Error(string msg)
        {
            Write("ERROR", msg, true);
        }

        public static void Error(string msg, Exception ex)
        {
            Write("ERROR", msg + " " + ex, true);
        }

        public static void Info(string msg)
        {
            Write("INFO", msg, false);
        }

        public static void Debug(string msg)
        {
            Write("DEBUG", msg, false);
        }

        private static void Write(string level, string msg, bool toStdErr)
        {
            try
            {
                DateTime now = DateTime.Now;
                string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + msg;
                lock (_lock)
                {
                    if (toStdErr)
                    {
                        try
                        {
                            Console.Error.WriteLine(line);
                        }
                        catch
                        {
                        }
                    }
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyy-MM-dd") + ".log"), line + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
