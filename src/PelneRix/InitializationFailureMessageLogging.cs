using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using CalleZo.Common;
using CalleZo.Common.Logging;

namespace PelneRix
{
    /// <summary>
    /// Fallback logger for startup failures, used when normal logging may not be available. Each
    /// method swallows its own I/O errors.
    /// </summary>
    public static class InitializationFailureMessageLogging
    {
        #region public methods

        /// <summary>
        /// Delete file "Initilization Failure Message.txt" if it exists.
        /// </summary>
        public static void DeleteInitializationFailureFile(string initializationFailureFileName)
        {
            // The path is built outside the try, so a failure while building it is not swallowed.
            string fullFilePathName = GetFileFullPathName(initializationFailureFileName);
            try
            {
                if (File.Exists(fullFilePathName))
                {
                    // A locked file or missing permission is ignored, and the stale file is left
                    // in place.
                    File.Delete(fullFilePathName);
                }
            }
            catch
            {
                //don't care why the delete failed
            }
        }
        /// <summary>
        /// Log entry for exceptions thrown while trying to set up logging for the reporter.
        /// </summary>
        /// <param name="e">The exception to log.</param>
        public static void LogSetUpLoggingException(Exception e)
        {
            var loggingFailureContext = new StringBuilder();
            loggingFailureContext.AppendLine("An exception occurred while trying to set up logging for the reporter.");
            loggingFailureContext.AppendLine("This means that, other than this message, no error or exception logging will take place.");
            // Unlike the other entry points, this one cannot rely on LoggingUtil for anything
            // beyond the event log name.
            LogInitializationExceptionMessage(e,loggingFailureContext.ToString(), "Failure To Setup Logging.txt");
        }

        /// <summary>
        /// Log entry for when the reporter was unable to determine the default users email address.
        /// </summary>
        /// <param name="message">String indicating what failed and why.</param>
        public static void LogDetermineDefaultEmailAddressFailure(string message)
        {
            var sb = new StringBuilder();
            AddCommonMessageHeader(sb);
            sb.AppendLine(message);
            // Appends to the file rather than overwriting it, so repeated failures pile up until
            // DeleteInitializationFailureFile runs.
            LogInitializationFailureMessage(sb.ToString(), "Failure to Determine Default Users Email Address.txt");
        }

        /// <summary>
        /// Log entry for when the reporter was unable to load configuration settings.
        /// </summary>
        /// <param name="e">The exception to log.</param>
        public static void LogLoadConfigurationException(Exception e)
        {
            var context = new StringBuilder();
            context.AppendLine("An exception occurred while trying to load configuration setting values.");
            LogInitializationExceptionMessage(e, context.ToString(), "Failure to Load Configuration Values.txt");
        }

        /// <summary>
        /// Write an initilization failure message to the <b>Initilization Failure Messages.txt</b> file and the Windows Event Log.
        /// </summary>
        /// <param name="message">The message to write.</param>
        /// <param name="initializationFailureFileName">The name of the file to hold the failure message.</param>
        public static void LogInitializationFailureMessage(string message, string initializationFailureFileName)
        {
            //append this message to the file named "Initilization Failure Message.txt" in the %LocalApplicationData% folder (C:\Users\your user name\AppData\Local\Talvivio)
            try
            {
                string fullFilePathName = GetFileFullPathName(initializationFailureFileName);
                // The containing directory is not created here; if it is missing, the write fails
                // silently and only the event log entry is attempted.
                File.AppendAllText(fullFilePathName, message.ToString());
            }
            catch
            {
                //don't care if this fails...just continue along or we could go into an infinite loop since this is the fail-safe logger.
                //not much that can really do to bring attention to the user if the below fialed
            }

            //also, write an entry to the Windows Event Log
            try
            {
                // Writes only to an event log that already exists; the log is never created here.
                if (EventLog.Exists(LoggingUtil.WindowsEventLogName))
                {
                    EventLog.WriteEntry(LoggingUtil.WindowsEventLogName, message.ToString(), EventLogEntryType.Error);
                }
            }
            catch (Exception)
            {
                // The exception is caught only so that a failure here can never stop startup.
                //don't care if this fails...just continue along or we could go into an infinite loop since this is the fail-safe logger.
            }
        }

        #endregion public methods
        #region private methods

        /// <summary>
        /// Construct the <see cref="System.String"/> containing the full path name and file name of the file holding the message.
        /// </summary>
        /// <param name="fileName">The name of the file to hold the failure message. This does not include any containing directory path.</param>
        /// <returns>String containing the full path name and file name of the file holding the message.</returns>
        public static string GetFileFullPathName(string fileName)
        {
            // Every failure file sits in the product's application data folder, so callers pass
            // bare file names only.
            return Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, fileName);
        }
        /// <summary>
        /// Add information common to all initilization failure messages.
        /// </summary>
        /// <param name="message">String buffer to add information to.</param>
        private static void AddCommonMessageHeader(StringBuilder message)
        {
            message.AppendLine("------------------------------------------------");
            // Uses local time in the current culture's format, so timestamps differ between
            // machines.
            message.AppendLine(DateTime.Now.ToString());
            message.AppendLine("");
        }

        /// <summary>
        ///  Log an initilization failure using an exception that was thrown.
        /// </summary>
        /// <param name="e">The exception to log.</param>
        /// <param name="context">The context string to log with the message.</param>
        /// <param name="initializationFailureFileName">The name of the file to hold the failure message.</param>
        private static void LogInitializationExceptionMessage(Exception e, string context, string initializationFailureFileName)
        {
            var sb = new StringBuilder();
            AddCommonMessageHeader(sb);
            sb.AppendLine("");
            sb.AppendLine(context);
            sb.AppendLine("");
            sb.AppendLine("The exception information is:");
            sb.AppendLine("");
            sb.AppendLine("  Message = " + e.Message);
            sb.AppendLine("");
            sb.AppendLine("  Stack Trace = " + e.StackTrace);
            // Only one level of inner exception is written; deeper inner exceptions are dropped.
            if (e.InnerException != null)
            {
                sb.AppendLine("---The Inner exception information is:");
                sb.AppendLine("");
                sb.AppendLine("  ---Inner exception Message = " + e.InnerException.Message);
                sb.AppendLine("");
                sb.AppendLine("  ---Inner exception Stack Trace = " + e.InnerException.StackTrace);
            }
            LogInitializationFailureMessage(sb.ToString(), initializationFailureFileName);
        }
        #endregion private methods
    }
}
