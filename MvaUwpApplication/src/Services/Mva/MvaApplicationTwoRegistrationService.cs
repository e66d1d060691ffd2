/*
 * Provides the second token for the inherited unlock call; everything else, including the IsActive
 * check, comes from the base class.
 */
namespace MvaUwpApplication.Services.Mva
{
    public class MvaApplicationTwoRegistrationService : MvaRegistrationServiceBase
    {
        public MvaApplicationTwoRegistrationService(MvaAppShared.Logging.ILoggerService loggerService) : base(loggerService)
        { }

        protected override string token
        {
            get
            {
                return "LAF_TOKEN_TWO_PLACEHOLDER";
            }
        }
    }
}
