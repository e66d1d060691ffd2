/*
 * Declares shared app status flags. IsAppNotInForeground is read-only, so it cannot be set through
 * this interface.
 */
namespace MvaUwpApplication.Services
{
    public interface IApplicationStatusService
    {
        bool IsApplicationSuspended { get; set; }

        bool IsApplicationInBackground { get; set; }

        bool IsMainWindowActivated { get; set; }

        bool IsAppNotInForeground { get; }

        bool IsMainPageCreated { get; set; }
    }
}
