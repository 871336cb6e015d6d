namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// Names of settings in Settings.xml and UserSettings.xml.
    /// </summary>
    public static class Settings
    {
        #region Settings.xml

        public const string CheckInURL = "CheckInURL";

        /// <summary>
        /// Hours between interval check-ins; 0 means always, negative never.
        /// </summary>
        public const string CheckInInterval = "CheckInInterval";

        public const string PostReportingAction = "PostReportingAction";

        /// <summary>
        /// The customer's CustomerConfiguredLogType, by name or number.
        /// </summary>
        public const string LogType = "LogType";

        #endregion Settings.xml

        #region UserSettings.xml

        public const string Armor = "Armor";

        public const string Serial = "Serial";

        public const string RegDate = "RegDate";

        public const string RegVersion = "RegVersion";

        public const string LastCheckInTime = "LastCheckInTime";

        /// <summary>
        /// Count of scenario emails reported.
        /// </summary>
        public const string c1 = "c1";

        /// <summary>
        /// Count of suspicious emails reported.
        /// </summary>
        public const string c2 = "c2";

        public const string ProxyType = "ProxyType";

        /// <summary>
        /// -1, 0, 9 or 10; see UserConfiguredLogLevel.
        /// </summary>
        public const string TraceLevel = "TraceLevel";

        /// <summary>
        /// Size in bytes at which Trace.txt is rotated.
        /// </summary>
        public const string TraceFileMaxSize = "TraceFileMaxSize";

        #endregion UserSettings.xml
    }
}
