namespace CalleZo.Common.Logging.Constants
{
    /// <summary>
    /// This determines how to configure the Trace log levels and ultimately what might get logged out to the trace log.
    /// </summary>
    public class UserConfiguredLogLevel
    {
        #region Trace Constants

        /// <summary>
        /// Plain int constants rather than an enum, so any int compares against them; NONE is the
        /// only negative value.
        /// </summary>
        public const int NONE = -1;
        public const int TRACE_AND_EVENT_ALL_LOG_LEVELS = 10;
        public const int TRACE_ALL_AND_EVENT_ONLY_ERROR_LOG_LEVELS = 9;
        /// <summary>
        /// Zero is error-only for both outputs, not the lowest setting.
        /// </summary>
        public const int TRACE_AND_EVENT_ONLY_ERROR_LOG_LEVELS = 0;
        #endregion
    }
}
