using System.Text.RegularExpressions;

namespace CalleZo.Common.RegularExpressions
{
    /// <summary>
    /// Verified string boundaries.
    /// </summary>
    public class StartEndQuotesRegEx : ReporterRegEx
    {
        /// <summary>
        /// Verified string boundaries.
        /// </summary>
        /// <param name="dataToValidate"></param>
        public StartEndQuotesRegEx(string dataToValidate)
            : base(dataToValidate)
        {
            // do nothing
        }

        public override Regex ValidatingExpression
        {
            // Matches a double quote at the start or at the end of the input. Replacing with ""
            // turns "\"abc\"" into "abc" while leaving inner quotes alone.
            get { return new Regex("(^\"|\"$)+"); }
        }
    }
}
