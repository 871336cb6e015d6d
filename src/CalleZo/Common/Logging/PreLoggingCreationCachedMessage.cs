/*
 * Holds one log entry's severity, text and optional exception. The constructor stamps it with the
 * local time at creation, so the time it was raised is kept apart from when it is written.
 */
using System;
using CalleZo.Common.Logging.Constants;

namespace CalleZo.Common.Logging
{
    internal class PreLoggingCreationCachedMessage
    {
        public DateTime MessageDateTime { get; internal set; }
        public MessageLogType MessageLogType { get; internal set; }

        public string Message { get; internal set; }

        public Exception Exception { get; internal set; }

        /// <summary>
        /// Properties can be changed after construction only from within this assembly.
        /// </summary>
        public PreLoggingCreationCachedMessage(MessageLogType messageLogType, string message, Exception exception = null)
        {
            this.MessageDateTime = DateTime.Now;
            this.MessageLogType = messageLogType;
            this.Message = message;
            this.Exception = exception;
        }
    }
}
