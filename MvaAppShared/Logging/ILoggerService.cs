/*
 * Synchronous entry point for logging. The string overload uses severity Default when none is
 * given.
 */
namespace MvaAppShared.Logging
{
    public interface ILoggerService
    {
        void Log(string message, MessageSeverity severity = MessageSeverity.Default);

        void Log(LogMessage message);
    }
}
