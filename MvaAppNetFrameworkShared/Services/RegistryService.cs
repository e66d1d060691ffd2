/*
 * Each call opens the hive in the default view and disposes both keys before returning. GetValue
 * only opens existing keys, while SetValue creates any that are missing.
 */
using Microsoft.Win32;

namespace MvaAppNetFrameworkShared.Services
{
    public interface IRegistryService
    {
        /// <summary>
        /// Null when the key or the value does not exist.
        /// </summary>
        object GetValue(RegistryHive hive, string keyPath, string valueName);

        /// <summary>
        /// Creates the key when it does not exist.
        /// </summary>
        void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind);
    }

    public class RegistryService : IRegistryService
    {
        public object GetValue(RegistryHive hive, string keyPath, string valueName)
        {
            // With RegistryView.Default, a 32-bit process on 64-bit Windows sees the 32-bit view
            // of the hive.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.OpenSubKey(keyPath))
            {
                // OpenSubKey returns null for a missing key, and the null-conditional turns that
                // into a null result. RegistryKey.GetValue also returns null for a missing value.
                return key?.GetValue(valueName);
            }
        }

        public void SetValue(RegistryHive hive, string keyPath, string valueName, object value, RegistryValueKind kind)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = baseKey.CreateSubKey(keyPath))
            {
                // CreateSubKey opens the key for writing and creates any missing part of the path,
                // so key is set here. The kind argument decides the stored registry type.
                key.SetValue(valueName, value, kind);
            }
        }
    }
}
