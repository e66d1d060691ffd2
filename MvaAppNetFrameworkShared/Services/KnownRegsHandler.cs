using Microsoft.Win32;

namespace MvaAppNetFrameworkShared.Services
{
    public interface IKnownRegsHandler
    {
        bool UseAarConfigFile { get; }
    }

    /// <summary>
    /// The registry flag that makes the AAR use its configuration file: the DWORD UseConfigFile,
    /// 1 when forced.
    /// </summary>
    public class KnownRegsHandler : IKnownRegsHandler
    {
        public const string AarKey = @"SOFTWARE\Microsoft\Speech_OneCore\AgentActivationRuntime";

        private readonly IRegistryService _registryService;

        public KnownRegsHandler(IRegistryService registryService)
        {
            _registryService = registryService;
        }

        public bool UseAarConfigFile =>
            _registryService.GetValue(RegistryHive.LocalMachine, AarKey, "UseConfigFile") is int flag && flag == 1;
    }
}
