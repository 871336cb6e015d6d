/*
 * Formats exception reports and routes them through LoggingUtil's error channel.
 * LogAdxEventExceptionMessage builds the report with ExceptionDetailsForMessageLog and hands it to
 * LogMessage. LogMessage puts a separator line and a local timestamp before the text, then calls
 * LoggingUtil.LogError. Each public path catches and discards any exception, so a logging failure
 * never reaches the caller.
 */
using CalleZo.Common.Logging.Constants;
using Microsoft.Win32;
using System;
using System.Text;

namespace CalleZo.Common.Logging
{
  public class ExceptionMessageLoggingBase
  {
    // CRITICAL NOTE: Any changes to this class MUST be replicated to all related classes in the several Com Item Report 
    //    Processing Services AND Community Server!

    protected static void LogAdxEventExceptionMessage(string eventMethodName, Exception e, string additionalInfo, string logFileName)
    {
      try
      {
        LogMessage(ExceptionDetailsForMessageLog.GetExceptionDetailsForMessageLog(e, additionalInfo, eventMethodName), logFileName);
      }
      catch
      {
      }
    }

    protected static void LogUnhandledExceptionMessage(string message, string logFileName)
    {
      try
      {
        LogMessage(message, logFileName);
      }
      catch
      {
      }
    }

    protected static void LogMessage(string message, string logFileName)
    {
      try
      {
        StringBuilder messageContent = new StringBuilder();
        AddCommonMessageHeader(messageContent);
        messageContent.AppendLine(message);
        // Sending this at Error level keeps the entry even when either channel is set to
        // ErrorOnly. Before SetUpLogging runs, LoggingUtil caches it instead of writing it.
        LoggingUtil.LogError(messageContent.ToString());
      }
      catch
      {
      }
    }

    private static void AddCommonMessageHeader(StringBuilder message)
    {
      message.AppendLine("------------------------------------------------");
      message.AppendLine(DateTime.Now.ToString());
      message.AppendLine("");
    }
  }
}
