namespace CalleZo.Common.Logging.Constants
{
    /// <summary>
    /// For Log types that are configured by the customer.
    /// 
    /// Separate out EventLog and trace logs.
    /// 
    /// Can be "off" a log type or off all, meaning no EventLog entries or no trace log files/entries.
    /// </summary>
    public enum CustomerConfiguredLogType
    {
        /// <summary>
        /// Off disables both the EventLog and the trace output.
        /// </summary>
        Off,
        EventLog,
        Trace,
        /// <summary>
        /// Combines both outputs as one choice rather than flags, so values cannot be OR'd
        /// together.
        /// </summary>
        EventLogAndTrace,
        None = Off,
        DisplayMessage = EventLog,
        FileLogging = Trace,
        FileAndDisplayLogging = EventLogAndTrace
    }
}
