using System.Collections.Generic;
using CalleZo.Common;
using CalleZo.Cryptography;

namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section with the name, size and hashes of each attachment.
    /// </summary>
    public class Attachments
    {
        /// <summary>
        /// Attachments are separated by a blank line; an attachment without content counts as 0
        /// bytes.
        /// </summary>
        /// <returns>The section, or an empty string when there are no attachments.</returns>
        public string GetSection(List<Attachment> attachments)
        {
            if (attachments == null || attachments.Count == 0)
            {
                return string.Empty;
            }

            var section = SectionHeading.Start("Attachments");
            for (int i = 0; i < attachments.Count; i++)
            {
                var attachment = attachments[i];
                byte[] content = attachment.MimeContent ?? new byte[0];
                if (i > 0)
                {
                    section.AppendLine();
                }

                section.AppendLine("Name: " + attachment.Name).
                    AppendLine("Size: " + content.Length + " bytes").
                    AppendLine("MD5: " + TalvivioCryptography.GetHashMd5(content)).
                    AppendLine("SHA-1: " + TalvivioCryptography.GetHashSha1(content)).
                    AppendLine("SHA-256: " + TalvivioCryptography.GetHashSha256(content));
            }

            return section.ToString();
        }
    }
}
