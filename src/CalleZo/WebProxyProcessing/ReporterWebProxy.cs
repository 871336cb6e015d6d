/*
 * Builds a System.Net WebProxy for one destination URI from the user's stored proxy settings, then
 * attaches credentials to it. DetermineWebProxy loads a fresh WebProxyInformation and calls
 * DetermineSystemNetWebProxy to create the proxy for the configured ProxyType. Only afterwards
 * does it call DetermineNetworkCredential, which writes to the Proxy that step created. For the
 * two discovery types, GetProxyForUrl asks WinHTTP for the proxy address through a short-lived
 * session handle. Failures come back as StatusResult values carrying Error, a message and the
 * exception, while a null URI or an unknown ProxyType throws instead.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using CalleZo.ConfigurationManagement;
using CalleZo.Cryptography;
using CalleZo.Common;
using CalleZo.Common.Logging;

namespace CalleZo.WebProxyProcessing
{
    /// <summary>
    /// A class for doing .NET framework WebProxy operations needed by Reporter.exe.
    /// </summary>
    public class ReporterWebProxy
    {
        /// <summary>
        /// WebProxy object determined by the DetermineSystemNetWebProxy() method.
        /// </summary>
        public WebProxy Proxy { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReporterWebProxy()
        {
        }

        /// <summary>
        /// Using information from the ConfigurationManager singleton's UserSettings to determine what
        /// strategy to use for determining the user's web proxy configuration, and create the proxy.
        /// 
        /// See this blog for more information about using web proxies from .NET:
        /// https://blogs.msdn.microsoft.com/dgoldman/2009/06/04/system-net-webclient-usedefaultcredential-and-proxies/
        /// </summary>
        /// <returns>StatusResult indicating if the web proxy was successfully determined.</returns>
        public StatusResult DetermineWebProxy(Uri uri)
        {
            LoggingUtil.LogDebug("Entering ReporterWebProxy.DetermineWebProxy.");

            // A null URI is rejected by exception rather than by an Error status, before any
            // settings are read.
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            WebProxyInformation webProxyInfo = new WebProxyInformation();    // Information about the proxy configuration from the .config file's user settings.

            // Used only on the default-credentials path; every other outcome returns the status
            // produced by the method it called.
            StatusResult determinedProxyStatus = new StatusResult();    // Status to return at the end of this method.

            // Must run before the credential step, because it creates the Proxy instance whose
            // Credentials are set below. On any non-Normal status the result is passed back
            // unchanged, and Proxy keeps whatever it held before this call.
            StatusResult determineSystemNetWebProxyStatus = DetermineSystemNetWebProxy(uri, webProxyInfo);
            if (determineSystemNetWebProxyStatus.StatusCode != StatusCode.Normal)
            {
                return determineSystemNetWebProxyStatus;
            }

            // ******* At this point a proxy has been created and has been assigned to the class property Proxy.


            // Check if we have a userName in webProxyInfo.UserName.
            // Create the proxy with the given userName (and webProxyInfo.DecryptedPassword) Credentials.
            // An example of a userName we would override the Proxy's Credentials with: 'X\userName' where X is a domain name and 'userName' is a windows user name.

            if (!String.IsNullOrWhiteSpace(webProxyInfo.UserName))
            {
                return DetermineNetworkCredential(webProxyInfo.UserName, webProxyInfo.DecryptedPassword);
            }
            else
            {
                // Otherwise assign the Credentials of the proxy to CredentialCache.DefaultCrenentials which represents the system's network credentials for the current security context.
                this.Proxy.Credentials = CredentialCache.DefaultCredentials;
                // Whitespace-only user names also land here, so a blank stored name means the
                // process's own Windows credentials are used.
                determinedProxyStatus.StatusCode = StatusCode.Normal;
                return determinedProxyStatus;
            }
        }

        /// <summary>
        /// Sets Proxy.Credentials from a user name that may carry a domain prefix, so Proxy must
        /// already exist. Returns Normal on success, or Error with the exception when building the
        /// NetworkCredential throws.
        /// </summary>
        private StatusResult DetermineNetworkCredential(string userName, string decryptedPassword)
        {
            StatusResult userNameProcessingStatus = new StatusResult();
            userNameProcessingStatus.StatusCode = StatusCode.Normal;

            string[] userNameParts = userName.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // If there are no domain name prefixed to the userName, then the userName is a simple user name and should be set as user name in the Proxy.Credentials override.
            if (userNameParts.Length == 1)
            {
                try
                {
                    this.Proxy.Credentials = new NetworkCredential(userName, decryptedPassword);
                    userNameProcessingStatus.StatusCode = StatusCode.Normal;
                }
                catch (Exception ex)
                {
                    // Both branches build the same Error shape, copying the message and exception
                    // from what NetworkCredential threw.
                    LoggingUtil.LogException(ex, "An exception occurred while trying to parse user credentials.");
                    userNameProcessingStatus.StatusCode = StatusCode.Error;
                    userNameProcessingStatus.ErrorMessage = ex.Message;
                    userNameProcessingStatus.Exception = ex;

                    return userNameProcessingStatus;
                }
            }
            else
            {
                // The folling logic makes the assumption that a userName was supplied in the format
                // DOMAIN\USERNAME. This string is split on the '\' character producing two tokens,
                // the first token being [0] and the second token being [userNameParts.Length - 1].

                string domain = userNameParts[0];
                string userNameLessDomain = userNameParts[userNameParts.Length - 1];

                try
                {
                    // The NetworkCredential constructor takes its arguments in the order user,
                    // password, domain.
                    this.Proxy.Credentials = new NetworkCredential(userNameLessDomain, decryptedPassword, domain);
                    userNameProcessingStatus.StatusCode = StatusCode.Normal;
                }
                catch (Exception ex)
                {
                    LoggingUtil.LogException(ex, "An exception was encountered while attempting to determine network credentials.");
                    userNameProcessingStatus.StatusCode = StatusCode.Error;
                    userNameProcessingStatus.ErrorMessage = ex.Message;
                    userNameProcessingStatus.Exception = ex;

                    return userNameProcessingStatus;
                }
            }

            // Reached only after one of the two assignments succeeded, so the status here is
            // always Normal.
            return userNameProcessingStatus;
        }

        /// <summary>
        /// Create a System.Net (.NET Framework) WebProxy object for use by this
        /// process.
        /// </summary>
        /// <param name="url">The destination URL. Sometimes a proxy is further
        /// specific based on the destination URL.</param>
        /// <param name="webProxyInformation">Information about the user's
        /// proxy settings.</param>
        /// <returns>Returns a StatusResult object with its status populated. If there is a problem
        /// the StatusResult.Exception property will be populated.</returns>
        internal StatusResult DetermineSystemNetWebProxy(Uri url, WebProxyInformation webProxyInformation)
        {
            LoggingUtil.LogDebug(
                String.Format(
                    "Determine_SystemNetWebProxy() - url = '{0}'", url));

            // Stays empty unless one of the WinHTTP branches fills it through GetProxyForUrl.
            string proxyUrl = String.Empty;
            // Returned only for errors raised while building the WebProxy; WinHTTP lookup failures
            // return their own status object instead.
            StatusResult creatingProxyStatus = new StatusResult();

            // *** Determine proxy credentials based ProxyType ***

            // If Usage is DefaultCredentialsOnly, set the Proxy.Credentials to CredentialCache.DefaultCredentials.
            if (webProxyInformation.ProxyType == ProxyType.DefaultCredentialsOnly)
            {
                try
                {
                    // No address is given, so this branch does no discovery and only attaches the
                    // default credentials.
                    this.Proxy = new WebProxy();
                    this.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                catch (Exception ex)
                {
                    // Failures return immediately with the exception attached, and
                    // DetermineWebProxy hands this status back unchanged.
                    LoggingUtil.LogException(ex,
                        "An exception was encountered while attempting to create" +
                        " a proxy for proxy type ProxyType.DefaultCredentialsOnly.");
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
            }
            // If ProxyType is ProxyType.UrlAndByPassOnLocal then make a P/Invoke call to WinHttp which should determine proxy credentials
            // based on the system's wpad.dat file. Use WinHttp functions to first get the proper url of the WebProxy then
            // set the Proxy.Credential to then CredentialCache.DefaultCredentials per this blog post:
            // https://blogs.msdn.microsoft.com/dgoldman/2009/06/04/system-net-webclient-usedefaultcredential-and-proxies/
            else if (webProxyInformation.ProxyType == ProxyType.UrlAndByPassOnLocal)
            {
                // In auto-detect mode, GetProxyForUrl asks WinHTTP to find a configuration script
                // through DHCP and DNS and evaluate it for url. On failure its status is returned
                // as is, and no new WebProxy is created.
                StatusResult determineProxyForUrlStatus = GetProxyForUrl(url, ref proxyUrl);
                if (determineProxyForUrlStatus.StatusCode != StatusCode.Normal)
                {
                    return determineProxyForUrlStatus;
                }

                try
                {
                    // new WebProxy(string) parses proxyUrl as a URI, so an address that does not
                    // parse raises the UriFormatException handled first below. C# requires that
                    // specific handler to come before the broader Exception handler.
                    this.Proxy = new WebProxy(proxyUrl);
                    // Comes from the settings and is false unless the setting enables it.
                    this.Proxy.BypassProxyOnLocal = webProxyInformation.BypassProxyOnLocal;

                    // Let .NET Framework determine proxy credentials per blog post: https://blogs.msdn.microsoft.com/dgoldman/2009/06/04/system-net-webclient-usedefaultcredential-and-proxies/
                    this.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                catch (UriFormatException ex)
                {
                    LoggingUtil.LogException(ex,
                        string.Format("An exception was encountered when trying to create" +
                                      " a proxy for {0}.{1} | webProxyInformation.ProxyType = {2}, proxy = '{3}'" +
                                      " (determined from URL '{4}'), webProxyInformation.BypassProxyOnLocal = {5}.",
                                      nameof(ProxyType), nameof(ProxyType.UrlAndByPassOnLocal),
                                      webProxyInformation.ProxyType, proxyUrl, url,
                                      webProxyInformation.BypassProxyOnLocal));
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
                catch (Exception ex)
                {
                    LoggingUtil.LogException(ex,
                        string.Format("An exception was encountered when trying to create" +
                                      " a proxy for {0}.{1} | webProxyInformation.ProxyType = {2}, proxy = '{3}'" +
                                      " (determined from URL '{4}'), webProxyInformation.BypassProxyOnLocal = {5}.",
                                      nameof(ProxyType), nameof(ProxyType.UrlAndByPassOnLocal),
                                      webProxyInformation.ProxyType, proxyUrl, url,
                                      webProxyInformation.BypassProxyOnLocal));
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
            }
            // If the ProxyType is ProxyType.ServerAndPortAndBypassOnLocal then request the proxy directly from the
            // user's settings and do not consult WinHttp or the wpad.dat file. Use a WebProxy constructor overload
            // that takes a server and port.
            else if (webProxyInformation.ProxyType == ProxyType.ServerAndPortAndBypassOnLocal)
            {
                try
                {
                    // The host and port overload combines ProxyServer and ProxyPort into an http
                    // URI; for example, server proxyhost with port 8080 becomes that host on port
                    // 8080. Any exception from building it is turned into an Error status below.
                    this.Proxy = new WebProxy(webProxyInformation.ProxyServer, webProxyInformation.ProxyPort);
                    this.Proxy.BypassProxyOnLocal = webProxyInformation.BypassProxyOnLocal;

                    // Let .NET Framework determine proxy credentials per blog post: https://blogs.msdn.microsoft.com/dgoldman/2009/06/04/system-net-webclient-usedefaultcredential-and-proxies/
                    this.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                catch (UriFormatException ex)
                {
                    LoggingUtil.LogException(ex,
                        string.Format("An exception was encountered while trying to create" +
                                      " a proxy for {0}.{1} | webProxyInformation.ProxyType = {2}," +
                                      " webProxyInformation.ProxyServer = '{3}'," +
                                      " webProxyInformation.ProxyPort = '{4}'",
                                      nameof(ProxyType), nameof(ProxyType.ServerAndPortAndBypassOnLocal),
                                      webProxyInformation.ProxyType,
                                      webProxyInformation.ProxyServer,
                                      webProxyInformation.ProxyPort));
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
                catch (Exception ex)
                {
                    LoggingUtil.LogException(ex,
                        string.Format("An exception was encountered while trying to create" +
                                      " a proxy for {0}.{1} | webProxyInformation.ProxyType = {2}," +
                                      " webProxyInformation.ProxyServer = '{3}'," +
                                      " webProxyInformation.ProxyPort = '{4}'",
                                      nameof(ProxyType), nameof(ProxyType.ServerAndPortAndBypassOnLocal),
                                      webProxyInformation.ProxyType,
                                      webProxyInformation.ProxyServer,
                                      webProxyInformation.ProxyPort));
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
            }
            // If the ProxyType is ProxyType.UrlAndScriptPathByPassOnLocal then use WinHttp with the
            // proxy configuration script from the user's settings to determine the proxy.
            else if (webProxyInformation.ProxyType == ProxyType.UrlAndScriptPathByPassOnLocal)
            {
                // Call WinHttp to determine the proxy before constructing the WebProxy.
                StatusResult determineProxyForUrlStatus = GetProxyForUrl(url, ref proxyUrl, true, webProxyInformation.ProxyScriptPath);
                // Same flow as the auto-detect branch, except that WinHTTP evaluates the script at
                // ProxyScriptPath instead of discovering one. A failed lookup returns WinHTTP's
                // status and leaves Proxy untouched.
                if (determineProxyForUrlStatus.StatusCode != StatusCode.Normal)
                {
                    return determineProxyForUrlStatus;
                }

                try
                {
                    // As in the auto-detect branch, the returned address must parse as a URI, or
                    // the UriFormatException handler below reports it.
                    this.Proxy = new WebProxy(proxyUrl);
                    this.Proxy.BypassProxyOnLocal = webProxyInformation.BypassProxyOnLocal;

                    // Let .NET Framework determine proxy credentials per blog post: https://blogs.msdn.microsoft.com/dgoldman/2009/06/04/system-net-webclient-usedefaultcredential-and-proxies/
                    this.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }
                catch (UriFormatException ex)
                {
                    LoggingUtil.LogException(ex,
                        string.Format(" exception was encountered while trying to create" +
                                      " a proxy for {0}.{1} | webProxyInformation.ProxyType = {2}, proxy = '{3}'" +
                                      " (determined from URL '{4}'), usingProxyAutoConfigurationFile = true," +
                                      " proxyAutoConfigurationFileUrl = '{5}', webProxyInformation.BypassProxyOnLocal = {6}.",
                                      nameof(ProxyType), nameof(ProxyType.UrlAndScriptPathByPassOnLocal),
                                      webProxyInformation.ProxyType, proxyUrl, url,
                                      webProxyInformation.ProxyScriptPath, webProxyInformation.BypassProxyOnLocal));
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
                catch (Exception ex)
                {
                    LoggingUtil.LogException(ex,
                        string.Format("An exception was encountered while trying to create" +
                                      " a proxy for {0}.{1} | webProxyInformation.ProxyType = {2}, proxy = '{3}'" +
                                      " (determined from URL '{4}'), usingProxyAutoConfigurationFile = true," +
                                      " proxyAutoConfigurationFileUrl = '{5}', webProxyInformation.BypassProxyOnLocal = {6}.",
                                      nameof(ProxyType), nameof(ProxyType.UrlAndScriptPathByPassOnLocal),
                                      webProxyInformation.ProxyType, proxyUrl, url,
                                      webProxyInformation.ProxyScriptPath, webProxyInformation.BypassProxyOnLocal));
                    creatingProxyStatus.StatusCode = StatusCode.Error;
                    creatingProxyStatus.ErrorMessage = ex.Message;
                    creatingProxyStatus.Exception = ex;
                    return creatingProxyStatus;
                }
            }
            else
            {
                // An unrecognized ProxyType escapes as an exception through DetermineWebProxy to
                // its caller, instead of becoming an Error status.
                throw new Exception(String.Format("Unrecognized webProxyInformation.ProxyType {0}", webProxyInformation.ProxyType));
            }

            // Reached only when one branch built the proxy, because every failure path has already
            // returned.
            creatingProxyStatus.StatusCode = StatusCode.Normal;
            return creatingProxyStatus;
        }

        /// <summary>
        ///  Encapsulates the complexities of accessing and handling the return data
        ///  from the WinHttpApi.WinHttpGetProxyForUrl call. Accessed this way, all
        ///  a caller needs to do to determine the proxy to use to access a given
        ///  url is call this method and check the returned StatusResult.StatusCode.
        ///  If StatusCode is StatusCode::Normal, then the proxy ref value was succesfully set.
        /// </summary>
        /// <param name="destinationUrl">The URL that will ultimately be accessed.</param>
        /// <param name="proxy">OUT ref param that holds the proxy to use to access destinationUrl.</param>
        /// <returns>Status result object containing actual status and error message if unsuccessful.</returns>
        internal StatusResult GetProxyForUrl(Uri destinationUrl, ref string proxy, bool usingProxyAutoConfigurationFile = false, string proxyAutoConfigurationFileUrl = "")
        {
            // Logs the inputs before any WinHTTP call, so a failed lookup can be matched to its
            // URL and script location.
            LoggingUtil.LogDebug(
                String.Format(
                    "GetProxyForUrl() - destinationUrl = '{0}', usingProxyAutoConfigurationFile = {1}, proxyAutoConfigurationFileUrl = 'P{2}'",
                    destinationUrl,
                    usingProxyAutoConfigurationFile,
                    proxyAutoConfigurationFileUrl));

            // Cleared first, so every failure path hands the caller an empty string.
            proxy = string.Empty;

            IntPtr hSession;

            StatusResult proxyForUrlStatus = new StatusResult();
            // Starts as Normal; only an exception or a false return from the lookup switches it to
            // Error.
            proxyForUrlStatus.StatusCode = StatusCode.Normal;

            WinHttpApi.WinHttpAutoProxyOptions autoProxyOptions;
            WinHttpApi.WinHttpProxyInfo         proxyInfo;

            try
            {
                // Only managed exceptions are caught here, such as failing to load winhttp.dll or
                // its entry point. This branch returns early because no handle exists yet to
                // close.
                hSession = WinHttpApi.WinHttpOpen("User", WinHttpApi.WINHTTP_ACCESS_TYPE_DEFAULT_PROXY, System.IntPtr.Zero, System.IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                LoggingUtil.LogException(ex, 
                    "An exception was encountered while calling WinHttpApi.WinHttpOpen" +
                    " | pwszUserAgent = 'User', dwAccessType = WinHttpApi.WINHTTP_ACCESS_TYPE_DEFAULT_PROXY");

                proxyForUrlStatus.StatusCode = StatusCode.Error;
                proxyForUrlStatus.ErrorMessage = ex.Message;
                proxyForUrlStatus.Exception = ex;

                return proxyForUrlStatus;
            }

            // New structs start zeroed, so lpszAutoConfigUrl stays null and the reserved fields
            // stay zero unless set below.
            autoProxyOptions = new WinHttpApi.WinHttpAutoProxyOptions();
            proxyInfo        = new WinHttpApi.WinHttpProxyInfo();

            // Lets WinHTTP answer NTLM or Negotiate challenges with the logged-on user's domain
            // credentials while it reaches the proxy.
            autoProxyOptions.fAutoLoginIfChallenged = true;

            // Pass the .wpad URL if the user specified that they are using one.
            if (usingProxyAutoConfigurationFile)
            {
                // In script mode WinHTTP evaluates the script at the given location rather than
                // running discovery.
                autoProxyOptions.dwFlags             = WinHttpApi.WINHTTP_AUTOPROXY_CONFIG_URL;
                autoProxyOptions.lpszAutoConfigUrl   = proxyAutoConfigurationFileUrl;
            }
            else
            {
                autoProxyOptions.dwFlags             = WinHttpApi.WINHTTP_AUTOPROXY_AUTO_DETECT;
            }

            // Set in both modes but read only when dwFlags includes AUTO_DETECT. The value is 0x1
            // | 0x2 = 3, so discovery may use both DHCP and DNS.
            autoProxyOptions.dwAutoDetectFlags       = WinHttpApi.WINHTTP_AUTO_DETECT_TYPE_DHCP | WinHttpApi.WINHTTP_AUTO_DETECT_TYPE_DNS_A;

            try
            {
                // On a true return, the lpszProxy string that WinHttpGetProxyForUrl filled becomes
                // the out value, and both returned strings are freed with GlobalFree.
                if (WinHttpApi.WinHttpGetProxyForUrl(hSession, destinationUrl.ToString(), ref autoProxyOptions, ref proxyInfo))
                {
                    proxy = Marshal.PtrToStringUni(proxyInfo.lpszProxy);
                    WinHttpApi.GlobalFree(proxyInfo.lpszProxy);
                    WinHttpApi.GlobalFree(proxyInfo.lpszProxyBypass);
                    proxyForUrlStatus.StatusCode = StatusCode.Normal; 
                }
                else
                {
                    // A false return raises no exception, so the message is set here and logged
                    // through the status object, and proxy stays empty.
                    proxyForUrlStatus.ErrorMessage = "The call to WinHttpApi.WinHttpGetProxyForUrl returned false.";
                    proxyForUrlStatus.StatusCode = StatusCode.Error;
                    proxyForUrlStatus.LogErrorAndOrExceptionMessage("", "");
                }
            }
            catch (Exception ex)
            {
                // Unlike the WinHttpOpen failure, this path does not return, so the session handle
                // is still closed below.
                LoggingUtil.LogException(ex, 
                    string.Format("An exception was encountered when interfacing with {0}" +
                                  " | destinationUrl = '{1}'", "WinHttpApi", destinationUrl));

                proxyForUrlStatus.StatusCode = StatusCode.Error;
                proxyForUrlStatus.ErrorMessage = ex.Message;
                proxyForUrlStatus.Exception = ex;
            }

            //
            // Clean up in a manner that is unlikely to produce an error if
            // the handle is not currently valid.
            //

            try
            {
                // Runs on every path after WinHttpOpen returned without throwing; a failure here
                // is only logged and does not change the status.
                WinHttpApi.WinHttpCloseHandle(hSession);
            }
            catch (Exception ex)
            {
                LoggingUtil.LogException(ex, "An exception occurred from the call to WinHttpApi.WinHttpCloseHandle(). proxy = '" + proxy + "'");
            }

            // Normal only when WinHttpGetProxyForUrl returned true and did not throw.
            return proxyForUrlStatus;
        }
    }
}
