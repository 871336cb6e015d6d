using System;
using System.Collections.Generic;
namespace CalleZo.FenvaVioScenarioEmailProcessing.JSON
{
    /// <summary>
    /// Represents the 'Hashes' property of the Scenario's New Header's JSON.
    /// </summary>
    public class Hashes
    {
        /// <summary>
        /// Represents the 'Body' property of the Scenario's New Header's JSON.
        /// </summary>
        public string Body
        {
            get; set;
        }
        /// <summary>
        /// Represents the 'Attachments' property of the Scenario's New Header's JSON.
        /// </summary>
        public Dictionary<string, string> Attachments
        {
            get; set;
        }

        /// <summary>
        /// Converts the hashes to a string.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString()
        {
            // The text always has the form "Body = '...', <attachments part>", so a log line shows
            // whether Attachments was null, empty or filled.
            string sAttachments = string.Empty;
            if (Attachments == null)
            {
                sAttachments = "Attachments is null.";
            }
            else
            {
                if (Attachments.Count == 0)
                {
                    sAttachments = "Attachments is empty.";
                }
                else
                {
                    sAttachments = string.Format("Attachments (count = {0}) - ", Attachments.Count);

                    string delimiter = string.Empty;
                    // Attachments are listed in the dictionary's enumeration order, which is not
                    // guaranteed to follow the order in the JSON.
                    foreach (var item in Attachments)
                    {
                        // Keys and hash values are written as they are, so quotes inside a file
                        // name are not escaped in the log text.
                        sAttachments = sAttachments + delimiter + "[" + "file name = '" + item.Key + "', data = '" + item.Value + "']";
                        delimiter = ", ";
                    }
                }
            }

            return ("Body = '" + Body + "', " + sAttachments);
        }
    }
}
