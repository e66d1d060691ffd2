// Stand-in for the Windows app model: the package read from its AppxManifest.xml, package data
// kept on disk per package family, process info, launchers and the unlock check.
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public class PackageId
    {
        public string Name { get; internal set; }
        public string Publisher { get; internal set; }
        public string FamilyName { get; internal set; }
        public PackageVersion Version { get; internal set; }
    }

    public class Package
    {
        private static Package _current;

        private readonly XDocument _manifest;

        private Package(string manifestPath)
        {
            _manifest = XDocument.Load(manifestPath);
            var identity = element("Identity");
            var version = ((string)identity.Attribute("Version")).Split('.').Select(ushort.Parse).ToArray();
            Id = new PackageId
            {
                Name = (string)identity.Attribute("Name"),
                Publisher = (string)identity.Attribute("Publisher"),
                Version = new PackageVersion { Major = version[0], Minor = version[1], Build = version[2], Revision = version[3] }
            };
            Id.FamilyName = $"{Id.Name}_{publisherId(Id.Publisher)}";
            DisplayName = element("DisplayName").Value;
            InstalledLocation = new StorageFolder(Path.GetDirectoryName(manifestPath));
            DataPath = DataPathOf(Id.FamilyName);
        }

        /// <summary>
        /// The package whose AppxManifest.xml is in the running program's folder or the nearest one
        /// above it.
        /// </summary>
        public static Package Current
        {
            get
            {
                if (_current == null)
                {
                    var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    while (folder != null && !File.Exists(Path.Combine(folder.FullName, "AppxManifest.xml")))
                    {
                        folder = folder.Parent;
                    }
                    if (folder == null)
                    {
                        throw new InvalidOperationException("The process has no package identity: no AppxManifest.xml found.");
                    }
                    _current = new Package(Path.Combine(folder.FullName, "AppxManifest.xml"));
                }
                return _current;
            }
        }

        public PackageId Id { get; }

        public string DisplayName { get; }

        public StorageFolder InstalledLocation { get; }

        /// <summary>
        /// Where the package's data lives, shared by every process of the package.
        /// </summary>
        internal string DataPath { get; }

        internal static string DataPathOf(string familyName) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", familyName);

        internal string FullTrustExecutable =>
            (string)_manifest.Descendants().FirstOrDefault(e => e.Name.LocalName == "Extension" && (string)e.Attribute("Category") == "windows.fullTrustProcess")?.Attribute("Executable");

        internal bool DeclaresAppService(string name) =>
            _manifest.Descendants().Any(e => e.Name.LocalName == "AppService" && (string)e.Attribute("Name") == name);

        private XElement element(string localName) => _manifest.Descendants().First(e => e.Name.LocalName == localName);

        /// <summary>
        /// The publisher id of a package family name: the first 8 bytes of the SHA-256 of the
        /// publisher (UTF-16LE), in Crockford's base32.
        /// </summary>
        private static string publisherId(string publisher)
        {
            const string alphabet = "0123456789abcdefghjkmnpqrstvwxyz";
            byte[] hash;
            using (var sha = SHA256.Create())
            {
                hash = sha.ComputeHash(Encoding.Unicode.GetBytes(publisher));
            }
            ulong bits = 0;
            for (int i = 0; i < 8; i++)
            {
                bits = (bits << 8) | hash[i];
            }
            var result = new StringBuilder();
            for (int i = 0; i < 13; i++)
            {
                int shift = 64 - 5 * (i + 1);
                int index = shift >= 0 ? (int)((bits >> shift) & 31) : (int)((bits << 1) & 31);
                result.Append(alphabet[index]);
            }
            return result.ToString();
        }

        /// <summary>
        /// Reads and writes a JSON file in the package's data folder so that other processes of the
        /// package see a whole file, never half of one.
        /// </summary>
        internal static class DataFile
        {
            private static readonly object _lock = new object();

            public static JObject Read(string name)
            {
                lock (_lock)
                {
                    var path = Path.Combine(Current.DataPath, name);
                    for (int attempt = 0; ; attempt++)
                    {
                        try
                        {
                            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                        }
                        catch (Exception) when (attempt < 20)
                        {
                            global::System.Threading.Thread.Sleep(10);
                        }
                    }
                }
            }

            public static void WriteText(string name, string text)
            {
                Directory.CreateDirectory(Current.DataPath);
                File.WriteAllText(Path.Combine(Current.DataPath, name), text);
            }

            public static void Update(string name, Action<JObject> change)
            {
                lock (_lock)
                {
                    var json = Read(name);
                    change(json);
                    var path = Path.Combine(Current.DataPath, name);
                    Directory.CreateDirectory(Current.DataPath);
                    var temporary = path + "." + Process.GetCurrentProcess().Id + ".tmp";
                    File.WriteAllText(temporary, json.ToString());
                    if (File.Exists(path))
                    {
                        File.Replace(temporary, path, null);
                    }
                    else
                    {
                        File.Move(temporary, path);
                    }
                }
            }
        }
    }

    public static class FullTrustProcessLauncher
    {
        /// <summary>
        /// Starts the manifest's full-trust executable under mono.
        /// </summary>
        public static IAsyncAction LaunchFullTrustProcessForCurrentAppAsync()
        {
            var executable = Path.Combine(Package.Current.InstalledLocation.Path, Package.Current.FullTrustExecutable.Replace('\\', Path.DirectorySeparatorChar));
            Process.Start(new ProcessStartInfo("mono", $"\"{executable}\"") { UseShellExecute = false });
            return Async.Done();
        }
    }

    public enum LimitedAccessFeatureStatus
    {
        Unavailable,
        Available,
        AvailableWithoutToken,
        Unknown
    }

    public class LimitedAccessFeatureRequestResult
    {
        public LimitedAccessFeatureStatus Status { get; internal set; }
    }

    /// <summary>
    /// The unlock check stays in force: no feature is available here.
    /// </summary>
    public static class LimitedAccessFeatures
    {
        public static LimitedAccessFeatureRequestResult TryUnlockFeature(string featureId, string token, string attestation)
        {
            return new LimitedAccessFeatureRequestResult { Status = LimitedAccessFeatureStatus.Unavailable };
        }
    }

    public class SuspendingDeferral
    {
        /// <summary>
        /// Complete does nothing in this stub; in Windows it tells the system that the app has
        /// finished its suspending work.
        /// </summary>
        public void Complete() { }
    }

    public class SuspendingOperation
    {
        public SuspendingDeferral GetDeferral() => new SuspendingDeferral();
    }

    public class SuspendingEventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }

    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);

    public class EnteredBackgroundEventArgs
    {
    }

    public class LeavingBackgroundEventArgs
    {
    }

    public delegate void EnteredBackgroundEventHandler(object sender, EnteredBackgroundEventArgs e);

    public delegate void LeavingBackgroundEventHandler(object sender, LeavingBackgroundEventArgs e);
}

namespace Windows.Storage
{
    using Windows.ApplicationModel;

    public class ApplicationData
    {
        private static ApplicationData _current;

        public static ApplicationData Current => _current ?? (_current = new ApplicationData());

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();

        public StorageFolder LocalFolder
        {
            get
            {
                var path = Path.Combine(Package.Current.DataPath, "LocalState");
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }

    public class ApplicationDataContainer
    {
        /// <summary>
        /// This stub's Values offers only the indexer, ContainsKey and Remove, not the rest of the
        /// Windows property set, such as Keys, Count or Clear.
        /// </summary>
        public ApplicationDataContainerSettings Values { get; } = new ApplicationDataContainerSettings();
    }

    /// <summary>
    /// The package's settings, kept on disk and shared by every process of the package; each
    /// value keeps its type. A missing key reads as null.
    /// </summary>
    public class ApplicationDataContainerSettings
    {
        private const string FileName = "settings.json";

        public object this[string key]
        {
            get
            {
                var value = Package.DataFile.Read(FileName)[key] as JObject;
                return value == null ? null : TypedValue.FromJson(value);
            }
            set => Package.DataFile.Update(FileName, json => json[key] = TypedValue.ToJson(value));
        }

        public bool ContainsKey(string key) => Package.DataFile.Read(FileName).ContainsKey(key);

        public bool Remove(string key)
        {
            bool removed = false;
            Package.DataFile.Update(FileName, json => removed = json.Remove(key));
            return removed;
        }
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public class StorageFile : IStorageFile
    {
        internal StorageFile(string path) { Path = path; }
        public string Name => global::System.IO.Path.GetFileName(Path);
        public string Path { get; }
    }

    public class StorageFolder : IStorageItem
    {
        internal StorageFolder(string path) { Path = path; }
        public string Name => global::System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            var path = global::System.IO.Path.Combine(Path, name);
            // A missing folder throws at the call, before any operation is returned; Windows
            // instead fails the returned operation with FileNotFoundException.
            if (!Directory.Exists(path))
            {
                throw new FileNotFoundException("No such folder", path);
            }
            return Async.Result(new StorageFolder(path));
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            var path = global::System.IO.Path.Combine(Path, name);
            // A missing file throws at the call, before any operation is returned; Windows instead
            // fails the returned operation with FileNotFoundException.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("No such file", path);
            }
            return Async.Result(new StorageFile(path));
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
        {
            var path = global::System.IO.Path.Combine(Path, desiredName);
            for (int i = 2; option == CreationCollisionOption.GenerateUniqueName && File.Exists(path); i++)
            {
                path = global::System.IO.Path.Combine(Path, $"{(global::System.IO.Path.GetFileNameWithoutExtension(desiredName))} ({i}){(global::System.IO.Path.GetExtension(desiredName))}");
            }
            // An existing file throws IOException at the call, whereas Windows fails the returned
            // operation.
            if (option == CreationCollisionOption.FailIfExists && File.Exists(path))
            {
                throw new IOException($"{path} exists");
            }
            if (option != CreationCollisionOption.OpenIfExists || !File.Exists(path))
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return Async.Result(new StorageFile(path));
        }
    }
}

namespace Windows.System
{
    using Windows.Storage;

    public static class Launcher
    {
        /// <summary>
        /// Opens the folder in the desktop's file browser; false where there is none.
        /// </summary>
        public static IAsyncOperation<bool> LaunchFolderAsync(StorageFolder folder)
        {
            try
            {
                Process.Start(new ProcessStartInfo("xdg-open", $"\"{folder.Path}\"") { UseShellExecute = false });
                return Async.Result(true);
            }
            catch (Exception)
            {
                return Async.Result(false);
            }
        }
    }
}

namespace Windows.System.Diagnostics
{
    public class ProcessDiagnosticInfo
    {
        public uint ProcessId { get; private set; }

        public static ProcessDiagnosticInfo GetForCurrentProcess() =>
            new ProcessDiagnosticInfo { ProcessId = (uint)Process.GetCurrentProcess().Id };
    }
}
