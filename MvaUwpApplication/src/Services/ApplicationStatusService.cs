/*
 * Tracks where the app stands in its lifecycle: suspension is kept in local app settings, the
 * other flags live in memory, and IsAppNotInForeground combines them.
 */
using Windows.Storage;

namespace MvaUwpApplication.Services
{
    public class ApplicationStatusService : IApplicationStatusService
    {
        public bool IsApplicationSuspended
        {
            get
            {
                // Read from local settings rather than a field, so the value is kept across
                // launches.
                return (bool)Windows.Storage.ApplicationData.Current.LocalSettings.Values["IsSuspended"];
            }
            set
            {
                Windows.Storage.ApplicationData.Current.LocalSettings.Values["IsSuspended"] = value;
            }
        }

        public bool IsApplicationInBackground { get; set; }
        public bool IsMainWindowActivated { get; set; }
        public bool IsMainPageCreated { get; set; }

        public bool IsAppNotInForeground
        {
            get
            {
                return IsApplicationSuspended || IsApplicationInBackground || !IsMainWindowActivated;
            }
        }
    }
}
