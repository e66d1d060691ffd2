using MvaAppNetFrameworkShared.Services.WindowsServices;
using System;

namespace MvaAppNetFrameworkShared.Services
{
    public interface IAarServiceHandler
    {
        bool IsServiceAvailable { get; }
        IWindowsServiceController Service { get; }
    }

    /// <summary>
    /// The Agent Activation Runtime service. It is available when its status can be read; where
    /// there is no service manager (Mono throws NotImplementedException) it is not.
    /// </summary>
    public class AarServiceHandler : IAarServiceHandler
    {
        public AarServiceHandler(IWindowsServiceController windowsServiceController)
        {
            Service = windowsServiceController;
            Service.ServiceName = "AarSvc";
        }

        public IWindowsServiceController Service { get; }

        public bool IsServiceAvailable
        {
            get
            {
                try
                {
                    var status = Service.Status;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
