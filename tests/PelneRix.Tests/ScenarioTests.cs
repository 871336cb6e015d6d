/*
 * Checks recognition, validation and check-in of training-scenario emails through
 * ScenarioProcessor and ScenarioCheckIn. Helpers build mail text with a legacy X-FenvaVio header,
 * a signed X-FenvaVio-Scenario header or neither. They parse it into an OutlookStandIn item and
 * construct the processor from its subject, sender, recipients and headers. One static RSA key
 * signs every new header, and its public half is written into the settings as ScenarioPublicKey
 * for the processor to verify against. Each test configures settings first, then builds the
 * processor and reads its results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using CalleZo.Common;
using CalleZo.ConfigurationManagement;
using CalleZo.FenvaVioScenarioEmailProcessing;
using CalleZo.FenvaVioScenarioEmailProcessing.JSON;
using CalleZo.IxteTro.Scenario;
using Newtonsoft.Json;
using Xunit;

namespace PelneRix.Tests
{
    /// <summary>
    /// Training-scenario emails from ScenarioProcessor on. ScenarioEmailProcessor first maps the item
    /// through Redemption (here: the same parts read from the Outlook stand-in item) and shows a WPF
    /// dialog after the check-in; both are followed through the code, not run.
    /// </summary>
    public class ScenarioTests
    {
        /// <summary>
        /// Data signs this subject and Mail uses it by default, so the two agree unless a test
        /// passes another subject or tampers after signing.
        /// </summary>
        private const string Subject = "Your parcel is waiting";
        private const string Sender = "desk@sim.example.org";

        /// <summary>
        /// Created once for the class; 181 turns its public half into the base64
        /// SubjectPublicKeyInfo the settings expect, ExportParameters(false) leaving out the
        /// private part.
        /// </summary>
        private static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(1024);

        private static readonly string PublicKey = Convert.ToBase64String(SubjectPublicKeyInfo(Key.ExportParameters(false)));

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReportedScenarioEmailIsCheckedInWithC1ToTheUriItsHeadersGive(bool legacyOnly)
        {
            using (var server = new CheckInServer())
            {
                // c1 starts at 2 so the check-in's increment to 3 shows both in the request query
                // and in the stored user setting.
                TestEnvironment.Configure(settings: new { ScenarioPublicKey = PublicKey }, userSettings: new { c1 = 2 });
                // The legacy header holds the whole URL in quotes, and server.Url already ends in
                // a slash. The new header instead names the server's host and port as the reporter
                // host name.
                string headers = legacyOnly
                    ? "X-FenvaVio: \"" + server.Url + "sim/r1\"\r\n"
                    : Header(Data(new Uri(server.Url).Authority));
                ScenarioProcessor processor = Processor(Mail(headers));

                IsScenarioEmailResult recognised = processor.IsScenarioEmail();
                Assert.True(recognised.IsScenarioEmail);
                Assert.True(processor.ValidateScenarioEmail().IsValidScenario);
                // The URI as ProcessAsPossibleScenarioEmail builds it.
                Uri uri = recognised.ContainsOnlyLegacyHeaders
                    ? new Uri(processor.LegacyFenvaVioHeaderUri)
                    : new Uri(processor.SimulatorURL + "/email");
                Assert.Equal(StatusCode.Success, new ScenarioCheckIn(uri).DoCheckIn(true).StatusCode);

                Uri request = Assert.Single(server.Requests);
                // For the new header the path is the tracking ID from Data followed by /email.
                Assert.Equal(legacyOnly ? "/sim/r1" : "/t-77/email", request.AbsolutePath);
                Assert.StartsWith("?c1=3&", request.Query);
                Assert.Equal(3, ConfigurationManager.Instance.UserSettings.GetSettingAsInt(Settings.c1, 0));
            }
        }

        /// <summary>
        /// failedCheck is the start of the expected error message, null when the scenario is valid;
        /// only plain lacks every scenario header.
        /// </summary>
        [Theory]
        [InlineData("legacy", true, true, null)]
        [InlineData("legacy ftp", true, true, "Legacy header")]
        [InlineData("legacy and signed", true, false, null)]
        [InlineData("signed", true, false, null)]
        [InlineData("expired", true, false, "Expiration")]
        [InlineData("tampered", true, false, "Signature")]
        [InlineData("other subject", true, false, null)]
        [InlineData("other subject, Subject checked", true, false, "Subject")]
        [InlineData("other subject, all checked", true, false, "Subject")]
        [InlineData("plain", false, false, "No scenario header")]
        public void ScenarioEmailsAreRecognisedAndValidated(string kind, bool scenario, bool onlyLegacy, string failedCheck)
        {
            // Underscores in property names become nested elements, so HeaderValidations_Subject
            // sets Subject inside HeaderValidations.
            TestEnvironment.Configure(settings: new
            {
                ScenarioPublicKey = PublicKey,
                HeaderValidations_Subject = kind.EndsWith("Subject checked"),
                ValidateAllHeaders = kind.EndsWith("all checked"),
            });
            // Every kind starting with legacy, legacy and signed included, gets the legacy header;
            // only legacy ftp uses the ftp scheme, which validation rejects.
            string headers = kind.StartsWith("legacy") ? "X-FenvaVio: " + (kind == "legacy ftp" ? "ftp" : "http") + "://sim.example.org/r/1\r\n" : "";
            // All kinds but legacy, legacy ftp and plain get the signed header, so legacy and
            // signed carries both; expired signs an expiry one minute in the past.
            if (kind != "legacy" && kind != "legacy ftp" && kind != "plain")
            {
                // Tampered: the subject is changed after signing.
                headers += Header(Data(expiresInMinutes: kind == "expired" ? -1 : 60), kind == "tampered" ? d => d.Subject += "!" : (Action<JsonNewHeaderData>)null);
            }
            ScenarioProcessor processor = Processor(Mail(headers, kind.StartsWith("other subject") ? "Another subject" : Subject));

            IsScenarioEmailResult recognised = processor.IsScenarioEmail();
            ScenarioValidationResult validation = processor.ValidateScenarioEmail();

            // A failed check is not a failure status: both results stay OK and the outcome shows
            // in IsValidScenario and ErrorMessage.
            Assert.Equal(StatusCode.OK, recognised.StatusCode);
            Assert.Equal(scenario, recognised.IsScenarioEmail);
            Assert.Equal(onlyLegacy, recognised.ContainsOnlyLegacyHeaders);
            Assert.Equal(StatusCode.OK, validation.StatusCode);
            Assert.Equal(failedCheck == null, validation.IsValidScenario);
            // For valid cases both sides fall back to the empty string, which every string starts
            // with.
            Assert.StartsWith(failedCheck ?? "", validation.ErrorMessage ?? "");
            if (scenario && !onlyLegacy)
            {
                // The simulator URL is built from the signed reporter schema, host name and
                // tracking ID.
                Assert.Equal("http://sim.example.org/t-77", processor.SimulatorURL);
            }
        }

        /// <summary>
        /// The mail always comes from the Sender constant to the test user; cases vary the signed
        /// From and To, whether the alternative sender format exists and which part is unreadable.
        /// </summary>
        [Theory]
        [InlineData("DESK@sim.example.org", "Test User <user@example.com>", false, null, null)]
        [InlineData("\"PARCEL DESK\" <desk@sim.example.org>", "user@example.com", true, null, null)]
        [InlineData("\"PARCEL DESK\" <desk@sim.example.org>", "user@example.com", false, null, "Sender")]
        [InlineData("other@sim.example.org", "user@example.com", true, null, "Sender")]
        [InlineData(Sender, "user@example.com", false, "Sender", "Sender")]
        [InlineData(Sender, "user@example.com; other@example.com", false, null, "Recipient")]
        [InlineData(Sender, "", false, null, "Recipient")]
        [InlineData(Sender, "user@example.com", false, "Recipient", "Recipient")]
        public void SenderAndRecipientMustAgreeWhenTheSettingsAsk(string from, string to, bool hiddenSettings, string unreadablePart, string failedCheck)
        {
            // The file is deleted in finally so no later test sees the alternative format;
            // File.Delete does not throw when it was never written.
            string hiddenSettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HiddenSettings.xml");
            try
            {
                if (hiddenSettings)
                {
                    // One alternative sender format: "NAME IN UPPER CASE" <address in lower case>.
                    File.WriteAllText(hiddenSettingsPath,
                        "<HiddenSettings><SenderHeaderValidationOptions><Option><UseName>1</UseName><CharacterToPutAroundName>\"</CharacterToPutAroundName>" +
                        "<NameCasing>1</NameCasing><UseEmail>1</UseEmail><CharacterToStartEmail>&lt;</CharacterToStartEmail>" +
                        "<CharacterToEndEmail>&gt;</CharacterToEndEmail><EmailCasing>2</EmailCasing></Option></SenderHeaderValidationOptions></HiddenSettings>");
                }
                TestEnvironment.Configure(settings: new { ScenarioPublicKey = PublicKey, HeaderValidations_Sender = true, HeaderValidations_Recipient = true });
                var unreadable = new InvalidOperationException("not readable");
                // Only the part named by unreadablePart receives the exception; the other argument
                // stays null.
                ScenarioProcessor processor = Processor(Mail(Header(Data(from: from, to: to))),
                    unreadablePart == "Sender" ? unreadable : null, unreadablePart == "Recipient" ? unreadable : null);

                Assert.True(processor.IsScenarioEmail().IsScenarioEmail);
                ScenarioValidationResult validation = processor.ValidateScenarioEmail();

                Assert.Equal(failedCheck == null, validation.IsValidScenario);
                Assert.StartsWith(failedCheck ?? "", validation.ErrorMessage ?? "");
            }
            finally
            {
                File.Delete(hiddenSettingsPath);
            }
        }

        [Fact]
        public void UnreadableHeadersAndAMissingPublicKeyGiveFailure()
        {
            // A null value removes ScenarioPublicKey from the settings, which the last block
            // depends on.
            TestEnvironment.Configure(settings: new { ScenarioPublicKey = (string)null });

            // A header value that is not base64 gives a Failure status with a FormatException, not
            // a plain not-a-scenario result.
            IsScenarioEmailResult notBase64 = Processor(Mail("X-FenvaVio-Scenario: %%not base64%%\r\n")).IsScenarioEmail();
            Assert.Equal(StatusCode.Failure, notBase64.StatusCode);
            Assert.IsType<FormatException>(notBase64.Exception);

            IsScenarioEmailResult noHeaders = new ScenarioProcessor(Subject, null, null, null, null, null, null).IsScenarioEmail();
            Assert.Equal(StatusCode.Failure, noHeaders.StatusCode);
            Assert.NotNull(noHeaders.Exception);

            // A well-formed signed header is still recognised without the key, but validation
            // fails with InvalidOperationException.
            ScenarioProcessor processor = Processor(Mail(Header(Data())));
            Assert.True(processor.IsScenarioEmail().IsScenarioEmail);
            ScenarioValidationResult validation = processor.ValidateScenarioEmail();
            Assert.Equal(StatusCode.Failure, validation.StatusCode);
            Assert.False(validation.IsValidScenario);
            Assert.IsType<InvalidOperationException>(validation.Exception);
        }

        #region Helpers

        /// <summary>
        /// The scenario headers go between Subject and Date, and a blank line separates the headers
        /// from the one-line body.
        /// </summary>
        private static OutlookStandIn.Item Mail(string scenarioHeaders, string subject = Subject) =>
            OutlookStandIn.MailFile.Parse("From: Parcel Desk <" + Sender + ">\r\nTo: Test User <" + TestEnvironment.UserAddress + ">\r\nSubject: " + subject +
                                          "\r\n" + scenarioHeaders + "Date: Mon, 3 Mar 2025 10:00:00 +0000\r\n\r\nCollect it today.\r\n");

        /// <summary>
        /// The processor as ScenarioEmailProcessor creates it from what the mapper reads: the subject
        /// and internet headers by MAPI tag, the sender's SMTP address and name, the recipients' addresses.
        /// </summary>
        private static ScenarioProcessor Processor(OutlookStandIn.Item item, Exception senderException = null, Exception recipientsException = null) =>
            new ScenarioProcessor((string)item.PropertyAccessor.GetProp(0x0037001F),
                                  new EmailAddress { Address = item.Sender.SmtpAddress, DisplayName = item.Sender.Name },
                                  item.RecipientList.List.Select(r => r.Address).ToList(),
                                  (string)item.PropertyAccessor.GetProp(0x007D001F),
                                  null, senderException, recipientsException);

        /// <summary>
        /// Defaults pass every check against Mail; Expiration is UTC written without a zone, and a
        /// negative expiresInMinutes puts it in the past.
        /// </summary>
        private static JsonNewHeaderData Data(string host = "sim.example.org", int expiresInMinutes = 60, string from = Sender, string to = "Test User <user@example.com>") =>
            new JsonNewHeaderData
            {
                To = to,
                From = from,
                Subject = Subject,
                Expiration = DateTime.UtcNow.AddMinutes(expiresInMinutes).ToString("yyyy-MM-ddTHH:mm:ss"),
                Reporter = new ReporterData { Schema = "http", HostName = host, TrackingID = "t-77" },
                Hashes = new Hashes { Body = "b0dy", Attachments = new Dictionary<string, string> { ["z.pdf"] = "h2", ["a.txt"] = "h1" } },
            };

        /// <summary>
        /// The new header as a simulation system writes it: signed as ScenarioProcessor's header comment
        /// states, JSON in base64, folded at 76 characters.
        /// </summary>
        private static string Header(JsonNewHeaderData d, Action<JsonNewHeaderData> afterSigning = null)
        {
            // The signed text joins the fields with newlines and ends with the attachment hashes
            // as name=hash in name order, so a.txt comes before z.pdf although the dictionary
            // lists z.pdf first.
            string signed = string.Join("\n", d.To, d.From, d.Subject, d.Expiration, d.Reporter.Schema, d.Reporter.HostName, d.Reporter.TrackingID,
                                        d.Hashes.Body, "a.txt=h1", "z.pdf=h2");
            // The signature goes into Signatures.Key before serializing, so it travels inside the
            // same base64 JSON.
            d.Signatures = new Signatures { Key = Convert.ToBase64String(Key.SignData(Encoding.UTF8.GetBytes(signed), "SHA512")) };
            // Changes made here come after signing, so the signature no longer matches the data.
            afterSigning?.Invoke(d);
            string value = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(d)));
            // Each full run of 76 characters gets a CRLF and tab after it, folding the header;
            // TrimEnd drops the trailing fold when the length is a multiple of 76. For example,
            // 200 characters become lines of 76, 76 and 48.
            return "X-FenvaVio-Scenario: " + Regex.Replace(value, ".{76}", "$0\r\n\t").TrimEnd() + "\r\n";
        }

        /// <summary>
        /// DER SubjectPublicKeyInfo of an RSA public key (net48 has no exporter).
        /// </summary>
        private static byte[] SubjectPublicKeyInfo(RSAParameters key)
        {
            byte[] rsaOid = { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 };
            // The RSAPublicKey structure: a SEQUENCE (0x30) of two INTEGERs (0x02), modulus then
            // exponent.
            byte[] rsaPublicKey = Der(0x30, Der(0x02, Unsigned(key.Modulus)), Der(0x02, Unsigned(key.Exponent)));
            // The outer SEQUENCE holds the algorithm identifier (the OID, tag 0x06, plus a NULL,
            // 05 00) and a BIT STRING (0x03) whose leading 0 byte says no bits are unused.
            return Der(0x30, Der(0x30, Der(0x06, rsaOid), new byte[] { 0x05, 0x00 }), Der(0x03, new byte[] { 0 }, rsaPublicKey));
        }

        /// <summary>
        /// DER INTEGERs are two's complement, so a first byte of 0x80 or more would read as
        /// negative; a zero byte is prepended. A 1024-bit modulus is 128 bytes with its top bit
        /// set, so it becomes 129.
        /// </summary>
        private static byte[] Unsigned(byte[] value) => value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value;

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(p => p).ToArray();
            int n = content.Length;
            // Lengths below 128 use one byte, otherwise 0x81 plus one byte or 0x82 plus two
            // big-endian bytes; the 129-byte modulus gets 0x81 0x81.
            byte[] length = n < 0x80 ? new[] { (byte)n } : n < 0x100 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        #endregion Helpers
    }
}
