using CalleZo.Common;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    /// <summary>
    /// This class is essentially a data structure that contains an indication of whether or not an email
    /// is one of our scenario emails, plus an indication of whether or not the email is based on
    /// the legacy scenario-processing approach.
    /// </summary>
    public class IsScenarioEmailResult : StatusResult
    {
        /// <summary>
        /// Indicates whether or not the email is one of our scenario emails.
        /// </summary>
        public bool IsScenarioEmail { get; set; }
        
        
        /// <summary>
        /// Indicates whether or not the email is based on the legacy scenario-processing approach.
        /// </summary>
        public bool ContainsOnlyLegacyHeaders { get; set; }
    }
}
