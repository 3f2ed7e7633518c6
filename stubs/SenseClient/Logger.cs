// Stand-in for the platform's client SDK and its server: the maker's SDK cannot be had, so this
// small replacement keeps the platform's data in a folder on this machine. This is the SDK's logger.
using System;

namespace Sense.Client.SDK
{
    public static class Logger
    {
        public static void LogError(string message)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [ERROR] " + message);
        }
    }
}
