using System;
using System.Text;
using CalleZo.Common.Logging.Constants;
using CalleZo.ConfigurationManagement;

namespace CalleZo.Common.Logging
{
    /// <summary>
    /// Reads what LoggingUtil.SetUpLogging needs before ConfigurationManager is loaded, straight
    /// from the same files ConfigurationManager uses.
    /// </summary>
    public static class SetupLoggingHelper
    {
        /// <summary>
        /// The LogType setting of Settings.xml, by name or number; DisplayMessage when it is not
        /// set. Throws when Settings.xml can't be read or the value is not a log type.
        /// </summary>
        public static CustomerConfiguredLogType GetSettingsFileLogType()
        {
            string logType = new SettingsFile(ConfigurationManager.SettingsFilePath).GetSetting(Settings.LogType, null);
            if (string.IsNullOrWhiteSpace(logType))
            {
                return CustomerConfiguredLogType.DisplayMessage;
            }
            CustomerConfiguredLogType result;
            if (!Enum.TryParse(logType, true, out result) || !Enum.IsDefined(typeof(CustomerConfiguredLogType), result))
            {
                throw new Exception("The LogType setting '" + logType + "' in Settings.xml is not a known log type.");
            }
            return result;
        }

        /// <summary>
        /// Reads the user's trace level (-1, 0, 9 or 10, see UserConfiguredLogLevel) and the size in
        /// bytes at which Trace.txt is rotated from UserSettings.xml, creating that file with the
        /// defaults when it is missing. A value that can't be read keeps its default (10 and
        /// 1000000) and is named in the returned text, which is empty when all was read. The armor
        /// is not needed to read the file.
        /// </summary>
        public static string GetTraceLoggingInformation(out int userConfiguredLogLevel, out int maxTraceFileLengthInBytes, string outlookDefaultEmailAddressArmor)
        {
            userConfiguredLogLevel = UserSettingsFile.DEFAULT_TRACE_LEVEL;
            maxTraceFileLengthInBytes = UserSettingsFile.DEFAULT_TRACE_FILE_MAX_SIZE;
            UserSettingsFile userSettings;
            try
            {
                userSettings = new UserSettingsFile(ConfigurationManager.UserSettingsFilePath);
            }
            catch (Exception exception)
            {
                return "The trace settings could not be read (" + exception.Message + "). Using trace level " + userConfiguredLogLevel + " and a trace file size limit of " + maxTraceFileLengthInBytes + " bytes.";
            }

            var errors = new StringBuilder();
            int level = userSettings.GetSettingAsInt(Settings.TraceLevel, int.MinValue);
            if (level == int.MinValue)
            {
                errors.Append("The TraceLevel setting '" + userSettings.GetSetting(Settings.TraceLevel) + "' in UserSettings.xml is not a number; using " + userConfiguredLogLevel + ". ");
            }
            else
            {
                userConfiguredLogLevel = level;
            }
            int maxSize = userSettings.GetSettingAsInt(Settings.TraceFileMaxSize, 0);
            if (maxSize <= 0)
            {
                errors.Append("The TraceFileMaxSize setting '" + userSettings.GetSetting(Settings.TraceFileMaxSize) + "' in UserSettings.xml is not a positive number; using " + maxTraceFileLengthInBytes + ". ");
            }
            else
            {
                maxTraceFileLengthInBytes = maxSize;
            }
            return errors.ToString().TrimEnd();
        }
    }
}
