/*
 * Fans each log message out to every registered logger, handing each logger's write to the task
 * service rather than running it on the caller's thread.
 */
using MvaAppShared;
using MvaAppShared.Logging;
using MvaUwpApplication.DependencyInjection;
using System.Collections.Generic;

namespace MvaUwpApplication.Logging
{
    public class LoggerService : ILoggerService
    {
        private readonly ITaskService _taskService;

        public LoggerService(ITaskService taskService)
        {
            _taskService = taskService;
        }

        public void Log(string message, MessageSeverity severity)
        {
            // The string overload wraps text and severity into a LogMessage and follows the same
            // path.
            Log(new LogMessage(message, severity));
        }

        public void Log(LogMessage message)
        {
            // The logger list is resolved from the container on every call, not cached.
            foreach (var logger in DependencyResolver.GetInstance().Get<IEnumerable<ILogger>>())
            {
                _taskService.Run(() =>
                {
                    logger.LogAsync(message);
                });
            }
        }
    }
}
