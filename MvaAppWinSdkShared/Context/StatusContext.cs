/*
 * Two status flags stored through ILocalSettingsHandler instead of fields. Every read and write
 * goes straight to local settings, so nothing is cached.
 */
namespace MvaAppWinSdkShared.Context
{
    public interface IStatusContext
    {
        bool IsApplicationReady { get; set; }
        bool IsAppDuringDetection { get; set; }
    }

    /// <summary>
    /// Kept in the package's local settings, so every process of the package sees the same status.
    /// </summary>
    public class StatusContext : IStatusContext
    {
        private readonly ILocalSettingsHandler _localSettingsHandler;

        public StatusContext(ILocalSettingsHandler localSettingsHandler)
        {
            _localSettingsHandler = localSettingsHandler;
        }

        public bool IsApplicationReady
        {
            // An unset key reads as false, the default for bool.
            get => _localSettingsHandler.GetValue<bool>(nameof(IsApplicationReady));
            // nameof makes the property name the storage key, so renaming the property changes the
            // key and earlier values are no longer found.
            set => _localSettingsHandler.SetValue(nameof(IsApplicationReady), value);
        }

        public bool IsAppDuringDetection
        {
            get => _localSettingsHandler.GetValue<bool>(nameof(IsAppDuringDetection));
            set => _localSettingsHandler.SetValue(nameof(IsAppDuringDetection), value);
        }
    }
}
