using System;

namespace CalleZo.FenvaVioScenarioEmailProcessing.JSON
{
    /// <summary>
    /// Represents the 'Reporter' property of the Scenario's New Header's JSON.
    /// </summary>
    public class ReporterData
    {
        /// <summary>
        /// Represents the 'Schema' property of the Scenario's New Header's JSON.
        /// </summary>
        public string Schema
        {
            get; set;
        }
        /// <summary>
        /// Represents the 'HostName' property of the Scenario's New Header's JSON.
        /// </summary>
        public string HostName
        {
            get; set;
        }
        /// <summary>
        /// Represents the 'TrackingID' property of the Scenario's New Header's JSON.
        /// </summary>
        public string TrackingID
        {
            get; set;
        }

        /// <summary>
        /// Converts the reporter to a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            return ("Schema = '" + Schema + "', HostName = '" + HostName + "', TrackingID = '" + TrackingID + "'");
        }

        /// <summary>
        /// Converts the reporter object to a URI.
        /// </summary>
        /// <returns>The URI.</returns>
        public Uri ToUri()
        {
            return new Uri(Schema + "://" + HostName + "/" + TrackingID);
        }
    }
}
