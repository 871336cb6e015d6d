/*
 * Checks whether a string has the overall shape of an email address by matching it against one
 * anchored regular expression built from named pattern fragments, with IsMatch as the only public
 * entry point.
 */
using System.Text.RegularExpressions;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    public static class EmailRegularExpressionValidator
    {
        static string ONE_OR_MORE_CHARACTERS = "\\w+";
        static string optional_DASH_PLUS_SIGN_PERIOD_ONE_OR_MORE_CHARACTERS_repeated = "([-+.]\\w+)*";
        static string AT_SIGN = "@";
        static string optional_DASH_PERIOD_ONE_OR_MORE_CHARACTERS_repeated = "([-.]\\w+)*";
        static string PERIOD = "\\.";

        /// <summary>
        /// For example, a.b+c@x-y.co.uk matches as a, .b, +c, @, x, -y, the required period, co,
        /// .uk; a@b fails because no period follows the domain part.
        /// </summary>
        static string VALID_EMAIL_REGULAR_EXPRESSION = ONE_OR_MORE_CHARACTERS
                                                       + optional_DASH_PLUS_SIGN_PERIOD_ONE_OR_MORE_CHARACTERS_repeated
                                                       + AT_SIGN
                                                       + ONE_OR_MORE_CHARACTERS
                                                       + optional_DASH_PERIOD_ONE_OR_MORE_CHARACTERS_repeated
                                                       + PERIOD
                                                       + ONE_OR_MORE_CHARACTERS
                                                       + optional_DASH_PERIOD_ONE_OR_MORE_CHARACTERS_repeated;

        /// <summary>
        /// The ^ and $ anchors force the whole string to match, so any leading or trailing text is
        /// rejected.
        /// </summary>
        static Regex validEmailRegularExpression = new Regex("^" + VALID_EMAIL_REGULAR_EXPRESSION + "$");      

        public static bool IsMatch(string emailAddress)
        {
            return validEmailRegularExpression.IsMatch(emailAddress);
        }
    }
}
