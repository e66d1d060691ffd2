/*
 * Common contract for opening an AppService connection before any message is sent.
 */
using System.Threading.Tasks;

namespace MvaNetFrameworkExtensions.Communication.AppService
{
    public interface IAppServiceCommunicationBase
    {
        Task InitializeConnectionAsync();
    }
}
