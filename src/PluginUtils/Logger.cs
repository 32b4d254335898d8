/*
 * Writes one error line to standard error, tagged with its source and a code that defaults to 0.
 */
using System;

namespace PluginUtils.ErrorLogging
{
    public static class Logger
    {
        public static void LogError(string message, string source, int code = 0)
        {
            Console.Error.WriteLine($"[{source}] error {code}: {message}");
        }
    }
}
