/*
 * Sends one HTTP GET request and reports the outcome as a StatusResult rather than throwing; only
 * a null URI throws. HttpGetRequest builds an HttpWebRequest with fixed timeouts and headers and
 * chooses a proxy. On success it returns the live HttpWebResponse with StatusCode OK. Any
 * exception during setup or sending is logged and stored, with StatusCode Failure.
 */
using System;
using System.Net;

using CalleZo.Common.Logging;

namespace CalleZo.Common.HttpMessages
{

    public class HttpGetMessage
    {
        private const string HTTP_GET_VERB_METHOD = "GET";
        private const string TALVIVIO_HTTP_USER_AGENT = "Talvivio Reporter";

        public HttpGetMessageResponse HttpGetRequest(Uri httpUri, WebProxy webProxy = null)
        {
            LoggingUtil.LogDebug("Entering HttpGetMessage.HttpGetRequest");

            if (httpUri == null)
            {
                LoggingUtil.LogFatal("httpUri is null.", null);
                throw new ArgumentNullException("httpUri");
            }

            HttpGetMessageResponse httpGetMessageResponse = new HttpGetMessageResponse();
            try
            {
                // For a non-HTTP scheme the cast yields null, so the next property set throws and
                // the catch reports Failure.
                HttpWebRequest httpWebRequest = WebRequest.Create(httpUri) as HttpWebRequest;

                HttpWebResponse httpWebResponse = null;

                httpWebRequest.Method = HTTP_GET_VERB_METHOD;
                // Timeout covers GetResponse, and ReadWriteTimeout covers later stream reads, both
                // in milliseconds.
                httpWebRequest.Timeout = 20000; // 20 seconds
                httpWebRequest.ReadWriteTimeout = 20000;

                httpWebRequest.UserAgent = TALVIVIO_HTTP_USER_AGENT;
                httpWebRequest.Accept = "*/*";
                httpWebRequest.Date = DateTime.UtcNow;
                httpWebRequest.KeepAlive = false;

                // Was a proxy passed in?
                if (webProxy != null)
                {
                    LoggingUtil.LogDebug("Request will be sent with a proxy.");
                    httpWebRequest.Proxy = webProxy;
                }
                else if (httpWebRequest.Proxy != null)
                {
                    httpWebRequest.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }

                LoggingUtil.LogDebug("Sending HTTP GET request...");
                httpWebResponse = (httpWebRequest.GetResponse() as HttpWebResponse);
                LoggingUtil.LogDebug("Request was successfully sent.");

                httpGetMessageResponse.StatusCode = StatusCode.OK;
                // The response is returned unread and undisposed, so the caller owns closing it.
                httpGetMessageResponse.WebResponse = httpWebResponse;
            }
            catch (Exception exception)
            {
                string errorMsg = "An exception was encountered while attempting to send the HTTP request.";
                LoggingUtil.LogException(exception, errorMsg);
                httpGetMessageResponse.StatusCode = StatusCode.Failure;
                httpGetMessageResponse.ErrorMessage = errorMsg;
                httpGetMessageResponse.Exception = exception;
            }

            return httpGetMessageResponse;

        }
    }

    /// <summary>
    /// Adds the HTTP response to the status fields; WebResponse stays null when StatusCode is
    /// Failure.
    /// </summary>
    public class HttpGetMessageResponse : StatusResult
    {
        public HttpWebResponse WebResponse { get; set; }
    }
}
