using System.Text;

namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Starts every report section with the same heading line, e.g. "===== Headers =====".
    /// </summary>
    internal static class SectionHeading
    {
        internal static StringBuilder Start(string title)
        {
            return new StringBuilder().AppendLine("===== " + title + " =====");
        }
    }
}
