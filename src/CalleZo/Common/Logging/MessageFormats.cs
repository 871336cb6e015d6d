/*
 * Builds the text blocks used for log entries. Two properties return templates made of placeholder
 * tokens such as ${message}, left unresolved for whatever consumes them. GetMessageFormat instead
 * renders a finished entry from a severity, a message, an optional time and an optional exception,
 * using ExceptionDetailsForMessageLog for the exception text. Every block opens with "Begin Log"
 * and a separator line and closes with a separator and "End Log".
 */
using CalleZo.Common.Logging.Constants;
using System;
using System.Text;

namespace CalleZo.Common.Logging
{
    internal static class MessageFormats
    {
        private const string BEGIN_LOG = "Begin Log";
        private const string END_LOG = "End Log";
        private const string LINE_SEPARATOR = "------------------------------";

        /// <summary>
        /// Each get builds a new string. This template differs from MessageFormatWithoutException
        /// only by its exception placeholder line and the blank line after it.
        /// </summary>
        internal static string MessageFormatWithExceptions
        {
            get
            {
                var sb = new StringBuilder();

                sb.AppendLine(BEGIN_LOG)
                    .AppendLine(LINE_SEPARATOR)
                    .AppendLine("${longdate}")
                    .AppendLine()
                    .AppendLine("Log Type: ${level}")
                    .AppendLine()
                    .AppendLine("${message}")
                    .AppendLine()
                    .AppendLine("${exception:format=tostring}")
                    .AppendLine()
                    .AppendLine(LINE_SEPARATOR)
                    .AppendLine(END_LOG);

                return sb.ToString();
            }
        }

        internal static string MessageFormatWithoutException
        {
            get
            {
                var sb = new StringBuilder();

                sb.AppendLine(BEGIN_LOG)
                    .AppendLine(LINE_SEPARATOR)
                    .AppendLine("${longdate}")
                    .AppendLine()
                    .AppendLine("Log Type: ${level}")
                    .AppendLine()
                    .AppendLine("${message}")
                    .AppendLine()
                    .AppendLine(LINE_SEPARATOR)
                    .AppendLine(END_LOG);

                return sb.ToString();
            }
        }

        internal static string GetMessageFormat(
            MessageLogType messageLogType,
            string message,
            DateTime? dateTime = null,
            Exception exception = null
            )
        {
            var sbMessageFormat = new StringBuilder();
            // Stays empty for an enum value not handled below, so the output line then reads "Log
            // Type: " with nothing after it.
            string specificMessageType = string.Empty;

            switch (messageLogType)
            {
                // Debug is written out as "Info", not "Debug".
                case MessageLogType.Debug:
                    specificMessageType = @"Info";
                    break;
                case MessageLogType.Error:
                    specificMessageType = @"Error";
                    break;
                case MessageLogType.Warning:
                    specificMessageType = @"Warning";
                    break;
                case MessageLogType.Fatal:
                    specificMessageType = @"Fatal";
                    break;
                default:
                    // An out-of-range value, such as (MessageLogType)7, does not throw. A note
                    // naming the value and two line breaks are put in front of the message
                    // instead.
                    message = $"NOTE: Unanticipated MessageLogType encountered in GetMessageFormat() - {messageLogType}." +
                        $"{System.Environment.NewLine + System.Environment.NewLine}" +
                        message;
                    break;
            }

            sbMessageFormat.AppendLine(BEGIN_LOG);
            sbMessageFormat.AppendLine(LINE_SEPARATOR);
            // A null dateTime falls back to the current local time. Both branches use a 24-hour
            // clock with four fractional-second digits.
            if (dateTime.HasValue)
            {
                sbMessageFormat.AppendLine(dateTime.Value.ToString(@"yyyy-MM-dd HH:mm:ss.ffff") ?? "");
            }
            else
            {
                sbMessageFormat.AppendLine(DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.ffff") ?? "");
            }
            sbMessageFormat.AppendLine();

            sbMessageFormat.AppendLine(@"Log Type: " + specificMessageType);
            sbMessageFormat.AppendLine();
            // A null message becomes an empty line, so the block keeps its shape.
            sbMessageFormat.AppendLine(message ?? "");
            sbMessageFormat.AppendLine();
            // The exception section and its trailing blank line appear only for a non-null
            // exception. Without one, the entry has the same layout as
            // MessageFormatWithoutException.
            if (exception != null)
            {
                sbMessageFormat.AppendLine(ExceptionDetailsForMessageLog.GetExceptionDetailsForMessageLog(exception, "", "", false) ?? "");
                sbMessageFormat.AppendLine();
            }
            sbMessageFormat.AppendLine(LINE_SEPARATOR);
            sbMessageFormat.AppendLine(END_LOG);

            return sbMessageFormat.ToString();
        }
    }
}
