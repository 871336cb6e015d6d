/*
 * Plain data holder for one email's subject, headers, parent folder, HTML and plain-text bodies,
 * and attachments.
 */
using CalleZo.Common;
using System.Collections.Generic;

namespace CalleZo.Redemption
{
    public class SuspiciousEmailInformation
    {
        public string Subject { get; set; }
        public string HeadersString { get; set; }
        public string ParentFolder { get; set; }
        public string HTMLBody { get; set; }
        public string PlainTextBody { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add attachments without a null check.
        /// </summary>
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
    }
}
