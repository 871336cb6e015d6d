using System;

namespace CalleZo.ConfigurationManagement
{
    /// <summary>
    /// The customer's Settings.xml beside the add-in assembly (root element &lt;Settings&gt;). It
    /// must exist; the add-in only reads it.
    /// </summary>
    public class SettingsFile : XmlSettingsFileBase
    {
        internal const string FILE_NAME = "Settings.xml";

        internal SettingsFile(string filePath)
            : base(filePath, "Settings", true)
        {
        }

        /// <summary>
        /// The PostReportingAction setting, by name or number; missing or unreadable means None.
        /// </summary>
        public PostReportingAction PostReportingAction
        {
            get
            {
                PostReportingAction action;
                return Enum.TryParse(GetSetting(Settings.PostReportingAction), true, out action) ? action : PostReportingAction.None;
            }
        }
    }
}
