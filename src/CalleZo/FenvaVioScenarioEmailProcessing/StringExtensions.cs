using System;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    /// <summary>
    /// Provides extensions to objects of the String class.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replace all occurrences of <any> 'oldValues' from the string, with <newValue>,
        /// </summary>
        /// <param name="s">The string to called the method from.</param>
        /// <param name="oldValues">An array of strings to test the input string against.</param>
        /// <param name="newValue">The replacement string to replace any matches with.</param>
        /// <returns>The updated string with any matches replaced, otherwise this input string.</returns>
        public static string ReplaceAny(this string s, string[] oldValues, string newValue)
        {
            // The copy leaves the caller's string untouched, and a null 's' fails here before any
            // replacement is tried.
            string result = s.Copy();
            // Replacements run in array order, so text produced by an earlier value can be matched
            // by a later one; for example, with "ab" and "bc" both mapped to "b", "abc" becomes
            // "bc" and then "b".
            foreach (var oldValue in oldValues)
            {
                // String.Replace throws on a null or empty old value, so each entry in 'oldValues'
                // must be non-empty.
                result = result.Replace(oldValue, newValue);
            }

            return result;
        }

        private static string Copy(this string s)
        {
            return (string.Copy(s));
        }
    }
}
