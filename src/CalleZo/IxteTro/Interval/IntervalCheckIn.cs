/*
 * Decides whether a timed check-in is due, from the CheckInInterval setting counted in hours and
 * the stored LastCheckInTime; the check-in itself is the inherited DoCheckIn.
 */
namespace CalleZo.IxteTro.Interval
{
    using System;

    using CalleZo.Common.Logging;
    using CalleZo.Common.Utilities;
    using CalleZo.ConfigurationManagement;
    using CalleZo.Cryptography;

    /// <summary>
    /// IntervalCheckIn
    /// </summary>
    public class IntervalCheckIn : CheckInBase
    {
        public IntervalCheckIn()
            : base("IntervalCheckIn")
        {
        }

        public bool NeedsIntervalCheckIn()
        {
            // A missing setting reads as 0, so without configuration every call reports that a
            // check-in is due.
            int checkinInterval = ConfigurationManager.Instance.Settings.GetSettingAsInt(Settings.CheckInInterval, 0);
            if (checkinInterval < 0)
            {
                LoggingUtil.LogDebug(string.Format("The CheckInInterval setting, {0}, is less than 0 so Interval CheckIns are not done.", checkinInterval));
                return false;
            }

            if (checkinInterval == 0)
            {
                LoggingUtil.LogDebug("The CheckInInterval setting is '0', which signifies that Interval CheckIns are always to be done.");
                return true;
            }

            // LastCheckInTime is written by UpdateCheckInUserSettings after a successful check-in,
            // so an empty value means none has succeeded yet.
            var lastCheckIn = ConfigurationManager.Instance.UserSettings.GetSetting(Settings.LastCheckInTime, string.Empty);
            if (string.IsNullOrWhiteSpace(lastCheckIn))
            {
                LoggingUtil.LogDebug("A CheckIn has not occurred previously, so doing Interval CheckIn now.");
                return true;
            }

            // The stored value is decrypted back to its "yyyy-MM-dd HH:mm:ss" text and parsed.
            // With an interval of 24, a last check-in 30 hours ago is due and one 10 hours ago is
            // not.
            DateTime lastCheckInDate = Convert.ToDateTime(TalvivioCryptography.DecryptTextFromMemory(ByteArrayConvertors.ConvertHexStringToByteArray(lastCheckIn)));
            var totalHours = (DateTime.Now - lastCheckInDate).TotalHours;
            if (totalHours >= checkinInterval)
            {
                LoggingUtil.LogDebug(string.Format("Overdue for a checkin. The last checkin was '{0}'. Doing Interval CheckIn now.", lastCheckInDate));
                return true;
            }

            LoggingUtil.LogDebug(string.Format(" The last checkin was '{0}', so an Interval CheckIn is not needed at this time.", lastCheckInDate));
            return false;
        }
    }
}
