using CalleZo.Common;

namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section naming the reporter's version and the Outlook version it runs in.
    /// </summary>
    public class ReporterAgent
    {
        /// <param name="outlookVersion">The Outlook version, e.g. "16.0.0.5000".</param>
        public string GetSection(string outlookVersion)
        {
            return SectionHeading.Start("Reporter Agent").
                AppendLine("Reporter Version: " + ProductConstants.PRODUCT_VERSION_OUTLOOK).
                AppendLine("Outlook Version: " + outlookVersion).
                ToString();
        }
    }
}
