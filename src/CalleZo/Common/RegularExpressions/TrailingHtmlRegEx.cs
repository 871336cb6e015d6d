/*
 * Case-insensitively matches text ending in '>' directly followed by '<' and a word, e.g.
 * "</b><span" ends with "><span".
 */
using System.Text.RegularExpressions;

namespace CalleZo.Common.RegularExpressions
{
    public class TrailingHtmlRegEx : ReporterRegEx
    {
        public TrailingHtmlRegEx(string dataToValidate)
            : base(dataToValidate)
        {
            // do nothing
        }

        public override Regex ValidatingExpression
        {
            get { return new Regex(@"><[\w]+$", RegexOptions.IgnoreCase); }
        }
    }
}
