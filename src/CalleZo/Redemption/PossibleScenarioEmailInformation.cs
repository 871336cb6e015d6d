/*
 * Result of the possible-scenario mapper: recipient addresses, sender, subject and headers, plus
 * one exception slot per header section, set when reading that section failed.
 */
using CalleZo.Common;
using System;
using System.Collections.Generic;

namespace CalleZo.Redemption
{
    public class PossibleScenarioEmailInformation
    {
        public List<string> RecipientEmailAddresses { get; set; } = new List<string>();

        public EmailAddress Sender { get; set; } = new EmailAddress();

        public string Subject { get; set; }

        public string HeadersString { get; set; }

        public Exception EmailHeaderSubjectException { get; set; }

        public Exception EmailHeaderSenderException { get; set; }

        public Exception EmailHeaderRecipientsException { get; set; }
    }
}
