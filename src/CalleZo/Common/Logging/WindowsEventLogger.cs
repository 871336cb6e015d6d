/*
 * Wraps an NLog Logger for writing to the Windows Event Log and builds the NLog targets and rules
 * behind it. LoggingUtil sets NLog.LogManager.Configuration from AddLoggingConfiguration before it
 * constructs this wrapper, so the level methods only reach the targets that configuration added.
 * Error and Fatal always go to an exception target. Trace, Debug, Info and Warn reach a second
 * target only at the all-levels setting. Both targets write to the same named event log.
 */
using NLog;
using System;

namespace CalleZo.Common.Logging
{
  public class WindowsEventLogger
  {
    // CRITICAL NOTE: Any changes to this class MUST be replicated to all related classes in the several Com and Item Report 
    //    Processing Services and IO Services.

    private const String LOG_NAME_STANDARD = "ReporterEventLogLogger";
    private const String LOG_NAME_EXCEPTIONS = "ReporterEventLogExceptionLogger";

    private Logger _nLogger;

    public WindowsEventLogger(Logger nLogger)
    {
      _nLogger = nLogger;
    }

    public void Info(string message)
    {
      // Info is routed only by the standard target's rule, so at other levels it is reported
      // disabled and the call is skipped.
      if (_nLogger.IsInfoEnabled)
      {
        _nLogger.Info(message);
      }
    }

    public void Fatal(string message)
    {
      _nLogger.Fatal(message);
    }

    public void Fatal(Exception e, string message)
    {
      _nLogger.Fatal(e, message);
    }

    public void Error(string message)
    {
      _nLogger.Error(message);
    }

    public void Error(Exception e, string message)
    {
      _nLogger.Error(e, message);
    }

    public void Warn(string message)
    {
      _nLogger.Warn(message);
    }

    public static void AddLoggingConfiguration(NLog.Config.LoggingConfiguration loggingConfiguration, int userConfiguredLogLevel, string windowsEventLogName)
    {
      // *********************************
      // Event Logs for Exceptions
      // *********************************
      var eventLogTargetExceptions = new NLog.Targets.EventLogTarget(LOG_NAME_EXCEPTIONS);
      // Source and Log share one name, so entries appear under a source named after the log
      // itself.
      eventLogTargetExceptions.Source = windowsEventLogName;
      eventLogTargetExceptions.Log = windowsEventLogName;
      eventLogTargetExceptions.Layout = NLog.Layouts.Layout.FromString(MessageFormats.MessageFormatWithExceptions);

      loggingConfiguration.AddTarget(LOG_NAME_EXCEPTIONS, eventLogTargetExceptions);
      // "*" matches every logger name, including the one LoggingUtil requests, so Error and Fatal
      // are always written whatever the user level.
      loggingConfiguration.AddRuleForOneLevel(LogLevel.Error, LOG_NAME_EXCEPTIONS, "*");
      loggingConfiguration.AddRuleForOneLevel(LogLevel.Fatal, LOG_NAME_EXCEPTIONS, "*");


      // *********************************
      // Event Logs for Standard (Non-Exception) Logs
      // *********************************
      // From most to least highly filtered/important: Debug, Info, Warn, Error, Fatal

      if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_AND_EVENT_ALL_LOG_LEVELS)
      {
        // With TRACE_ALL_AND_EVENT_ONLY_ERROR_LOG_LEVELS, no standard target is added. Warn calls
        // then have no matching rule and reach no event log entry.
        var eventLogTargetStandard = new NLog.Targets.EventLogTarget(LOG_NAME_STANDARD);

        eventLogTargetStandard.Source = windowsEventLogName;
        eventLogTargetStandard.Log = windowsEventLogName;
        eventLogTargetStandard.Layout = NLog.Layouts.Layout.FromString(MessageFormats.MessageFormatWithoutException);

        loggingConfiguration.AddTarget(LOG_NAME_STANDARD, eventLogTargetStandard);

        loggingConfiguration.AddRuleForOneLevel(LogLevel.Trace, LOG_NAME_STANDARD, "*");
        loggingConfiguration.AddRuleForOneLevel(LogLevel.Debug, LOG_NAME_STANDARD, "*");
        loggingConfiguration.AddRuleForOneLevel(LogLevel.Info, LOG_NAME_STANDARD, "*");
        loggingConfiguration.AddRuleForOneLevel(LogLevel.Warn, LOG_NAME_STANDARD, "*");
      }
    }

    /// <summary>
    /// Returns the wrapped logger, which LoggingUtil.GetWindowsEventLogger exposes.
    /// </summary>
    internal Logger GetNLogger()
    {
      return (_nLogger);
    }
  }
}
