using System;

namespace CalleZo.Common
{
    // Talvivio specific globals class
    public static class Globals
    {
        /// <summary>
        /// Cached application object; OutlookDefaultUsersDisplayName is only refreshed when this
        /// property is assigned.
        /// </summary>
        static Microsoft.Office.Interop.Outlook.Application _outlookApplication = null;
        /// <summary>
        /// Sets the Outlook.Application object into the Globals object.
        /// Also sets OutlookDefaultUsersDisplayName.
        /// </summary>
        public static Microsoft.Office.Interop.Outlook.Application OutlookApplication
        {
            set
            {
                _outlookApplication = value;

                // A null assignment clears the cached display name so it never outlives the
                // application it came from.
                if (_outlookApplication == null)
                {
                    _outlookDefaultUsersDisplayName = String.Empty;
                    return;
                }

                // Read once here through Session.CurrentUser; later changes to the session user
                // are not picked up until the property is set again.
                _outlookDefaultUsersDisplayName = _outlookApplication.Session.CurrentUser.Name;
            }
            get
            {
                return _outlookApplication;
            }
        }

        /// <summary>
        /// Independent of OutlookApplication; nothing here derives it from the session.
        /// </summary>
        public static string OutlookDefaultUsersEmailAddress { get; set; }

        internal static string _outlookDefaultUsersDisplayName = String.Empty;
        /// <summary>
        /// Gets the OutlookDefaultUsersDisplayName.  OutlookApplication property must be set prior to calling.
        /// </summary>
        public static string OutlookDefaultUsersDisplayName
        {
            get
            {
                return _outlookDefaultUsersDisplayName;
            }
        }

        public static Microsoft.Office.Interop.Outlook._MailItem OutlookMailItem { get; set; }

        public static Microsoft.Office.Interop.Outlook._MeetingItem OutlookMeetingItem { get; set; }
    }
}
