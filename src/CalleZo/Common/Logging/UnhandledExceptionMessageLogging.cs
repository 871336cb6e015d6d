namespace CalleZo.Common.Logging
{
  /// <summary>
  /// Logs exceptions that no handler caught.
  /// </summary>
  public class UnhandledExceptionMessageLogging : ExceptionMessageLoggingBase
  {
    public static void LogMessage(string message)
    {
      LogUnhandledExceptionMessage(message, "UnhandledException.txt");
    }
  }
}
