using System;
using System.Globalization;
using System.IO;
using CalleZo.Common.Logging.Constants;

namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// The user's UserSettings.xml in the product's AppData folder (root element
    /// &lt;UserSettings&gt;): registration values, counters, proxy and trace settings. A missing
    /// file is created with the default trace settings.
    /// </summary>
    public class UserSettingsFile : XmlSettingsFileBase
    {
        internal const string FILE_NAME = "UserSettings.xml";

        /// <summary>
        /// LoggingUtil's own default level: trace and event log take all messages.
        /// </summary>
        public const int DEFAULT_TRACE_LEVEL = UserConfiguredLogLevel.TRACE_AND_EVENT_ALL_LOG_LEVELS;

        /// <summary>
        /// Trace.txt is rotated at start-up once it reaches this many bytes.
        /// </summary>
        public const int DEFAULT_TRACE_FILE_MAX_SIZE = 1000000;

        internal UserSettingsFile(string filePath)
            : base(filePath, "UserSettings", false)
        {
            if (!File.Exists(filePath))
            {
                UpdateSetting(Settings.TraceLevel, DEFAULT_TRACE_LEVEL.ToString(CultureInfo.InvariantCulture), false);
                UpdateSetting(Settings.TraceFileMaxSize, DEFAULT_TRACE_FILE_MAX_SIZE.ToString(CultureInfo.InvariantCulture), true);
            }
        }

        /// <summary>
        /// The ProxyType setting, by name or number; missing or unreadable means None.
        /// </summary>
        public ProxyType ProxyType
        {
            get
            {
                ProxyType proxyType;
                return Enum.TryParse(GetSetting(Settings.ProxyType), true, out proxyType) ? proxyType : ProxyType.None;
            }
        }
    }
}
