using System.Diagnostics;

namespace UpdateConnected
{
    /// <summary>
    /// Writes messages to the debug output, each marked with its level.
    /// </summary>
    internal static class Logger
    {
        public enum Levels
        {
            DebugMessage
        }

        public static void WriteLine(string message, Levels level)
        {
            Debug.WriteLine(message, level.ToString());
        }
    }
}
