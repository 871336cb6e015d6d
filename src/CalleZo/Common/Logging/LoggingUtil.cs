using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace CalleZo.Common.Logging
{
  /// <summary>
  /// A static class used to log any messages that occur within the application.
  /// </summary>
  public static class LoggingUtil
  {
    // CRITICAL NOTE: Any changes to this class MUST be replicated to all related classes
    //    in the several Item Report Processing Services. Any changes to any of these classes MUST
    //    also be replicated to the Item Report Processing I/O Services that contain exact duplicates
    //    of the following files:
    //       -- ExceptionDetailsForMessageLog.cs

    public static string WindowsEventLogName = "Talvivio Reporter";		// This is hard-coded and not changeable.

    // Windows Event Logging Variables.
    // ********************************************************
    private static WindowsEventLogger _windowsEventLogger;
    /// <summary>
    /// Starts as None so nothing reaches the event log until SetUpLogging picks a level from the
    /// user setting.
    /// </summary>
    private static LoggingLevel _windowsEventLoggingLevel { get; set; } = LoggingLevel.None;
    // ********************************************************

    // For unit testing only. Needed to stop code from actually looking for a Windows Event Log.
    public static string ProductAppDataSubDirectoryPath = ProductConstants.DEFAULT_PRODUCT_APP_DATA_SUB_PATH;

    // Trace File Variables.
    // ********************************************************
    public const string TRACE_FILE_NAME = "Trace.txt";
    /// <summary>
    /// Starts as None so trace-file writes stay off until setup; WriteCachedDebugLogsToTraceFile
    /// also checks _setUpLoggingCalled.
    /// </summary>
    private static LoggingLevel _traceFileLoggingLevel { get; set; } = LoggingLevel.None;
    /// <summary>
    /// Debug messages for the trace file are buffered and flushed once the buffer holds this many,
    /// or sooner when a non-debug message is written.
    /// </summary>
    internal static int MAX_NUMBER_OF_TRACE_FILE_DEBUG_CACHED_MESSAGES = 20;
    internal static List<string> _cachedDebugMessageForTraceLog = new List<string>();
    private static object _objectForLocking_CachedDebugMessages = new object();
    private static object _objectForLocking_WriteToTraceFile = new object();
    // ********************************************************

    // Pre-Logging Creation Cached Message Variables.
    // ********************************************************
    internal static readonly string PRE_LOGGING_CREATION_CACHED_MESSAGE_LOGS_FILE_NAME = "Cached Message Logs.txt";
    private static object _objectForLocking_PreLoggingCreationCachedMessages = new object();
    /// <summary>
    /// Null means no messages are waiting; the list is created lazily by the first message logged
    /// before setup.
    /// </summary>
    private static List<PreLoggingCreationCachedMessage> _preLoggingCreationCachedMessages = null;
    private static bool _preLoggingCreationCachedMessagesHaveBeenLoggedToWindowsEventLog = false;
    private static bool _preLoggingCreationCachedMessagesHaveBeenLoggedToTraceFile = false;
    // ********************************************************

    private static bool _setUpLoggingCalled = false;

    /// <summary>
    /// Level per destination: None writes nothing, ErrorOnly drops Debug messages, All writes
    /// everything.
    /// </summary>
    private enum LoggingLevel
    {
      None = 0,
      All = 1,
      ErrorOnly = 2,
    }

    #region Windows Event Logging Methods

    /// <summary>
    /// Writes error messages to custom Windows Event logs.
    /// </summary>
    private static void InitializeWindowsEventLogging(CalleZo.Common.Logging.Constants.CustomerConfiguredLogType customerConfiguredLogType, int userConfiguredLogLevel, string windowsEventLogName)
    {
      // Event-log settings change only for EventLog or EventLogAndTrace; for other types
      // _windowsEventLoggingLevel keeps its earlier value.
      if (customerConfiguredLogType == Constants.CustomerConfiguredLogType.EventLog || customerConfiguredLogType == Constants.CustomerConfiguredLogType.EventLogAndTrace)
      {
        // Configure the NLogger.
        NLog.LogManager.Configuration = GetWindowsEventLoggingConfiguration(customerConfiguredLogType, userConfiguredLogLevel, windowsEventLogName);

        // Must do this AFTER this class has been initialized, and before the unexpected-level
        // error below is logged through it.
        _windowsEventLogger = new WindowsEventLogger(NLog.LogManager.GetLogger("OutlookReporterLogger"));

        // For the event log, 9 and 0 both mean ErrorOnly and 10 means All; the trace file maps 9
        // differently. -1 is handled by SetUpLogging before this point.
        if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_ALL_AND_EVENT_ONLY_ERROR_LOG_LEVELS)
          _windowsEventLoggingLevel = LoggingLevel.ErrorOnly;
        else if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_AND_EVENT_ALL_LOG_LEVELS)
          _windowsEventLoggingLevel = LoggingLevel.All;
        else if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_AND_EVENT_ONLY_ERROR_LOG_LEVELS)
          _windowsEventLoggingLevel = LoggingLevel.ErrorOnly;
        else
        {
          _windowsEventLoggingLevel = LoggingLevel.All;
          // _setUpLoggingCalled is already true here, so this goes through normal logging rather
          // than into the pre-setup cache.
          LogError($"Unexpected Trace level value found in UserSettings.xml file. Value is {userConfiguredLogLevel}. Current supported values are -1, 0, 9 or 10. Continuing with default value of 10.");
        }

        // Cached messages are replayed only after _windowsEventLogger exists, because the replay
        // calls it directly.
        if (_preLoggingCreationCachedMessages != null)
          Log_PreLoggingSetupCachedMessages_To_WindowsEventLog();
      }
    }

    /// <summary>
    /// Retrieve and build the NLogger Configuration.
    /// </summary>
    /// <param name="userConfiguredLogLevel"></param>
    /// <returns></returns>
    private static NLog.Config.LoggingConfiguration GetWindowsEventLoggingConfiguration(CalleZo.Common.Logging.Constants.CustomerConfiguredLogType customerConfiguredLogType, int userConfiguredLogLevel, string windowsEventLogName)
    {
      var config = new NLog.Config.LoggingConfiguration();

      // Adds a null target when logging is off; with type None this and the default case below
      // both add the same target name.
      if (customerConfiguredLogType == Constants.CustomerConfiguredLogType.None || userConfiguredLogLevel == Constants.UserConfiguredLogLevel.NONE)
      {
        config.AddTarget("TalvivioReporterNullLogger", new NLog.Targets.NullTarget("TalvivioReporterNullLogger"));
      }

      switch (customerConfiguredLogType)
      {
        case Constants.CustomerConfiguredLogType.EventLog:
          // Only level 10 adds the Info/Warn target; any other level gets Error and Fatal rules
          // only, whatever _windowsEventLoggingLevel says.
          WindowsEventLogger.AddLoggingConfiguration(config, userConfiguredLogLevel, windowsEventLogName);
          break;

        case Constants.CustomerConfiguredLogType.EventLogAndTrace:
          WindowsEventLogger.AddLoggingConfiguration(config, userConfiguredLogLevel, windowsEventLogName);
          break;

        default:
          config.AddTarget("TalvivioReporterNullLogger", new NLog.Targets.NullTarget("TalvivioReporterNullLogger"));
          break;
      }

      return config;
    }

    /// <summary>
    /// If logging has not been configured, this will return null.
    /// </summary>
    /// <returns></returns>
    internal static NLog.Logger GetWindowsEventLogger()
    {
      if (_windowsEventLogger == null)
        return null;

      return (_windowsEventLogger.GetNLogger());
    }

    #endregion Windows Event Logging Methods

    #region Trace File Logging Methods

    /// <summary>
    /// Non-debug messages go through the cache flush so buffered debug messages land before this
    /// one and order is kept.
    /// </summary>
    private static void WriteSingleMessageToTraceFile(string fullMessage)
    {
      WriteCachedDebugLogsToTraceFile(fullMessage);
    }

    private static void WriteToTraceFile(string text)
    {
      // The trace path is rebuilt on every write, so a change to ProductAppDataSubDirectoryPath
      // takes effect at once.
      var traceFileLocation = Path.Combine(ProductConstants.AppDataFullDirectoryPath, ProductAppDataSubDirectoryPath, TRACE_FILE_NAME);

      lock (_objectForLocking_WriteToTraceFile)
        File.AppendAllText(traceFileLocation, text);
    }

    /// <summary>
    /// Controls logging to Trace.txt files.
    /// </summary>
    private static void InitializeTraceFileLogging(Constants.CustomerConfiguredLogType customerConfiguredLogType, int userConfiguredLogLevel, int userConfiguredTraceLogMaxSize)
    {
      // Trace logging is turned on only for Trace or EventLogAndTrace; any other type resets the
      // level to None.
      if (customerConfiguredLogType == Constants.CustomerConfiguredLogType.Trace || customerConfiguredLogType == Constants.CustomerConfiguredLogType.EventLogAndTrace)
      {
        // For the trace file both 9 and 10 mean All; only 0 limits it to errors.
        if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_ALL_AND_EVENT_ONLY_ERROR_LOG_LEVELS)
          _traceFileLoggingLevel = LoggingLevel.All;
        else if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_AND_EVENT_ALL_LOG_LEVELS)
          _traceFileLoggingLevel = LoggingLevel.All;
        else if (userConfiguredLogLevel == Constants.UserConfiguredLogLevel.TRACE_AND_EVENT_ONLY_ERROR_LOG_LEVELS)
          _traceFileLoggingLevel = LoggingLevel.ErrorOnly;
        else
        {
          _traceFileLoggingLevel = LoggingLevel.All;
          LogError($"Unexpected Trace level value found in UserSettings.xml file. Value is {userConfiguredLogLevel}. Current supported values are -1, 0, 9 or 10. Continuing with default value of 10.");
        }

        // Rotation runs once here, during setup. Trace.txt is not limited in size while the
        // program runs.
        SetUpTraceFile(userConfiguredTraceLogMaxSize);

        // Replay runs after rotation, so cached messages start a new Trace.txt when the old one
        // was rotated.
        if (_preLoggingCreationCachedMessages != null)
          Log_PreLoggingSetupCachedMessages_To_TraceFile();
      }
      else
        _traceFileLoggingLevel = LoggingLevel.None;
    }

    private static void SetUpTraceFile(int userConfiguredTraceLogMaxSize)
    {
      var traceFileDirectoryLocation = Path.Combine(ProductConstants.AppDataFullDirectoryPath, ProductAppDataSubDirectoryPath);

      if (!Directory.Exists(traceFileDirectoryLocation))
        Directory.CreateDirectory(traceFileDirectoryLocation);

      var traceDirectoryInfo = new DirectoryInfo(traceFileDirectoryLocation);
      // The pattern matches Trace.txt and numbered backups such as Trace.5.txt, so one listing
      // serves both steps.
      var traceFiles = traceDirectoryInfo.GetFiles("Trace*txt");		// We look at History files as well.

      if (traceFiles == null || traceFiles.Length == 0)
        return;

      // ***********************************************
      // Step 1: Rename and move current TRACE file if large enough.
      // ***********************************************
      var activeTraceFile = (traceFiles.Where(fi => fi.Name == TRACE_FILE_NAME)).FirstOrDefault();
      if (activeTraceFile == null)
        return;

      // A maximum of 0 or less rotates the file on every setup, even when it is empty.
      if (activeTraceFile.Length >= userConfiguredTraceLogMaxSize)
      {
        // Get the highest renumbered file.
        int highestTraceFileNumber = -1;
        var previousTraceFiles = traceFiles.Where(fi => fi.Name != TRACE_FILE_NAME).ToArray();
        if (previousTraceFiles != null && previousTraceFiles.Length > 0)
          foreach (var previousTraceFile in previousTraceFiles)
          {
            // Takes the text between the first and last dot, e.g. "Trace.12.txt" gives "12". Names
            // that don't parse are skipped.
            var startOfTraceNumberIndex = previousTraceFile.Name.IndexOf(".");
            var lengthOfTraceNumberString = previousTraceFile.Name.LastIndexOf(".") - startOfTraceNumberIndex - 1;
            if (lengthOfTraceNumberString < 0)
              continue;
            var traceNumberString = previousTraceFile.Name.Substring(startOfTraceNumberIndex + 1, lengthOfTraceNumberString);

            int traceLogNumber;
            if (Int32.TryParse(traceNumberString, out traceLogNumber))
              if (traceLogNumber > highestTraceFileNumber)
                highestTraceFileNumber = traceLogNumber;
          }

        // Example to renumber to: Trace.238.txt.
        int newBackupTraceFileNumber = highestTraceFileNumber + 1;

        var traceFileLocation = Path.Combine(ProductConstants.AppDataFullDirectoryPath, ProductAppDataSubDirectoryPath, TRACE_FILE_NAME);
        var backupTraceFileLocation = Path.Combine(ProductConstants.AppDataFullDirectoryPath, ProductAppDataSubDirectoryPath, $"Trace.{newBackupTraceFileNumber}.txt");

        // Copy throws if the backup name already exists; Trace.txt is deleted only after the copy
        // succeeds.
        File.Copy(traceFileLocation, backupTraceFileLocation);
        File.Delete(traceFileLocation);
      }
    }

    /// <summary>
    /// This methods writes the cache to the Trace file.
    /// </summary>
    /// <param name="additionalMessage"></param>
    public static void WriteCachedDebugLogsToTraceFile(string additionalMessage)
    {
      // Before setup, or when trace logging is off, buffered messages stay in the cache and are
      // not written.
      if (!_setUpLoggingCalled || _traceFileLoggingLevel == LoggingLevel.None)
        return;

      StringBuilder logMessages = new StringBuilder();

      // The cache is read and cleared under one lock, so a message added at the same time is never
      // lost or written twice.
      lock (_objectForLocking_CachedDebugMessages)
      {
        // CRITICAL NOTE: This is here is because we want DEBUG cache messages written in order as they were entered.
        foreach (var cachedMessage in _cachedDebugMessageForTraceLog)
        {
          logMessages.AppendLine();
          logMessages.Append(cachedMessage);
        }

        _cachedDebugMessageForTraceLog.Clear();
      }

      if (!String.IsNullOrEmpty(additionalMessage))
      {
        logMessages.AppendLine();
        logMessages.Append(additionalMessage);
      }

      // Every block ends with a line break, so the next block's leading line break starts on a
      // fresh line.
      logMessages.AppendLine();
      WriteToTraceFile(logMessages.ToString());
    }

    /// <summary>
    /// This method adds a DEBUG message to the Trace log.
    /// </summary>
    /// <param name="message"></param>
    private static void AddCachedDebugLogForTraceFile(string message)
    {
      lock (_objectForLocking_CachedDebugMessages)
        _cachedDebugMessageForTraceLog.Add(message);

      try
      {
        // The count is read outside the lock and exceptions are ignored, so writing logs can never
        // make the calling code fail.
        if (_cachedDebugMessageForTraceLog.Count >= MAX_NUMBER_OF_TRACE_FILE_DEBUG_CACHED_MESSAGES)
          WriteCachedDebugLogsToTraceFile("Debug Cache Full.");
      }
      catch { }
    }

    #endregion Trace File Logging Methods

    #region Pre-Logging Creation Cached Messages

    /// <summary>
    /// This is called where context and user settings are detected and loaded (e.g. Application_Startup.
    /// </summary>
    public static void EnsurePreLoggingCreationCachedMessagesGetLogged()
    {
      // Last-chance flush of messages logged before setup. Each destination is tried on the first
      // message and dropped for the rest if it fails.
      try
      {
        lock (_objectForLocking_PreLoggingCreationCachedMessages)
        {
          if (_preLoggingCreationCachedMessages != null)
          {
            bool? isTraceFileLoggingPossible = null;
            bool? isWindowsEventLoggingPossible = null;
            bool loggingIsNotPossible = true;

            foreach (var preLoggingCreationCachedMessage in _preLoggingCreationCachedMessages)
            {
              var formattedMessage = MessageFormats.GetMessageFormat(preLoggingCreationCachedMessage.MessageLogType, preLoggingCreationCachedMessage.Message, preLoggingCreationCachedMessage.MessageDateTime, preLoggingCreationCachedMessage.Exception);

              // Log to Trace file if Trace file logging is possible (e.g. this system supports the Trace file logging or the current configuration is set to support Trace file logging).
              // Note that we can't know if this is the case at this time! We must assume it is.
              if (isTraceFileLoggingPossible == null || isTraceFileLoggingPossible.Value)
              {
                try
                {
                  // Appends only to an existing Trace.txt and never creates one. This path uses
                  // ProductAppDataFullDirectoryPath, not the sub-path used by the trace writer.
                  if (File.Exists(Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, TRACE_FILE_NAME)))
                  {
                    File.AppendAllText(Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, TRACE_FILE_NAME), formattedMessage);
                    isTraceFileLoggingPossible = true;
                    loggingIsNotPossible = false;
                  }
                  else
                    isTraceFileLoggingPossible = false;
                }
                catch
                {
                  isTraceFileLoggingPossible = false;
                }
              }

              // Log to Windows Event Log if Windows Event Logging is possible (e.g. this system supports Windows Event Logging or the current configuration is set to support Windows Event Logging).
              // NOTE CAREFULLY: This is not totally foolproof. It is possible that custom Windows Event Logging will not work on this machine/user.
              if (isWindowsEventLoggingPossible == null || isWindowsEventLoggingPossible.Value)
              {
                try
                {
                  // REALLY IMPORTANT NOTE: This will STILL WORK if the log does not exist. It will just create the needed log. Ugh!
                  if (EventLog.Exists(WindowsEventLogName))
                  {
                    EventLogEntryType eventLogTypeToLogEntryType;

                    switch (preLoggingCreationCachedMessage.MessageLogType)
                    {
                      case Constants.MessageLogType.Debug:
                        eventLogTypeToLogEntryType = EventLogEntryType.Information;
                        break;
                      case Constants.MessageLogType.Error:
                        eventLogTypeToLogEntryType = EventLogEntryType.Error;
                        break;
                      case Constants.MessageLogType.Fatal:
                        eventLogTypeToLogEntryType = EventLogEntryType.Error;
                        break;
                      case Constants.MessageLogType.Warning:
                        eventLogTypeToLogEntryType = EventLogEntryType.Warning;
                        break;
                      default:
                        eventLogTypeToLogEntryType = EventLogEntryType.Error;
                        break;
                    }

                    EventLog.WriteEntry(WindowsEventLogName, formattedMessage, eventLogTypeToLogEntryType);
                    isWindowsEventLoggingPossible = true;
                    loggingIsNotPossible = false;
                  }
                  else
                    isWindowsEventLoggingPossible = false;
                }
                catch
                {
                  isWindowsEventLoggingPossible = false;
                }
              }

              // Log to file if Windows Event Logging or Trace File Logging is configured but Windows Event Logging or Trace File Logging are not available
              if (loggingIsNotPossible)
              {
                try
                {
                  File.AppendAllText(Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, PRE_LOGGING_CREATION_CACHED_MESSAGE_LOGS_FILE_NAME), formattedMessage);
                }
                catch
                {
                  // If even the fallback file can't be written, the loop stops, but the cache is
                  // still cleared below.
                  break;
                }
              }
            }

            // The cache is dropped in every case, so each pre-setup message is handled at most
            // once.
            _preLoggingCreationCachedMessages.Clear();
            _preLoggingCreationCachedMessages = null;
          }
        }
      }
      catch
      {
      }
    }

    private static bool AddTo_PreLoggingSetupCachedMessages(Constants.MessageLogType messageLogType, string message, Exception exception = null)
    {
      lock (_objectForLocking_PreLoggingCreationCachedMessages)
      {
        // After either replay has run, callers get false and the message goes through normal
        // logging instead of the cache.
        if (_preLoggingCreationCachedMessagesHaveBeenLoggedToWindowsEventLog || _preLoggingCreationCachedMessagesHaveBeenLoggedToTraceFile)
          return (false);

        if (_preLoggingCreationCachedMessages == null)
          _preLoggingCreationCachedMessages = new List<PreLoggingCreationCachedMessage>();

        _preLoggingCreationCachedMessages.Add(new PreLoggingCreationCachedMessage(messageLogType, message, exception));

        return (true);
      }
    }

    private static void Log_PreLoggingSetupCachedMessages_To_WindowsEventLog()
    {
      if (_preLoggingCreationCachedMessages != null)
      {
        // The flag keeps cached messages from being replayed twice to the event log.
        if (!_preLoggingCreationCachedMessagesHaveBeenLoggedToWindowsEventLog)
        {
          foreach (var preLoggingCreationCachedMessage in _preLoggingCreationCachedMessages)
          {
            // Do not track this item if debug message and logger is in error mode.
            if (preLoggingCreationCachedMessage.MessageLogType == Constants.MessageLogType.Debug && _windowsEventLoggingLevel == LoggingLevel.ErrorOnly)
              continue;

            var formattedMessage = MessageFormats.GetMessageFormat(preLoggingCreationCachedMessage.MessageLogType, preLoggingCreationCachedMessage.Message, preLoggingCreationCachedMessage.MessageDateTime, preLoggingCreationCachedMessage.Exception);

            switch (preLoggingCreationCachedMessage.MessageLogType)
            {
              case Constants.MessageLogType.Debug:
                // Replayed messages are formatted here, unlike live messages, which go to NLog raw
                // and get the target layout.
                _windowsEventLogger.Info(formattedMessage);
                break;

              case Constants.MessageLogType.Error:
                _windowsEventLogger.Error(formattedMessage);
                break;

              case Constants.MessageLogType.Warning:
                _windowsEventLogger.Warn(formattedMessage);
                break;

              case Constants.MessageLogType.Fatal:
                _windowsEventLogger.Fatal(formattedMessage);
                break;

              default:
                _windowsEventLogger.Error(formattedMessage);
                break;
            }
          }

          _preLoggingCreationCachedMessagesHaveBeenLoggedToWindowsEventLog = true;
        }
      }
    }

    private static void Log_PreLoggingSetupCachedMessages_To_TraceFile()
    {
      if (_preLoggingCreationCachedMessages != null)
      {
        if (!_preLoggingCreationCachedMessagesHaveBeenLoggedToTraceFile)
        {
          StringBuilder logMessages = new StringBuilder();

          foreach (var preLoggingCreationCachedMessage in _preLoggingCreationCachedMessages)
          {
            // Do not track this item if debug message and logger is in error mode.
            if (preLoggingCreationCachedMessage.MessageLogType == Constants.MessageLogType.Debug && _traceFileLoggingLevel == LoggingLevel.ErrorOnly)
              continue;

            var formattedMessage = MessageFormats.GetMessageFormat(preLoggingCreationCachedMessage.MessageLogType, preLoggingCreationCachedMessage.Message, preLoggingCreationCachedMessage.MessageDateTime, preLoggingCreationCachedMessage.Exception);

            logMessages.AppendLine();
            logMessages.Append(formattedMessage);
          }

          logMessages.AppendLine();
          // All replayed messages are appended in one write.
          WriteToTraceFile(logMessages.ToString());

          _preLoggingCreationCachedMessagesHaveBeenLoggedToTraceFile = true;
        }
      }
    }

    /// <summary>
    /// This is called early on in SetUpLogging in case the .txt file was sloppily not deleted (e.g. app closed without deleting them).
    /// </summary>
    private static void DeleteExistingCachedMessageTextFile()
    {
      try
      {
        if (File.Exists(Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, PRE_LOGGING_CREATION_CACHED_MESSAGE_LOGS_FILE_NAME)))
          File.Delete(Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, PRE_LOGGING_CREATION_CACHED_MESSAGE_LOGS_FILE_NAME));
      }
      catch
      {
      }
    }
    #endregion Pre-Logging Creation Cached Messages

    #region Log Setup and Logging Methods

    /// <summary>
    /// Sets up logging.
    /// </summary>
    /// <param name="userConfiguredLogLevel"></param>
    /// <param name="userConfiguredTraceLogMaxSize"></param>
    public static void SetUpLogging(Constants.CustomerConfiguredLogType customerConfiguredLogType, int userConfiguredLogLevel, int userConfiguredTraceLogMaxSize)
    {
      // Set first, so logging done during setup, such as the unexpected-level error, skips the
      // pre-setup cache.
      _setUpLoggingCalled = true;

      // Clears any fallback file left by an earlier run, so old cached messages are not mixed with
      // new ones.
      DeleteExistingCachedMessageTextFile();

      // -1 turns all logging off whatever the log type, and cached messages are dropped without
      // being written.
      if (customerConfiguredLogType == Constants.CustomerConfiguredLogType.None || userConfiguredLogLevel == Constants.UserConfiguredLogLevel.NONE)
      {
        _preLoggingCreationCachedMessages = null;
        _windowsEventLoggingLevel = LoggingLevel.None;
        _traceFileLoggingLevel = LoggingLevel.None;

        // CRITICAL NOTE: Do not set NLog.LogManager.Configuration = null. This will cause NLog to use the most default settings/configuration.
      }
      else
      {
        // Holding the cache lock keeps other threads from adding to the cache while it is replayed
        // and cleared.
        lock (_objectForLocking_PreLoggingCreationCachedMessages)
        {
          InitializeWindowsEventLogging(customerConfiguredLogType, userConfiguredLogLevel, WindowsEventLogName);
          InitializeTraceFileLogging(customerConfiguredLogType, userConfiguredLogLevel, userConfiguredTraceLogMaxSize);

          if (_preLoggingCreationCachedMessages != null)
          {
            _preLoggingCreationCachedMessages.Clear();
            _preLoggingCreationCachedMessages = null;
          }
        }
      }
    }

    public static void LogDebug(string message)
    {
      LogMessage(message, Constants.MessageLogType.Debug);
    }

    public static void LogError(string message)
    {
      LogMessage(message, Constants.MessageLogType.Error);
    }

    public static void LogWarning(string message)
    {
      LogMessage(message, Constants.MessageLogType.Warning);
    }

    public static void LogException(Exception exception, string message)
    {
      LogMessage(message, Constants.MessageLogType.Error, exception);
    }

    public static void LogFatal(string message, Exception exception=null)
    {
      LogMessage(message, Constants.MessageLogType.Fatal, exception);
    }

    private static void LogMessage(string message, Constants.MessageLogType messageLogType, Exception exception = null)
    {
      // Before setup, messages are cached; they go through the normal path below only if the cache
      // has already been replayed.
      if (!_setUpLoggingCalled)
      {
        if (AddTo_PreLoggingSetupCachedMessages(messageLogType, message, exception))
          return;
      }

      if (_windowsEventLoggingLevel == LoggingLevel.None && _traceFileLoggingLevel == LoggingLevel.None)
        return;

      if (_traceFileLoggingLevel != LoggingLevel.None)
      {
        // Do not track this item if debug message and logger is in error mode.
        if (messageLogType == Constants.MessageLogType.Debug && _traceFileLoggingLevel == LoggingLevel.ErrorOnly)
          return;

        var formattedMessage = MessageFormats.GetMessageFormat(messageLogType, message, null, exception);

        // Debug messages wait in the cache and non-debug ones flush it, so the trace file keeps
        // the order of calls.
        if (messageLogType == Constants.MessageLogType.Debug)
          AddCachedDebugLogForTraceFile(formattedMessage);
        else
          WriteSingleMessageToTraceFile(formattedMessage);
      }

      if (_windowsEventLoggingLevel != LoggingLevel.None)
      {
        switch (messageLogType)
        {
          case Constants.MessageLogType.Debug:
            // Returns instead of breaking; the trace-file part has already run by this point.
            if (_windowsEventLoggingLevel == LoggingLevel.ErrorOnly)
              return;

            _windowsEventLogger.Info(message);
            break;

          case Constants.MessageLogType.Error:
            if (exception != null)
              _windowsEventLogger.Error(exception, message);
            else
              _windowsEventLogger.Error(message);

            break;

          case Constants.MessageLogType.Warning:
            _windowsEventLogger.Warn(message);
            break;

          case Constants.MessageLogType.Fatal:
            if (exception != null)
              _windowsEventLogger.Fatal(exception, message);
            else
              _windowsEventLogger.Fatal(message);

            break;

          default:
            // Any other log type throws, which reaches the caller of LogError and the other public
            // methods.
            throw new Exception("Unexpected MessageLogType in LogMessage() - 2.");
        }
      }
    }

    #endregion Log Setup and Logging Methods

    #region Unit Testing Method

    internal static void SetUpLogging(Constants.CustomerConfiguredLogType customerConfiguredLogType, int userConfiguredLogLevel, int userConfiguredTraceLogMaxSize, string unitTestingProductAppDataSubDirectoryPath, string unitTestingWindowsEventLogName, bool doNotSetUpLogging = false)
    {
      // Unlike the public SetUpLogging, this sets the sub-path and may skip setup, so tests can
      // run without a real event log.
      LoggingUtil.ProductAppDataSubDirectoryPath = Path.Combine(ProductConstants.AppDataFullDirectoryPath, unitTestingProductAppDataSubDirectoryPath);

      DeleteExistingCachedMessageTextFile();

      if (doNotSetUpLogging)
        return;

      // When doNotSetUpLogging is true, _setUpLoggingCalled stays false, so messages keep going to
      // the pre-setup cache.
      _setUpLoggingCalled = true;

      if (customerConfiguredLogType == Constants.CustomerConfiguredLogType.None || userConfiguredLogLevel == Constants.UserConfiguredLogLevel.NONE)
      {
        _preLoggingCreationCachedMessages = null;
        _windowsEventLoggingLevel = LoggingLevel.None;
        _traceFileLoggingLevel = LoggingLevel.None;

        // CRITICAL NOTE: Do not set NLog.LogManager.Configuration = null. This will cause NLog to use the most default settings/configuration.
      }
      else
      {
        lock (_objectForLocking_PreLoggingCreationCachedMessages)
        {
          InitializeWindowsEventLogging(customerConfiguredLogType, userConfiguredLogLevel, unitTestingWindowsEventLogName);
          InitializeTraceFileLogging(customerConfiguredLogType, userConfiguredLogLevel, userConfiguredTraceLogMaxSize);

          if (_preLoggingCreationCachedMessages != null)
          {
            _preLoggingCreationCachedMessages.Clear();
            _preLoggingCreationCachedMessages = null;
          }
        }
      }
    }

    #endregion Unit Testing Method
  }
}
