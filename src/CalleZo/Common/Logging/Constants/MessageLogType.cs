/*
 * Severity levels for log entries; Debug entries print as "Info".
 */
namespace CalleZo.Common.Logging.Constants
{
    internal enum MessageLogType
    {
        Debug,  //aka Info
        Error,
        Warning,
        Fatal
    }
}
