/*
 * One log destination. Each implementation writes a LogMessage asynchronously.
 */
using System.Threading.Tasks;

namespace MvaAppShared.Logging
{
    public interface ILogger
    {
        Task LogAsync(LogMessage message);
    }
}
