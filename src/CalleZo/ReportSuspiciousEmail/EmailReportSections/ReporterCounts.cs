using CalleZo.ConfigurationManagement;

namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section with the user's c1 and c2 counters from UserSettings.
    /// </summary>
    public class ReporterCounts
    {
        /// <summary>
        /// A counter that was never stored is reported as 0.
        /// </summary>
        public string GetSection()
        {
            var userSettings = ConfigurationManager.Instance.UserSettings;

            return SectionHeading.Start("Reporter Counts").
                AppendLine("c1: " + userSettings.GetSetting(Settings.c1, "0")).
                AppendLine("c2: " + userSettings.GetSetting(Settings.c2, "0")).
                ToString();
        }
    }
}
