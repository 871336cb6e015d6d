using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace CalleZo.ReportSuspiciousEmail.EmailReportSections
{
    /// <summary>
    /// Report section listing the distinct URLs found in the email.
    /// </summary>
    public class URLSummary
    {
        /// <summary>
        /// A scheme followed by everything up to whitespace, a quote or a tag bracket, so the quotes
        /// and markup around an HTML link (e.g. the "\"><div" in "href=\"http://a.example/x\"><div")
        /// and line breaks are never part of a match.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(@"\b(?:https?|ftp)://[^\s<>""']+", RegexOptions.IgnoreCase);

        /// <summary>
        /// URLs are listed one per line, in order of first appearance (HTML body, plain text body,
        /// subject); the HTML body is entity-decoded first so "&amp;amp;" reads as "&amp;".
        /// </summary>
        /// <returns>The section, or an empty string when no URL was found.</returns>
        public string GetSection(string htmlBody, string plainTextBody, string subject)
        {
            var urls = new List<string>();

            foreach (string text in new[] { WebUtility.HtmlDecode(htmlBody ?? ""), plainTextBody, subject })
            {
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }

                foreach (Match match in UrlRegex.Matches(text))
                {
                    // Sentence punctuation after a URL in text is not part of it.
                    string url = match.Value.TrimEnd('.', ',', ';', ':', '!', '?');

                    if (url.Length > 0 && !urls.Contains(url))
                    {
                        urls.Add(url);
                    }
                }
            }

            if (urls.Count == 0)
            {
                return string.Empty;
            }

            var section = SectionHeading.Start("URL Summary");
            urls.ForEach(url => section.AppendLine(url));
            return section.ToString();
        }
    }
}
