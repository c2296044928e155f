/*
 * Error logging that only writes to standard error, appending the exception's full text after a
 * space.
 */
using System;

namespace Openlab.Utils
{
    public static class LogManager
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Error(string message, Exception ex)
        {
            Console.Error.WriteLine(message + " " + ex);
        }
    }
}
