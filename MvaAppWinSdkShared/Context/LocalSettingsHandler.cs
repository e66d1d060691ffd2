using Windows.Storage;

namespace MvaAppWinSdkShared.Context
{
    public interface ILocalSettingsHandler
    {
        /// <summary>
        /// The type's default when the key is unset.
        /// </summary>
        T GetValue<T>(string key);
        T GetValue<T>(string key, T defaultValue);
        void SetValue<T>(string key, T value);
    }

    /// <summary>
    /// Typed access to the package's local settings.
    /// </summary>
    public class LocalSettingsHandler : ILocalSettingsHandler
    {
        public T GetValue<T>(string key) => GetValue(key, default(T));

        public T GetValue<T>(string key, T defaultValue)
        {
            var value = ApplicationData.Current.LocalSettings.Values[key];
            return value is T typedValue ? typedValue : defaultValue;
        }

        public void SetValue<T>(string key, T value)
        {
            ApplicationData.Current.LocalSettings.Values[key] = value;
        }
    }
}
