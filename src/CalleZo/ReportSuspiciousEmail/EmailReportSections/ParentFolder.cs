namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section naming the folder the email was reported from.
    /// </summary>
    public class ParentFolder
    {
        /// <returns>The section, or an empty string when the folder is unknown.</returns>
        public string GetSection(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return string.Empty;
            }

            return SectionHeading.Start("Parent Folder").AppendLine(folderName).ToString();
        }
    }
}
