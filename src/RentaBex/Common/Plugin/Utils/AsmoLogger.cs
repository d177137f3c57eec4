namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>
    /// Plugin log lines, tagged with the module that writes them, e.g. "[devicescaler] ...".
    /// </summary>
    public static class AsmoLogger
    {
        public static void Info(string module, string message)
        {
            UnityEngine.Debug.Log(Format(module, message));
        }

        public static void Warning(string module, string message)
        {
            UnityEngine.Debug.LogWarning(Format(module, message));
        }

        private static string Format(string module, string message)
        {
            return "[" + module + "] " + message;
        }
    }
}
