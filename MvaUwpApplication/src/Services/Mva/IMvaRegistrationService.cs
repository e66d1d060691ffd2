/*
 * Declares unlocking of a limited access feature, returning a bool, plus an IsActive flag.
 */
namespace MvaUwpApplication.Services.Mva
{
    public interface IMvaRegistrationService
    {
        bool UnlockLimitedAccessFeature();
        bool IsActive { get; }
    }
}
