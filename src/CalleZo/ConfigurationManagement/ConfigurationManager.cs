using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.RegularExpressions;

namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// The add-in's settings, read once by Load: the customer's Settings.xml and the
    /// Languages folder beside the add-in assembly, and the user's UserSettings.xml in the
    /// product's AppData folder.
    /// </summary>
    public sealed class ConfigurationManager
    {
        #region Instance

        private static readonly ConfigurationManager _instance = new ConfigurationManager();

        private static volatile bool _isInstanceLoaded;

        public static ConfigurationManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// True once Load has succeeded.
        /// </summary>
        public static bool IsInstanceLoaded()
        {
            return _isInstanceLoaded;
        }

        private ConfigurationManager()
        {
        }

        #endregion Instance

        #region File locations

        /// <summary>
        /// The folder of the add-in assembly (its original location, also when shadow copied).
        /// </summary>
        internal static string AddinDirectoryPath
        {
            get { return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath); }
        }

        internal static string SettingsFilePath
        {
            get { return Path.Combine(AddinDirectoryPath, SettingsFile.FILE_NAME); }
        }

        internal static string UserSettingsFilePath
        {
            get { return Path.Combine(ProductConstants.ProductAppDataFullDirectoryPath, UserSettingsFile.FILE_NAME); }
        }

        #endregion File locations

        #region Settings

        public SettingsFile Settings { get; private set; }

        public UserSettingsFile UserSettings { get; private set; }

        public LanguageFile Language { get; private set; }

        /// <summary>
        /// The armor of the Outlook default address, as given to Load.
        /// </summary>
        public string OutlookDefaultEmailAddressArmor { get; private set; }

        /// <summary>
        /// Reads (again) all three files. Throws when Settings.xml is missing or unreadable, or
        /// when UserSettings.xml can't be read or created; the earlier values then stay. A missing
        /// language file is not an error here (see LanguageFile.Open).
        /// </summary>
        public void Load(string outlookDefaultEmailAddressArmor)
        {
            var settings = new SettingsFile(SettingsFilePath);
            var userSettings = new UserSettingsFile(UserSettingsFilePath);
            var language = LanguageFile.Open(Path.Combine(AddinDirectoryPath, LanguageFile.LANGUAGES_FOLDER_NAME), CultureInfo.CurrentUICulture.Name);

            Settings = settings;
            UserSettings = userSettings;
            Language = language;
            OutlookDefaultEmailAddressArmor = outlookDefaultEmailAddressArmor;
            _isInstanceLoaded = true;
            LoggingUtil.LogDebug("Configuration loaded from '" + settings.FilePath + "', '" + userSettings.FilePath + "' and '" + language.FilePath + "'.");
        }

        /// <summary>
        /// False, with each fault logged, unless ReportingEmailAddress is a valid SMTP address and
        /// Token is set.
        /// </summary>
        public bool ValidateReportingEmailAddressAndToken()
        {
            bool isValid = true;
            string reportingEmailAddress = Settings.GetSetting("ReportingEmailAddress");
            if (string.IsNullOrWhiteSpace(reportingEmailAddress) || !ReporterRegEx.IsDataValid<EmailRegEx>(reportingEmailAddress))
            {
                LoggingUtil.LogError("The ReportingEmailAddress setting '" + reportingEmailAddress + "' is not a valid SMTP address. Exiting...");
                isValid = false;
            }
            if (string.IsNullOrWhiteSpace(Settings.GetSetting("Token")))
            {
                LoggingUtil.LogError("The Token setting is missing or empty. Exiting...");
                isValid = false;
            }
            return isValid;
        }

        #endregion Settings
    }
}
