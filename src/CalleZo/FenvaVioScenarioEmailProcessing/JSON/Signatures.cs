namespace CalleZo.FenvaVioScenarioEmailProcessing.JSON
{
    /// <summary>
    /// Represents the 'Signatures' property of the Scenario's New Header's JSON.
    /// </summary>
    public class Signatures
    {
        /// <summary>
        /// Represents the 'Key' property of the Scenario's New Header's JSON.
        /// </summary>
        public string Key
        {
            // Like the other header values, this is kept exactly as read from the JSON, with no
            // decoding or checking here.
            get; set;
        }
        /// <summary>
        /// Converts the signatures to a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return ("Key = '" + Key + "'");
        }
    }
}
