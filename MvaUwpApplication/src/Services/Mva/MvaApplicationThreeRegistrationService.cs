/*
 * Same as the other registration services but returns the third token, which the base class uses
 * when unlocking the feature.
 */
namespace MvaUwpApplication.Services.Mva
{
    public class MvaApplicationThreeRegistrationService : MvaRegistrationServiceBase
    {
        public MvaApplicationThreeRegistrationService(MvaAppShared.Logging.ILoggerService loggerService) : base(loggerService)
        { }

        protected override string token
        {
            get
            {
                return "LAF_TOKEN_THREE_PLACEHOLDER";
            }
        }
    }
}
