using CalleZo.Common;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    /// <summary>
    /// This class is essentially a data structure that contains an indication of whether or not an email
    /// has one of the new scenario headers.
    /// </summary>
    class ContainsNewScenarioHeaderResult : StatusResult
    {
        /// <summary>
        /// True when the email carries at least one of the new scenario headers; false when it has
        /// none of them.
        /// </summary>
        public bool ContainsNewScenarioHeader { get; set; }
    }
}
