using System;

namespace CalleZo.Common.Logging
{
  /// <summary>
  /// Logs exceptions caught in the add-in's event handlers.
  /// </summary>
  public class AdxEventProcessingExceptionMessageLogging : ExceptionMessageLoggingBase
  {
    public static void LogException(Exception e, string eventMethodName, string additionalInfo)
    {
      LogAdxEventExceptionMessage(eventMethodName, e, additionalInfo, "AdxEventProcessingException.txt");
    }
  }
}
