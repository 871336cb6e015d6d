using System.Collections.Generic;
using CalleZo.ConfigurationManagement;

namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section with the user's comments and the dialog's checkboxes.
    /// </summary>
    public class UserInput
    {
        /// <summary>
        /// Selection n (0-based) belongs to the language file's checkbox n + 1. Checkboxes without
        /// a label were not shown and are left out.
        /// </summary>
        /// <returns>The section, or an empty string when there is nothing to report.</returns>
        public string GetSection(string comments, List<bool> selections)
        {
            var section = SectionHeading.Start("User Input");
            bool hasContent = false;

            if (!string.IsNullOrWhiteSpace(comments))
            {
                section.AppendLine("Comments: " + comments);
                hasContent = true;
            }

            for (int i = 0; selections != null && i < selections.Count; i++)
            {
                string checkboxText = ConfigurationManager.Instance.Language.GetCheckboxText(i + 1);
                if (string.IsNullOrWhiteSpace(checkboxText))
                {
                    continue;
                }

                // Example: "[X] I did not expect this email" or "[ ] It asks for my password".
                section.AppendLine((selections[i] ? "[X] " : "[ ] ") + checkboxText);
                hasContent = true;
            }

            return hasContent ? section.ToString() : string.Empty;
        }
    }
}
