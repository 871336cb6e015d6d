using System.Text.RegularExpressions;

namespace CalleZo.Common.RegularExpressions
{
    public class EmailRegEx : ReporterRegEx
    {
        public EmailRegEx(string dataToValidate)
            : base(dataToValidate)
        {
            // do nothing
        }

        public override Regex ValidatingExpression
        {
            // The whole text must be one SMTP address: a local part, "@", and a dotted domain.
            get { return new Regex(@"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~.-]+@[A-Za-z0-9-]+(\.[A-Za-z0-9-]+)+$"); }
        }
    }
}
