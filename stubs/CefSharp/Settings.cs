// Stand-in for CefSharp's settings and the Cef start-up/shut-down calls; there is no browser
// process to start or stop.
using System.Collections.Generic;

namespace CefSharp
{
    public enum CefState
    {
        Default,
        Enabled,
        Disabled
    }

    public enum LogSeverity
    {
        Default,
        Verbose,
        Info,
        Warning,
        Error,
        Disable
    }

    public class BrowserSettings
    {
        public uint BackgroundColor { get; set; }

        public CefState FileAccessFromFileUrls { get; set; }

        public CefState UniversalAccessFromFileUrls { get; set; }
    }

    public class CefSettings
    {
        public string CachePath { get; set; }

        public int RemoteDebuggingPort { get; set; }

        public LogSeverity LogSeverity { get; set; }

        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class CefSharpSettings
    {
        public static bool SubprocessExitIfParentProcessClosed { get; set; }

        public static bool LegacyJavascriptBindingEnabled { get; set; }
    }

    public static class Cef
    {
        /// <summary>
        /// This stub always returns true and ignores its arguments. CefSharp's Cef.Initialize
        /// returns false when start-up fails.
        /// </summary>
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            return true;
        }

        public static void Shutdown() { }
    }
}
