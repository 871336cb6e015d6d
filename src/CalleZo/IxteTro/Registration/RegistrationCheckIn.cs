/*
 * Decides whether a registration check-in is needed by checking the user settings that a check-in
 * writes; any missing, outdated or unreadable value means yes.
 */
namespace CalleZo.IxteTro.Registration
{
    using System;

    using CalleZo.Common;
    using CalleZo.Common.Utilities;
    using CalleZo.ConfigurationManagement;
    using CalleZo.Cryptography;

    /// <summary>
    /// RegistrationCheckIn
    /// </summary>
    public class RegistrationCheckIn : CheckInBase
    {
        public RegistrationCheckIn()
            : base("RegistrationCheckIn")
        {
        }

        public bool NeedsRegistrationCheckIn()
        {
            // Checks run in order and the first failing one returns true: Serial present;
            // RegVersion equal to the current product version; RegDate present and decodable;
            // Armor present and equal to the current Armor.
            if (string.IsNullOrWhiteSpace(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.Serial)))
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.RegVersion))
                || !ConfigurationManager.Instance.UserSettings.GetSetting(Settings.RegVersion).Equals(ProductConstants.PRODUCT_VERSION_OUTLOOK))
            {
                return true;
            }
            if (string.IsNullOrEmpty(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.RegDate)))
            {
                return true;
            }

            if (!RegDateHasValidValue(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.RegDate)))
            {
                return true;
            }

            if (string.IsNullOrEmpty(ConfigurationManager.Instance.UserSettings.GetSetting(Settings.Armor)))
            {
                return true;
            }

            if (ConfigurationManager.Instance.UserSettings.GetSetting(Settings.Armor) != ConfigurationManager.Instance.OutlookDefaultEmailAddressArmor)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// RegDate holds encrypted DateTime ticks as text. It is valid only if it decrypts to a
        /// long whose date falls after 1900-01-01, so non-numeric text fails, and so do ticks of 0,
        /// which give year 1.
        /// </summary>
        private bool RegDateHasValidValue(string regDateAsEcnryptedHexString)
        {
            long value;
            bool success = long.TryParse(TalvivioCryptography.DecryptTextFromMemory(ByteArrayConvertors.ConvertHexStringToByteArray(regDateAsEcnryptedHexString)), out value);
            return success && new DateTime(value) > DateTime.Parse("1900-1-1");
        }
    }
}
