using System;

namespace Openlab.Utils
{
    public static class LogManager
    {
        public static void Error(string message) { }
        public static void Error(string message, Exception ex) { }
    }
}
