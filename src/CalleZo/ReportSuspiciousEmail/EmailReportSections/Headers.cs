namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section with the reported email's internet headers.
    /// </summary>
    public class Headers
    {
        /// <returns>The section, or an empty string when there are no headers.</returns>
        public string GetSection(string headersString)
        {
            if (string.IsNullOrWhiteSpace(headersString))
            {
                return string.Empty;
            }

            return SectionHeading.Start("Headers").AppendLine(headersString.TrimEnd()).ToString();
        }
    }
}
