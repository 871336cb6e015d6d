/*
 * Holds a snapshot of the user's proxy settings, read from the configuration singleton's
 * UserSettings when an instance is constructed. The stored password is decrypted during
 * construction, so the object holds plaintext, which ToString leaves out. ReporterWebProxy creates
 * one per DetermineWebProxy call, uses ProxyType to pick a branch, and then reads the properties
 * that branch needs.
 */
using CalleZo.ConfigurationManagement;
using CalleZo.Cryptography;
using System;
using System.Linq;
using System.Text;

namespace CalleZo.WebProxyProcessing
{
    /// <summary>
    /// Represents the user's web proxy configuration information from the .config file.
    /// </summary>
    public class WebProxyInformation
    {
        /// <summary>
        /// Selects the branch in DetermineSystemNetWebProxy, and an unknown value makes that method
        /// throw.
        /// </summary>
        public ProxyType ProxyType { get; internal set; }

        public string UserName { get; internal set; }

        public string DecryptedPassword { get; internal set; }

        /// <summary>
        /// Stays false when the setting is missing or empty.
        /// </summary>
        public bool BypassProxyOnLocal { get; internal set; }

        public string ProxyScriptPath { get; internal set; }

        public string ProxyServer { get; internal set; }

        /// <summary>
        /// Read with a default of 0 when the setting is absent.
        /// </summary>
        public int ProxyPort { get; internal set; }

        /// <summary>
        /// Derfault constructor that initializes WebProxyInformation's property values.
        /// </summary>
        public WebProxyInformation()
        {
            this.ProxyType = ConfigurationManager.Instance.UserSettings.ProxyType;

            // Note: We use ConfigurationManager.Instance.UserSettings instead of "Properties.TalvivioSettings.Default"
            //       because we use some methods in XmlSettingsFileBase to help manage the conifg file like GetSetting() instead
            //       of having them in Properties.TalvivioSettings.

            this.UserName = ConfigurationManager.Instance.UserSettings.GetSetting("ProxyUsername", "");
            string encryptedPassword = ConfigurationManager.Instance.UserSettings.GetSetting("ProxyPassword", "");
            // The stored text is turned into bytes with Encoding.Default, the system ANSI code
            // page on .NET Framework, before decryption; changing this encoding changes the bytes
            // the decryptor receives.
            byte[] encryptedPasswordBytes = Encoding.Default.GetBytes(encryptedPassword);
            this.DecryptedPassword = TalvivioCryptography.DecryptTextFromMemory(encryptedPasswordBytes);

            // A missing or empty value, or "0", means no bypass for local addresses; any other value enables it.
            string bypassProxyOnLocalSetting = ConfigurationManager.Instance.UserSettings.GetSetting("BypassProxyOnLocal", null);
            if (!string.IsNullOrEmpty(bypassProxyOnLocalSetting))
            {
                this.BypassProxyOnLocal = bypassProxyOnLocalSetting != "0";
            }

            // Each of these is used only by the ProxyType branch that needs it, so the null
            // defaults matter only for that branch.
            this.ProxyScriptPath = ConfigurationManager.Instance.UserSettings.GetSetting("ProxyScriptPath", null);
            this.ProxyServer = ConfigurationManager.Instance.UserSettings.GetSetting("ProxyServer", null);
            this.ProxyPort = ConfigurationManager.Instance.UserSettings.GetSettingAsInt("ProxyPort", 0);
        }

        /// <summary>
        /// The ToString implementation for use creating meaningful output information about
        /// this instance's value.
        /// </summary>
        /// <returns>A string describing the value(s) of this instance.</returns>
        public override string ToString()
        {
            // The password is never formatted in, so the result can be written to logs without the
            // plaintext password.
            return String.Format("ProxyType = {0}, UserName = {1}, Password = omitted for" +
                                 " security protection, BypassProxyOnLocal = '{2}', ProxyScriptPath = '{3}'," +
                                 " ProxyServer = '{4}', ProxyPort = '{5}'",
                                 this.ProxyType, this.UserName, this.BypassProxyOnLocal, this.ProxyScriptPath,
                                 this.ProxyServer, this.ProxyPort);
        }        
    }
}
