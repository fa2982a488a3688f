namespace Vuplex.WebView
{
    /// <summary>
    /// Log level for the Chromium browser engine.
    /// </summary>
    public enum ChromiumLogLevel
    {
        /// <summary>
        /// Used for printing lots of debug info. (Equivalent to Chromium's IDC_LOG_SEVERITY_VERBOSE)
        /// </summary>
        Verbose = 0,

        /// <summary>
        /// Used for basic debug info and status messages. (Equivalent to Chromium's IDC_LOG_SEVERITY_INFO)
        /// </summary>
        Info = 1,

        /// <summary>
        /// Used for Chromium warnings and other non-error messages. (Equivalent to Chromium's IDC_LOG_SEVERITY_WARNING)
        /// </summary>
        Warning = 2,

        /// <summary>
        /// Used for Chromium error messages. (Equivalent to Chromium's IDC_LOG_SEVERITY_ERROR)
        /// </summary>
        Error = 3,

        /// <summary>
        /// Used for Chromium fatal errors. (Equivalent to Chromium's IDC_LOG_SEVERITY_ERROR_REPORT)
        /// </summary>
        Fatal = 4,

        /// <summary>
        /// Used for disabling Chromium logging. (Equivalent to Chromium's IDC_LOG_SEVERITY_DISABLE)
        /// </summary>
        Disabled = 5
    }
}
