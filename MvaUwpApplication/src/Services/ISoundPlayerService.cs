/*
 * Declares a sound player with a single awaitable, parameterless play call.
 */
using System.Threading.Tasks;

namespace MvaUwpApplication.Services
{
    public interface ISoundPlayerService
    {
        Task PlayAsync();
    }
}
