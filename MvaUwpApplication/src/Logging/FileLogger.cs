/*
 * Gives the shared file logger base a concrete log file location for this app.
 */
using MvaAppApiShared.Info;
using MvaAppShared;
using MvaAppShared.Logging;
using System.IO;
using Windows.Storage;

namespace MvaUwpApplication.Logging
{
    public class FileLogger : FileLoggerBase
    {
        protected override string _filePath { get; }

        public FileLogger(IMvaAppInfo mvaAppInfo, ITaskService taskService) : base(taskService)
        {
            // The path is fixed once at construction: an application name App gives App_logs.txt
            // inside the app's local data folder.
            _filePath = Path.Combine(ApplicationData.Current.LocalFolder.Path, $"{mvaAppInfo.ApplicationName}_logs.txt");
        }
    }
}
