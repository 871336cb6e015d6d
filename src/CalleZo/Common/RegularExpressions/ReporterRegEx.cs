using System;
using System.Text.RegularExpressions;

namespace CalleZo.Common.RegularExpressions
{
    /// <summary>
    /// Base for the pattern wrappers. Each subclass supplies ValidatingExpression and needs a
    /// public constructor that takes a single string, because the static helpers create instances
    /// through Activator.
    /// </summary>
    public abstract class ReporterRegEx
    {
        private string DataToValidate { get; set; }

        public ReporterRegEx(string dataToValidate)
        {
            // Null input is rejected up front, so the static helpers throw when given null.
            if (dataToValidate == null) throw new ArgumentNullException("dataToValidate");

            DataToValidate = dataToValidate;
        }

        /// <summary>
        /// Verifies DataToValidate against the regular expression.
        /// true - input string matches the regular expression.
        /// false - input string does not match the regular expression.
        /// </summary>
        public bool IsMatch
        {
            // Each access goes through ValidatingExpression, which in the shown subclasses builds
            // a new Regex every time.
            get { return ValidatingExpression.IsMatch(DataToValidate); }
        }

        /// <summary>
        /// Gets an enumeration of all successful matches starting from DataToValidate (one to the right, searching left).
        /// </summary>
        public MatchCollection Matches
        {
            get { return ValidatingExpression.Matches(DataToValidate); }
        }

        /// <summary>
        /// Gets a successful match starting from DataToValidate (one to the right, searching left).
        /// </summary>
        public Match Match
        {
            get { return ValidatingExpression.Match(DataToValidate); }
        }

        /// <summary>
        /// Verifies DataToValidate against the regular express embedded within the ReporterRegEx instance
        /// to validate the DataToValidate input string (matches the regular expression).
        /// </summary>
        /// <typeparam name="T">Reporter RegEx type to instantiate - e.g. AtEdgeOfStringRegEx</typeparam>
        /// <param name="dataToValidate">Input string to verify against the regular expression</param>
        /// <returns>true - input string matches (validates).  false - input string does not match.</returns>
        public static bool IsDataValid<T> (string dataToValidate) where T : ReporterRegEx
        {
            // Activator.CreateInstance wraps constructor failures, so a null argument surfaces as
            // TargetInvocationException rather than ArgumentNullException. A missing string
            // constructor throws MissingMethodException.
            return ((T)Activator.CreateInstance(typeof(T), dataToValidate)).IsMatch;
        }

        /// <summary>
        /// Verifies DataToValidate against the regular expression embedded within the ReporterRegEx instance
        /// to validate the DataToValidate input string (matches the regular expression).
        /// </summary>
        /// <typeparam name="T">Reporter RegEx type to instantiate - e.g. AtEdgeOfStringRegEx</typeparam>
        /// <param name="dataToValidate">Input string to verify against the regular expression</param>
        /// <returns>A MatchCollection containing an enumeration of all successful matches.</returns>
        public static MatchCollection GetMatches<T>(string inputData) where T : ReporterRegEx
        {
            return ((T)Activator.CreateInstance(typeof(T), inputData)).Matches;
        }

        /// <summary>
        /// Verifies DataToValidate against the regular expression embedded within the ReporterRegEx instance
        /// to validate the DataToValidate input string (matches the regular expression).
        /// </summary>
        /// <typeparam name="T">Reporter RegEx type to instantiate - e.g. AtEdgeOfStringRegEx</typeparam>
        /// <param name="dataToValidate">Input string to verify against the regular expression</param>
        /// <param name="replacement">Replacement for string matched.</param>
        /// <returns>A new string that is identical to the input string, except that the replacement string takes the place of each matched string.</returns>
        public static string Replace<T>(string inputData, string replacement) where T : ReporterRegEx
        {
            // The instance is created only to reach its pattern. The replacement runs on inputData
            // directly, which is the same text the constructor stored.
            return ((T)Activator.CreateInstance(typeof(T), inputData)).ValidatingExpression.Replace(inputData, replacement);
        }

        public abstract Regex ValidatingExpression { get; }
    }
}
