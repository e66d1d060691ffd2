/*
 * Thin wrapper over System.IO.File, so code that checks for and reads files, such as
 * AarConfigService, can be given a substitute.
 */
using System.IO;

namespace MvaAppNetFrameworkShared.Services
{
    public interface IFileService
    {
        bool Exists(string path);
        string ReadAllText(string path);
    }

    public class FileService : IFileService
    {
        public bool Exists(string path) => File.Exists(path);

        public string ReadAllText(string path) => File.ReadAllText(path);
    }
}
