/*
 * Declares the WinHTTP and kernel32 entry points and the two interop structs that
 * ReporterWebProxy.GetProxyForUrl uses for proxy discovery. Calls go in order: WinHttpOpen for a
 * session handle, then WinHttpGetProxyForUrl with that handle and both structs passed by
 * reference, then WinHttpCloseHandle. CharSet.Unicode makes string parameters and string struct
 * fields marshal as UTF-16 pointers, matching the wide-character WinHTTP API; the returned proxy
 * strings are kept as pointers, read by the caller and freed with GlobalFree. Both structs use
 * sequential layout, so field order and widths must match the native structures, with each DWORD
 * marshaled as a 4-byte unsigned value and fAutoLoginIfChallenged as a 4-byte BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace CalleZo.WebProxyProcessing
{
    /// <summary>
    /// Class that enables calls to WinHttp functions needed by Reporter.exe.
    /// </summary>
    [ComVisible(false)]
    class WinHttpApi
    {
        // "auto", "user"                - User agent to identify the application. The WinHTTP functions
        //                                 support Unicode, and this parameter is Unicode (WCHAR). Maximum
        //                                 field length is 256 WCHARs.

        // WINHTTP_ACCESS_TYPE_DEFAULT_PROXY - Indicates the application requires Web Proxy Auto-Discovery (WPAD) [Services].

        public const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY   = 0;

        // WINHTTP_AUTOPROXY_AUTO_DETECT, 

        // A bit field value that specifies that WinHTTP should use a combination of DHCP and/or DNS as defined by dwAutoDetectFlags.

        public const int WINHTTP_AUTOPROXY_AUTO_DETECT       = 1;

        // WINHTTP_AUTOPROXY_CONFIG_URL, 

        // Set lpszAutoConfigUrl to a null-terminated string that contains a URL for the Proxy Auto-Config file. The URL can specify an FTP, HTTP or HTTPS protocol file
        // If dwFlags is set to this value, lpszAutoConfigUrl must not be NULL.

        public const int WINHTTP_AUTOPROXY_CONFIG_URL        = 2;

        // Use DHCP to discover the Proxy Auto-Config file.

        public const int WINHTTP_AUTO_DETECT_TYPE_DHCP       = 0x00000001;

        // Use DNS to discover the Proxy Auto-Config file.

        public const int WINHTTP_AUTO_DETECT_TYPE_DNS_A      = 0x00000002;
    
        /// <summary>
        /// WinHttpGetProxyForUrl interface for discovering the correct proxy to use to reach a URL.
        /// </summary>
        /// <param name="hSession">
        /// WinHttpOpen handle. When the auto-proxy script invokes callback
        /// functions that require a session handle- such as functions for retrieving user
        /// options and performing non-blocking I/O- WinHTTP uses this session handle.
        /// </param>
        /// <param name="lpcwszUrl">
        /// URL to be evaluated
        /// </param>
        /// <param name="pAutoProxyOptions">
        /// Pointer to a structure that contains auto-proxy options.
        /// </param>
        /// <param name="pProxyInfo">Returns discovered proxy info. If the call succeeds, the application
        /// is responsible for freeing any returned non-NULL proxy string(s) with
        /// GlobalFree.
        /// </param>
        /// <returns>TRUE or FALSE (discovered data is indeterminate if function failed)</returns>
        [DllImport("winhttp.dll", CharSet = CharSet.Unicode, SetLastError=true)]
        public static extern bool WinHttpGetProxyForUrl(
              IntPtr hSession,
              string lpcwszUrl,
              ref WinHttpAutoProxyOptions pAutoProxyOptions,
              ref WinHttpProxyInfo pProxyInfo);

        /// <summary>
        /// WinHttpOpen - Opens a session for proxy discovery
        /// </summary>
        /// <param name="pwszUserAgent">User agent string for identifying the application.</param>
        /// <param name="dwAccessType">Flag indicating access type , e.g. WINHTTP_ACCESS_TYPE_DEFAULT_PROXY</param>
        /// <param name="pwszProxyName">Name of the proxy. NOTE: Used only when dwAccessType is
        /// WINHTTP_ACCESS_TYPE_NAMED_PROXY, otherwise pass System.IntPtr.Zero</param>
        /// <param name="pwszProxyBypass">List of host names or IP addresses, optionally containing port numbers,
        /// that should connect directly instead of through the proxy specified by pwszProxyName.
        /// NOTE: Used only when dwAccessType is WINHTTP_ACCESS_TYPE_NAMED_PROXY, otherwise pass 
        /// System.IntPtr.Zero </param>
        /// <param name="dwFlags">Flags extended_info. This parameter can be one of the values listed
        /// in the following table.</param>
        /// <returns>
        /// If the function succeeds, it returns a valid session handle. If the function
        /// fails, it returns NULL. To retrieve error information, call GetLastError.
        /// </returns>
        [DllImport("winhttp.dll",
            CharSet = CharSet.Unicode,
            SetLastError=true)]
        public static extern IntPtr WinHttpOpen(
            string pwszUserAgent,
            int dwAccessType,
            IntPtr pwszProxyName,
            IntPtr pwszProxyBypass,
            int dwFlags);

        /// <summary>
        /// WinHttpCloseHandle - Closes a session for proxy discovery
        /// </summary>
        /// <param name="hInternet">Session handle return from WinHttpOpen.</param>
        /// <returns>TRUE or FALSE</returns>
        [DllImport("winhttp.dll",
            CharSet = CharSet.Unicode,
            SetLastError=true)]
        public static extern bool WinHttpCloseHandle(
            IntPtr hInternet);

        /// <summary>
        /// GetLastError function retrieves the calling thread's last-error code value.
        /// </summary>
        /// <returns>Returns calling thread's last-error</returns>
        [DllImport("kernel32.dll", SetLastError = false)]
        public static extern int GetLastError();

        /// <summary>
        /// GlobalFree frees the proxy strings that WinHttpGetProxyForUrl returns.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// Contains auto-proxy options used by WinHttpGetProxyForUrl.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WinHttpAutoProxyOptions
        {
            /// <summary>
            /// A set of bit flags that specifies the options that will be used to
            /// determine the proxy URL. The flags are as follows.
            /// 1) WINHTTP_AUTOPROXY_AUTO_DETECT: A bit field value that specifies
            /// that WinHTTP should use a combination of DHCP and/or DNS as defined
            /// by dwAutoDetectFlags.
            /// 2) WINHTTP_AUTOPROXY_CONFIG_URL: Set lpszAutoConfigUrl to a
            /// null-terminated string that contains a URL for the Proxy Auto-Config file.
            /// The URL can specify an FTP, HTTP or HTTPS protocol file
            /// If dwFlags is set to this value, lpszAutoConfigUrl must not be
            /// NULL.
            /// 3) WINHTTP_AUTOPROXY_HOST_KEEPCASE: Specifies that the host name
            /// should be left unmodified when querying the Proxy Auto-Config script via an
            /// HTTP GET. This value is not supported for FTP access.
            /// 4) WINHTTP_AUTOPROXY_HOST_LOWERCASE: Specifies that the host name
            /// should be converted to all lowercase letters when querying the Proxy
            /// Auto-Config script via an HTTP GET. This value is not supported for FTP
            /// access.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwFlags;

            /// <summary>
            /// The flag(s) to indicate discovery method. The
            /// autoproxy helper first will try DHCP if this flag is specified, then DNS-A if that
            /// fails. This member is ignored unless the WINHTTP_AUTOPROXY_AUTO_DETECT flag is
            /// set in dwFlags. The flags are as follows.
            /// 1) WINHTTP_AUTO_DETECT_TYPE_DHCP: Use DHCP to discover the Proxy
            /// Auto-Config file.
            /// 2) WINHTTP_AUTO_DETECT_TYPE_DNS_A: Use DNS to discover the Proxy
            /// Auto-Config file.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwAutoDetectFlags;

            /// <summary>
            /// Marshaled as a pointer to a UTF-16 string; GetProxyForUrl sets it only in config-URL
            /// mode and otherwise leaves it null.
            /// </summary>
            public String lpszAutoConfigUrl;
            /// <summary>
            /// Never assigned by the calling code, so it stays IntPtr.Zero from the zeroed struct;
            /// it has to stay in place to keep later fields at their native offsets.
            /// </summary>
            public IntPtr lpvReserved;

            /// <summary>
            /// Likewise left at zero; removing either reserved field would shift
            /// fAutoLoginIfChallenged and break the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwReserved;

            /// <summary>
            /// A Boolean value that specifies whether WinHTTP should automatically
            /// respond to Windows NT Challenge/Response (NTLM) or Negotiate authentication
            /// challenges with the logged on user's domain credentials when connecting
            /// to a proxy server.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fAutoLoginIfChallenged;
        }

        /// <summary>
        /// Contains the URL of the proxy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WinHttpProxyInfo
        {
            /// <summary>
            /// Access type that indicates how the proxy server is identified, e.g. WINHTTP_ACCESS_TYPE_DEFAULT_PROXY
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwAccessType;
            
            /// <summary>
            /// Null-terminated string that contains the detected proxy URL if the call is successful.
            /// The string should be freed using the Windows function GlobalFree.
            /// </summary>
            public IntPtr lpszProxy;

            /// <summary>
            /// Null-terminated string that contains a whitespace-separated list
            /// that specifies URLs that should be fetched without using the 
            /// specified proxy. If the call is successful, the string should be freed
            /// using the Windows function GlobalFree.
            /// </summary>
            public IntPtr lpszProxyBypass;
        }        
    }
}
