/*
 * Unlocks the Windows conversational agent limited access feature with a token from a derived
 * class and keeps the result, so IsActive reports availability afterwards.
 */
using MvaAppShared.Logging;
using Windows.ApplicationModel;

namespace MvaUwpApplication.Services.Mva
{
    public abstract class MvaRegistrationServiceBase : IMvaRegistrationService
    {
        private readonly ILoggerService _loggerService;

        /// <summary>
        /// Holds the result of the latest unlock attempt; each call replaces it.
        /// </summary>
        private LimitedAccessFeatureRequestResult _access;
        protected abstract string token { get; }

        public MvaRegistrationServiceBase(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public bool UnlockLimitedAccessFeature()
        {
            _loggerService.Log($"{nameof(MvaRegistrationServiceBase)}: unlocking Limited Access Feature started", MessageSeverity.Trace);

            _access = LimitedAccessFeatures.TryUnlockFeature(
                "com.microsoft.windows.applicationmodel.conversationalagent_v1",
                token,
                "PUBLISHER_ID_PLACEHOLDER has registered their use of com.microsoft.windows.applicationmodel.conversationalagent_v1 with Microsoft and agrees to the terms of use.");

            // Logged as a warning for any status other than the two available ones, otherwise as
            // trace.
            _loggerService.Log($"{nameof(MvaRegistrationServiceBase)}: Limited Access Feature status: {_access.Status}",
                (_access.Status == LimitedAccessFeatureStatus.Available || _access.Status == LimitedAccessFeatureStatus.AvailableWithoutToken) ? MessageSeverity.Trace : MessageSeverity.Warning);

            return IsActive;
        }

        public bool IsActive
        {
            get
            {
                // Both Available and AvailableWithoutToken count as active; null-conditional
                // access yields false before any unlock attempt.
                return _access?.Status == LimitedAccessFeatureStatus.Available ||
                        _access?.Status == LimitedAccessFeatureStatus.AvailableWithoutToken;
            }
        }
    }
}
