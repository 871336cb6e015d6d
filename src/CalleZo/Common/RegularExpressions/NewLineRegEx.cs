/*
 * Matches runs of carriage returns and line feeds, so Replace<NewLineRegEx> turns each run, such
 * as "\r\n\r\n", into one replacement.
 */
using System.Text.RegularExpressions;

namespace CalleZo.Common.RegularExpressions
{
    public class NewLineRegEx : ReporterRegEx
    {
        public NewLineRegEx(string dataToValidate)
            : base(dataToValidate)
        {
            // do nothing
        }

        public override Regex ValidatingExpression
        {
            get { return new Regex("[\r\n]+"); }
        }
    }
}
