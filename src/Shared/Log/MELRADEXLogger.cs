using System;

namespace Melradex.Shared.Log
{
    /// <summary>
    /// Writes one dated line per message to standard error.
    /// </summary>
    public static class MELRADEXLogger
    {
        public static void Log(string message)
        {
            Console.Error.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, message);
        }

        public static void LogException(string message, Exception exception)
        {
            Log(string.Format("{0}: {1}: {2}", message, exception.GetType().FullName, exception.Message));
        }
    }
}
