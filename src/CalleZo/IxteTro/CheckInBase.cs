/*
 * Performs a check-in. DoCheckIn first refreshes the Serial and Armor user settings when the
 * stored Armor no longer matches. SendHttpMessage then builds a GET URL through BuildFenvaVioUrl,
 * picks a proxy if one is configured, and sends the request. On success, UpdateCheckInUserSettings
 * records the registration date, version and last check-in time, and can increment c1. Failures
 * and exceptions come back as a StatusResult rather than being thrown, and all lasting state lives
 * in ConfigurationManager.Instance settings.
 */
namespace CalleZo.IxteTro
{

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;

    using CalleZo.Common;
    using CalleZo.Common.HttpMessages;
    using CalleZo.Common.Logging;
    using CalleZo.Common.Utilities;
    using CalleZo.ConfigurationManagement;
    using CalleZo.Cryptography;
    using CalleZo.WebProxyProcessing;

    /// <summary>
    /// Base for the interval, registration and scenario check-ins shown here, which differ only in
    /// the context label and base URL they pass in.
    /// </summary>
    public class CheckInBase
    {
        /// <summary>
        /// Used here only in log and error messages, to say which check-in ran.
        /// </summary>
        protected string CheckInContext { get; set; }

        private Uri CheckInUrlBase { get; set; }

        /// <summary>
        /// Rejects a null or empty context with ArgumentNullException; a null base URL falls back
        /// to the CheckInURL setting.
        /// </summary>
        public CheckInBase(string checkInContext, Uri checkInUrlBase = null)
        {
            if (string.IsNullOrEmpty(checkInContext))
            {
                throw new ArgumentNullException(nameof(checkInContext));
            }
            this.CheckInContext = checkInContext;

            // Establish the checkin url. If the parameter isn't instantiated then use the Settings value .
            if (checkInUrlBase == null)
            {
                try
                {
                    this.CheckInUrlBase = new Uri(ConfigurationManager.Instance.Settings.GetSetting(Settings.CheckInURL));
                }
                catch (Exception ex)
                {
                    // Rewrapping keeps the original exception as inner and puts the raw setting
                    // value into the message, so a malformed configured URL shows up in the log.
                    throw new Exception("An exception occurred trying to create a Uri object from the CheckInUrl Setting value '" + ConfigurationManager.Instance.Settings.GetSetting(Settings.CheckInURL) + "'.", ex);
                }
            }
            else
            {
                this.CheckInUrlBase = checkInUrlBase;
            }
        }

        /// <summary>
        /// Returns the request's StatusResult. Any exception, including one from the settings
        /// update after a successful request, is logged and returned as Fail with the exception
        /// attached.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Used in this case to prevent who knows what from killing us inside the CheckIn")]
        public StatusResult DoCheckIn(bool incrementC1 = false)
        {
            /**
             * Generate the Serial and update the Armor settings, if the Armor is different
             */
            if (ConfigurationManager.Instance.UserSettings.GetSetting(Settings.Armor) != ConfigurationManager.Instance.OutlookDefaultEmailAddressArmor)
            {
            // These writes must come before the request, because BuildFenvaVioUrl reads Serial and
            // Armor from UserSettings; a changed Armor therefore goes out together with a freshly
            // generated GUID serial.
            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.Armor, ConfigurationManager.Instance.OutlookDefaultEmailAddressArmor, true);
            var serial = Guid.NewGuid().ToString();

            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.Serial, serial, true);
            LoggingUtil.LogDebug("Generated serial: '" + serial + "'");
            }
            LoggingUtil.LogDebug("Armor: '" + ConfigurationManager.Instance.OutlookDefaultEmailAddressArmor + "'");

            try
            {
                // Create a url specific to "CheckIn" type.  Do the CheckIn and update UserSettings.
                LoggingUtil.LogDebug("Performing CheckIn request from " + this.CheckInContext + "...");
                var httpResponse = this.SendHttpMessage(incrementC1);
                if (httpResponse.StatusCode == StatusCode.Success)
                {
                    // Only a successful response updates the stored dates, version and c1, so
                    // after a failed attempt NeedsIntervalCheckIn and NeedsRegistrationCheckIn
                    // still see the old values.
                    this.UpdateCheckInUserSettings(incrementC1);
                }
                else
                {
                    httpResponse.LogErrorAndOrExceptionMessage("Doing CheckIn with CheckInContext = '" + this.CheckInContext + "'");
                }

                return httpResponse;
            }
            catch (Exception ex)
            {
                LoggingUtil.LogException(ex, "!!! Exception during doing checkin called from " + this.CheckInContext + " !!!");
                return new StatusResult
                {
                    ErrorMessage = "!!! Exception during doing checkin called from " + this.CheckInContext + " !!!",
                    Exception = ex,
                    StatusCode = StatusCode.Fail
                };
            }
        }

        /// <summary>
        /// Errors on the request path, such as a missing Token, a proxy lookup failure or a request
        /// exception, come back as a response carrying their status and exception rather than being
        /// thrown.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Any kind of an exception should result in a Fail StatusCode and continued execution")]
        internal StatusResult SendHttpMessage(bool incrementC1)
        {
            var httpResponse = new HttpGetMessageResponse();
            try
            {
                // Build the uri and send the http message
                var getUri = this.BuildFenvaVioUrl(incrementC1);
                LoggingUtil.LogDebug("Doing " + this.CheckInContext + " CheckIn to url '" + getUri.GetLeftPart(UriPartial.Path) + "'.");

                WebProxy webProxy = null;
                if (ConfigurationManager.Instance.UserSettings.ProxyType != ProxyType.None)
                {
                    // Attempt to determine what WebProxy object to use, if any
                    var webProxyProcessor = new ReporterWebProxy();
                    var getProxyStatus = webProxyProcessor.DetermineWebProxy(getUri);
                    // A failed proxy lookup stops before any request is sent, copying its status,
                    // message and exception onto the returned response.
                    if (getProxyStatus.StatusCode != StatusCode.Success)
                    {
                        httpResponse.StatusCode = getProxyStatus.StatusCode;
                        httpResponse.ErrorMessage = getProxyStatus.ErrorMessage;
                        httpResponse.Exception = getProxyStatus.Exception;
                        return httpResponse;
                    }
                    webProxy = webProxyProcessor.Proxy;
                }

                httpResponse = new HttpGetMessage().HttpGetRequest(getUri, webProxy);
                
                if (httpResponse.StatusCode == StatusCode.Success)
                {
                    LoggingUtil.LogDebug(this.CheckInContext + " CheckIn was successful.");
                }
                else
                {
                    httpResponse.LogErrorAndOrExceptionMessage("Doing CheckIn with CheckInContext = '" + this.CheckInContext + "'");
                }
            }
            catch (Exception ex)
            {
                httpResponse.StatusCode = StatusCode.Fail;
                httpResponse.ErrorMessage = ex.Message;
                httpResponse.Exception = ex;
                LoggingUtil.LogException(ex, "An exception was encountered while attempting to perform a(n) " + this.CheckInContext + " Check In.");
            }
            finally
            {
                // Runs for the early proxy-failure return as well. It closes the WebResponse and
                // clears it on the same object that is returned, and ignores any error while
                // closing so that error cannot replace the result.
                if (httpResponse != null && httpResponse.WebResponse != null)
                {
                    try
                    {
                        // Close the response
                        httpResponse.WebResponse.Close();
                        httpResponse.WebResponse = null;
                    }
                    catch
                    {
                    }
                }
            }

            return httpResponse;
        }
        
        /// <summary>
        /// Both timestamps are stored as hex strings of TalvivioCryptography.EncryptTextToMemory
        /// output. RegDate holds DateTime.Now.Ticks as text and LastCheckInTime holds a "yyyy-MM-dd
        /// HH:mm:ss" string, the forms that RegDateHasValidValue and NeedsIntervalCheckIn read
        /// back.
        /// </summary>
        internal void UpdateCheckInUserSettings(bool incrementC1)
        {
            string regDate = ByteArrayConvertors.ConvertByteArrayToHexString(TalvivioCryptography.EncryptTextToMemory(DateTime.Now.Ticks.ToString()));
            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.RegDate, regDate, true);
            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.RegVersion, ProductConstants.PRODUCT_VERSION_OUTLOOK, true);
            var lastCheckInTime = ByteArrayConvertors.ConvertByteArrayToHexString(TalvivioCryptography.EncryptTextToMemory(string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now)));
            ConfigurationManager.Instance.UserSettings.UpdateSetting(Settings.LastCheckInTime, lastCheckInTime, true);
            if (incrementC1)
            {
                // Incremented here, after success, to match the value already sent in the URL by
                // BuildFenvaVioUrl.
                ConfigurationManager.Instance.UserSettings.IncrementSetting(Settings.c1, true);
            }

        }

        /// <summary>
        /// Throws ArgumentNullException when the Token setting is missing or empty; SendHttpMessage
        /// catches it and reports Fail.
        /// </summary>
        internal Uri BuildFenvaVioUrl(bool incrementC1)
        {
            if (string.IsNullOrEmpty(ConfigurationManager.Instance.Settings.GetSetting("Token")))
            {
                throw new ArgumentNullException("ConfigurationManager.Instance.Settings.GetSetting(Token)");
            }

            var urlBuilder = new UriBuilder(this.CheckInUrlBase);

            // A missing c1 or c2 reads as 0. With a stored c1 of 4 and incrementC1 true, the URL
            // carries c1=5, while the stored value stays 4 until a check-in succeeds.
            var c1 = ConfigurationManager.Instance.UserSettings.GetSettingAsInt(Settings.c1, 0);
            if (incrementC1)
            {
                c1++;
            }

            var c2 = ConfigurationManager.Instance.UserSettings.GetSettingAsInt(Settings.c2, 0);

            // v is built as major, dot, minor, so 3 and 2 give v=3.2; token, serial and Armor are
            // escaped before they go into the query string.
            var urlParameters = string.Format("c1={0}&c2={1}&v={2}{3}{4}&b={5}&t={6}&s={7}&a={8}",
                    c1,
                    c2,
                    ProductConstants.ProductVersionMajor,
                    Uri.EscapeUriString("."),
                    ProductConstants.ProductVersionMinor,
                    ProductConstants.ProductVersionBuild,
                    Uri.EscapeUriString(ConfigurationManager.Instance.Settings.GetSetting("Token")),
                    Uri.EscapeUriString(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.Serial)),
                    Uri.EscapeUriString(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.Armor)));

            // UriBuilder.Query includes the leading '?', so it is stripped before appending: a
            // base query of "?x=1" becomes "x=1&c1=...", while an empty query or a bare "?" is
            // replaced by the parameters alone.
            if (!String.IsNullOrWhiteSpace(urlBuilder.Query) && urlBuilder.Query.Length > 1)
            {
                urlBuilder.Query = urlBuilder.Query.Substring(1) + "&" + urlParameters;
            }
            else
            {
                urlBuilder.Query = urlParameters;
            }

            return new Uri(urlBuilder.ToString());
        }
    }
}
