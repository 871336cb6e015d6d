using System.Linq;
using CalleZo.Common;
using CalleZo.ConfigurationManagement;
using CalleZo.WebProxyProcessing;

namespace CalleZo.FenvaVioScenarioEmailProcessing.JSON
{
    /// <summary>
    /// Represents a scenario email body's JSON data.as it relates to the
    /// 'New Header'.
    /// </summary>
    public class JsonNewHeaderData
    {
        /// <summary>
        /// Deserializes 'jsonDataString', containing the scenario email text's
        /// JSON data portion, to a class object.
        /// </summary>
        /// <param name="jsonDataString">The JSON data to deserialize.</param>
        /// <returns>The deserialized class.</returns>
        public static JsonNewHeaderData GetJsonNewHeaderData(string jsonDataString)
        {
            // Properties are matched by name when the JSON text is read into this object. A member
            // missing from the JSON stays null, so every nested object can be null after reading.
            return (JsonWrapper.DeserializeObject<JsonNewHeaderData>(jsonDataString));
        }

        /// <summary>
        /// Represents the 'to' property of the scenario email's 'New Header'.
        /// </summary>
        public string To
        {
            get; set;
        }

        /// <summary>
        /// The 'from' property of the scenario email's 'New Header'.
        /// </summary>
        public string From
        {
            get; set;
        }

        /// <summary>
        /// Represents the 'subject' property of the scenario email's 'New Header'.
        /// </summary>
        public string Subject
        {
            get; set;
        }

        /// <summary>
        /// Represents the 'reporter' property of the scenario email's 'New Header'.
        /// </summary>
        public ReporterData Reporter
        {
            get; set;
        }

        /// <summary>
        /// Represents the 'signatures' property of the scenario email's 'New Header'.
        /// </summary>
        public Signatures Signatures
        {
            get; set;
        }

        /// <summary>
        /// Represents the 'expiration' property of the scenario email's 'New Header'.
        /// </summary>
        public string Expiration
        {
            get; set;
        }

        /// <summary>
        /// Represents the 'hashes' property of the scenario email's 'New Header'.
        /// </summary>
        public Hashes Hashes
        {
            get; set;
        }

        /// <summary>
        /// Converts the JsonNewHeaderData object to a string representation.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // Each nested object is checked for null first, so logging a partly filled header
            // never throws and states which member was missing.
            string sReporter = string.Empty;
            if (Reporter == null)
            {
                sReporter = "Reporter is null";
            }
            else
            {
                sReporter = "Reporter = '" + Reporter.ToString() + "'";
            }

            string sSignatures = string.Empty;
            if (Signatures == null)
            {
                sSignatures = "Signatures is null";
            }
            else
            {
                sSignatures = "Signatures = '" + Signatures.ToString() + "'";
            }

            string sHashes = string.Empty;
            if (Hashes == null)
            {
                sHashes = "Hashes is null";
            }
            else
            {
                sHashes = "Hashes = '" + Hashes.ToString() + "'";
            }

            // Top-level strings are written without quotes, so a null or empty value shows up as
            // nothing after the '='.
            return ("To = " + To + ", From = " + From + ", Subject = " + Subject +
                ", Expiration = " + Expiration + ", " + sReporter + ", " + sSignatures + ", " + sHashes);
        }
    }
}
