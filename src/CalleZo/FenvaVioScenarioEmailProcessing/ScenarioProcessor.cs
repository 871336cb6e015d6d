/*
 * Headers: "X-FenvaVio: <http(s) URI to check in to>" (legacy) and "X-FenvaVio-Scenario: <base64 of UTF-8
 * JSON>" (new). Signatures.Key: base64 RSA PKCS#1 v1.5 SHA-512 signature over GetSignedText, checked with
 * the ScenarioPublicKey setting. Expiration: ISO 8601, UTC when it has no offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using CalleZo.Common;
using CalleZo.Common.Logging;
using CalleZo.Common.RegularExpressions;
using CalleZo.ConfigurationManagement;
using CalleZo.Cryptography;
using CalleZo.FenvaVioScenarioEmailProcessing.JSON;

namespace CalleZo.FenvaVioScenarioEmailProcessing
{
    /// <summary>
    /// Decides whether an email is a scenario email and whether its scenario headers are valid.
    /// IsScenarioEmail must run before ValidateScenarioEmail, LegacyFenvaVioHeaderUri and SimulatorURL.
    /// </summary>
    public class ScenarioProcessor
    {
        #region Declarations
        internal const string LEGACY_SCENARIO_HEADER = "X-FenvaVio";
        internal const string NEW_SCENARIO_HEADER = "X-FenvaVio-Scenario";

        /// <summary>
        /// Holds the base64 DER SubjectPublicKeyInfo that RSAProcessing reads.
        /// </summary>
        internal const string SCENARIO_PUBLIC_KEY_SETTING = "ScenarioPublicKey";

        private static readonly string[] WHITESPACE = { " ", "\t", "\r", "\n" };

        private readonly string _subject;
        private readonly EmailAddress _sender;
        private readonly List<string> _recipientEmailAddresses;
        private readonly string _headersString;
        private readonly Exception _subjectException;
        private readonly Exception _senderException;
        private readonly Exception _recipientsException;

        private JsonNewHeaderData _newHeaderData;   // null without a new header or before IsScenarioEmail
        #endregion Declarations

        #region Constructor
        /// <summary>
        /// Takes what was mapped from the email; an exception recorded for a part fails that part's check.
        /// </summary>
        public ScenarioProcessor(string subject, EmailAddress sender, List<string> recipientEmailAddresses, string headersString,
                                 Exception subjectException, Exception senderException, Exception recipientsException)
        {
            _subject = subject;
            _sender = sender;
            _recipientEmailAddresses = recipientEmailAddresses ?? new List<string>();
            _headersString = headersString;
            _subjectException = subjectException;
            _senderException = senderException;
            _recipientsException = recipientsException;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// Value of the legacy header without surrounding quotes; null when absent.
        /// </summary>
        public string LegacyFenvaVioHeaderUri { get; private set; }

        /// <summary>
        /// The new header's Reporter as "Schema://HostName/TrackingID" without a trailing slash; null when
        /// it gives no http/https URI.
        /// </summary>
        public string SimulatorURL { get; private set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Reads the scenario headers; Failure with the exception when the headers or the new header's JSON can't be read.
        /// </summary>
        public IsScenarioEmailResult IsScenarioEmail()
        {
            IsScenarioEmailResult result = new IsScenarioEmailResult();
            try
            {
                // Unfold folded lines (a line break followed by white space), then split into lines.
                string unfolded = Regex.Replace(_headersString ?? throw new ArgumentNullException("headersString"), "\r?\n(?=[ \t])", string.Empty);
                string[] lines = new NewLineRegEx(unfolded).ValidatingExpression.Split(unfolded);

                string legacyValue = GetHeaderValue(lines, LEGACY_SCENARIO_HEADER);
                LegacyFenvaVioHeaderUri = legacyValue == null ? null : ReporterRegEx.Replace<StartEndQuotesRegEx>(legacyValue, string.Empty).Trim();

                ContainsNewScenarioHeaderResult newHeaderResult = ReadNewScenarioHeader(GetHeaderValue(lines, NEW_SCENARIO_HEADER));
                if (newHeaderResult.StatusCode != StatusCode.OK)
                {
                    result.StatusCode = StatusCode.Failure;
                    result.Exception = newHeaderResult.Exception;
                    return result;
                }

                result.IsScenarioEmail = newHeaderResult.ContainsNewScenarioHeader || LegacyFenvaVioHeaderUri != null;
                result.ContainsOnlyLegacyHeaders = !newHeaderResult.ContainsNewScenarioHeader && LegacyFenvaVioHeaderUri != null;
                LoggingUtil.LogDebug("IsScenarioEmail " + result.IsScenarioEmail + ", only legacy headers " + result.ContainsOnlyLegacyHeaders + ".");
            }
            catch (Exception exc)
            {
                result.StatusCode = StatusCode.Failure;
                result.Exception = exc;
            }
            return result;
        }

        /// <summary>
        /// IsValidScenario false with an ErrorMessage naming the first failed check; Failure only when validation throws.
        /// </summary>
        public ScenarioValidationResult ValidateScenarioEmail()
        {
            ScenarioValidationResult result = new ScenarioValidationResult();
            try
            {
                if (_newHeaderData != null)
                {
                    result.ErrorMessage = GetNewHeaderValidationError(_newHeaderData);
                }
                else if (LegacyFenvaVioHeaderUri != null)
                {
                    result.ErrorMessage = !(Uri.TryCreate(LegacyFenvaVioHeaderUri, UriKind.Absolute, out Uri legacyUri) && IsHttpUri(legacyUri))
                        ? "Legacy header: '" + LegacyFenvaVioHeaderUri + "' is no absolute http/https URI."
                        : null;
                }
                else
                {
                    result.ErrorMessage = "No scenario header (or IsScenarioEmail has not run).";
                }
                result.IsValidScenario = result.ErrorMessage == null;
            }
            catch (Exception exc)
            {
                result.StatusCode = StatusCode.Failure;
                result.Exception = exc;
            }
            return result;
        }

        /// <summary>
        /// Trimmed value of the first header of that name (any casing), or null.
        /// </summary>
        private static string GetHeaderValue(string[] lines, string headerName)
        {
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), headerName, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(colon + 1).Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Decodes the new header's value into _newHeaderData and sets SimulatorURL.
        /// </summary>
        private ContainsNewScenarioHeaderResult ReadNewScenarioHeader(string headerValue)
        {
            var result = new ContainsNewScenarioHeaderResult { ContainsNewScenarioHeader = headerValue != null };
            if (headerValue == null)
            {
                return result;
            }
            try
            {
                string json = Encoding.UTF8.GetString(Convert.FromBase64String(headerValue.ReplaceAny(WHITESPACE, string.Empty)));
                _newHeaderData = JsonNewHeaderData.GetJsonNewHeaderData(json);
                LoggingUtil.LogDebug("New scenario header data: " + (_newHeaderData ?? throw new FormatException("The new scenario header holds no JSON.")));

                try
                {
                    Uri simulatorUri = _newHeaderData.Reporter?.ToUri();
                    SimulatorURL = IsHttpUri(simulatorUri) ? simulatorUri.AbsoluteUri.TrimEnd('/') : null;
                }
                catch (UriFormatException)
                {
                    // No usable Reporter URI; validation reports it.
                }
            }
            catch (Exception exc)
            {
                _newHeaderData = null;
                result.StatusCode = StatusCode.Failure;
                result.Exception = exc;
            }
            return result;
        }

        /// <summary>
        /// Signature, expiration, reporter, then subject, sender, recipient as settings ask; first failure or null.
        /// </summary>
        private string GetNewHeaderValidationError(JsonNewHeaderData data)
        {
            if (!IsSignatureValid(data))
            {
                return "Signature: Signatures.Key does not verify with the " + SCENARIO_PUBLIC_KEY_SETTING + " setting.";
            }

            if (!DateTimeOffset.TryParse(data.Expiration, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset expiration) ||
                expiration <= DateTimeOffset.UtcNow)
            {
                return "Expiration: '" + data.Expiration + "' has passed or is no date and time.";
            }

            if (SimulatorURL == null)
            {
                return "Reporter: gives no absolute http/https URI.";
            }

            bool validateAll = ConfigurationManager.Instance.Settings.GetSettingAsBool("ValidateAllHeaders", false);
            return CheckPart(validateAll, "HeaderValidations/Subject", "Subject", _subjectException, data.Subject,
                             () => string.Equals((data.Subject ?? string.Empty).Trim(), (_subject ?? string.Empty).Trim(), StringComparison.Ordinal))
                ?? CheckPart(validateAll, "HeaderValidations/Sender", "Sender", _senderException, data.From,
                             () => IsSenderMatch((data.From ?? string.Empty).Trim()))
                ?? CheckPart(validateAll, "HeaderValidations/Recipient", "Recipient", _recipientsException, data.To,
                             () => GetAddresses(data.To).DefaultIfEmpty(null).All(a => a != null &&
                                   _recipientEmailAddresses.Any(r => string.Equals(r?.Trim(), a, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// Failure text of one email part when ValidateAllHeaders or its setting asks for the check; null otherwise.
        /// </summary>
        private static string CheckPart(bool validateAll, string setting, string part, Exception mappingException, string headerValue, Func<bool> agrees)
        {
            if (!validateAll && !ConfigurationManager.Instance.Settings.GetSettingAsBool(setting, false))
            {
                return null;
            }
            if (mappingException != null)
            {
                return part + ": the email's " + part.ToLowerInvariant() + " could not be read (" + mappingException.Message + ").";
            }
            return agrees() ? null : part + ": '" + headerValue + "' does not agree with the email.";
        }

        /// <summary>
        /// A missing Key or one that is not base64 is a bad signature; a missing or unreadable public key throws.
        /// </summary>
        private static bool IsSignatureValid(JsonNewHeaderData data)
        {
            if (string.IsNullOrWhiteSpace(data.Signatures?.Key))
            {
                return false;
            }
            string publicKey = ConfigurationManager.Instance.Settings.GetSetting(SCENARIO_PUBLIC_KEY_SETTING);
            if (string.IsNullOrWhiteSpace(publicKey))
            {
                throw new InvalidOperationException("The " + SCENARIO_PUBLIC_KEY_SETTING + " setting is missing or empty.");
            }
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(data.Signatures.Key.ReplaceAny(WHITESPACE, string.Empty));
            }
            catch (FormatException)
            {
                return false;
            }
            return RSAProcessing.SHA512VerifyDigitalSignature(publicKey, Encoding.UTF8.GetBytes(GetSignedText(data)), signature);
        }

        /// <summary>
        /// What the signature covers, as UTF-8: To, From, Subject, Expiration, Reporter.Schema, .HostName,
        /// .TrackingID, Hashes.Body, then "name=hash" per Hashes.Attachments entry by ordinal name; joined
        /// by "\n", null as empty.
        /// </summary>
        internal static string GetSignedText(JsonNewHeaderData data)
        {
            ReporterData reporter = data.Reporter ?? new ReporterData();
            Hashes hashes = data.Hashes ?? new Hashes();
            IEnumerable<string> attachments = (hashes.Attachments ?? new Dictionary<string, string>())
                .OrderBy(a => a.Key, StringComparer.Ordinal)
                .Select(a => a.Key + "=" + a.Value);

            return string.Join("\n", new[] { data.To, data.From, data.Subject, data.Expiration,
                                             reporter.Schema, reporter.HostName, reporter.TrackingID, hashes.Body }
                                             .Concat(attachments)
                                             .Select(v => v ?? string.Empty));
        }

        /// <summary>
        /// From is the sender's address (any casing) or exactly one of HiddenFunctionality's alternative formats.
        /// </summary>
        private bool IsSenderMatch(string from)
        {
            if (_sender == null || from.Length == 0)
            {
                return false;
            }
            List<string> alternatives = HiddenFunctionality.GetAlternativeSenderFormats(_sender.DisplayName ?? string.Empty, _sender.Address ?? string.Empty);
            return string.Equals(from, _sender.Address?.Trim(), StringComparison.OrdinalIgnoreCase) ||
                   (alternatives != null && alternatives.Any(a => a.Trim() == from));
        }

        /// <summary>
        /// Addresses in a To value: parts split at ',' or ';', the text inside '&lt;' '&gt;' when there, unquoted.
        /// </summary>
        private static List<string> GetAddresses(string to)
        {
            return (to ?? string.Empty).Split(',', ';')
                .Select(part => ReporterRegEx.Replace<StartEndQuotesRegEx>((part.Contains("<") ? part.Split('<', '>')[1] : part).Trim(), string.Empty).Trim())
                .Where(EmailRegularExpressionValidator.IsMatch)
                .ToList();
        }

        private static bool IsHttpUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        #endregion Methods
    }
}
