using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MvaAppShared.Logging
{
    /// <summary>
    /// Appends each message as one line to the file named by the subclass, one write at a time.
    /// </summary>
    public abstract class FileLoggerBase : ILogger
    {
        private readonly ITaskService _taskService;
        private readonly SemaphoreSlim _writeSemaphore = new SemaphoreSlim(1, 1);

        protected abstract string _filePath { get; }

        protected FileLoggerBase(ITaskService taskService)
        {
            _taskService = taskService;
        }

        public async Task LogAsync(LogMessage message)
        {
            await _writeSemaphore.WaitAsync();
            try
            {
                await _taskService.Run(() => File.AppendAllText(_filePath, message + Environment.NewLine));
            }
            finally
            {
                _writeSemaphore.Release();
            }
        }
    }
}
