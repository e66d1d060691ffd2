/*
 * Reads a Windows service's status by name. Each Status read opens a new ServiceController and
 * disposes it, so the status is fetched fresh each time.
 */
using System.ServiceProcess;

namespace MvaAppNetFrameworkShared.Services.WindowsServices
{
    public interface IWindowsServiceController
    {
        string ServiceName { get; set; }
        ServiceControllerStatus Status { get; }
    }

    public class WindowsServiceController : IWindowsServiceController
    {
        public string ServiceName { get; set; }

        public ServiceControllerStatus Status
        {
            get
            {
                // ServiceName must be set first, because the constructor rejects a null or empty
                // name. Reading Status throws when no service has that name.
                using (var controller = new ServiceController(ServiceName))
                {
                    return controller.Status;
                }
            }
        }
    }
}
