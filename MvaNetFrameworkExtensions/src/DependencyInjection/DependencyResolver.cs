/*
 * Builds one Ninject kernel with every binding the extension process uses and hands out instances
 * from it. GetInstance creates the resolver on its first call, which registers all the bindings,
 * and Get<T> resolves through that kernel. Bindings marked InSingletonScope give one shared
 * instance per kernel, while the others create a new instance on each resolution. The IMvaAppInfo
 * binding is chosen by the package's display name.
 */
using MvaNetFrameworkExtensions;
using MvaNetFrameworkExtensions.Communication.AppService;
using MvaNetFrameworkExtensions.Logging;
using MvaAppShared;
using MvaAppApiShared;
using MvaAppNetFrameworkShared.Services;
using MvaAppWinSdkShared.Context;
using MvaNetFrameworkExtensions.Communication.SocketApi;
using MvaNetFrameworkExtensions.Services;
using MvaAppApiShared.Services;
using MvaAppNetFrameworkShared.Services.WindowsServices;
using MvaAppShared.Logging;
using Ninject;
using Windows.ApplicationModel;
using MvaAppApiShared.Info;

namespace MvaNetFrameworkExtensions.DependencyInjection
{
    public class DependencyResolver
    {
        IKernel _kernel;
        private static DependencyResolver _instance;

        private DependencyResolver()
        {
            _kernel = new StandardKernel();

            _kernel.Bind<IUwpToExtensionAppCommunicationService>().To<UwpToExtensionAppCommunicationService>().InSingletonScope();
            _kernel.Bind<IExtensionAppToUwpCommunicationService>().To<ExtensionAppToUwpCommunicationService>().InSingletonScope();
            _kernel.Bind<ILoggerService>().To<UwpAppLoggerService>().InSingletonScope();
            _kernel.Bind<IFileService>().To<FileService>();
            _kernel.Bind<IAarConfigService>().To<AarConfigService>().InSingletonScope();
            _kernel.Bind<IRegistryService>().To<RegistryService>();
            _kernel.Bind<IWindowsServiceController>().To<WindowsServiceController>();
            _kernel.Bind<IPrivacySettingsService>().To<PrivacySettingsService>();
            _kernel.Bind<IAppCapabilityService>().To<AppCapabilityService>();
            _kernel.Bind<NetFrameworkExtensionsContext>().ToSelf().InSingletonScope();
            // Transient, but SocketApiService is a singleton, so the server it receives is created
            // once along with it.
            _kernel.Bind<TerminatorProtocolServer>().ToSelf();
            _kernel.Bind<ISocketApiService>().To<SocketApiService>().InSingletonScope();
            _kernel.Bind<ILocalSettingsHandler>().To<LocalSettingsHandler>().InSingletonScope();
            _kernel.Bind<ITaskService>().To<TaskService>();
            _kernel.Bind<IMvaApplicationInfoHolder>().To<MvaApplicationInfoHolder>().InSingletonScope();
            _kernel.Bind<IKeywordActivationModelHelper>().To<KeywordActivationModelHelper>().InSingletonScope();
            _kernel.Bind<IAarServiceHandler>().To<AarServiceHandler>().InSingletonScope();
            _kernel.Bind<IStatusContext>().To<StatusContext>().InSingletonScope();
            _kernel.Bind<IKnownRegsHandler>().To<KnownRegsHandler>();
            _kernel.Bind<ITimeService>().To<TimeService>();

            // Each listed display name selects its own IMvaAppInfo. Any other name leaves the
            // interface unbound, so Ninject cannot resolve types that take it, such as
            // SocketApiService and AppCapabilityService.
            switch (Package.Current.DisplayName)
            {
                case "MvaApplicationOne":
                    _kernel.Bind<IMvaAppInfo>().To<MvaApplicationOneInfo>();
                    break;
                case "MvaApplicationTwo":
                    _kernel.Bind<IMvaAppInfo>().To<MvaApplicationTwoInfo>();
                    break;
                case "MvaApplicationThree":
                    _kernel.Bind<IMvaAppInfo>().To<MvaApplicationThreeInfo>();
                    break;
                default:
                    break;
            }

        }

        // Gets the instance of Dependency Resolver
        public static DependencyResolver GetInstance()
        {
            // Built on the first call and reused afterwards, so the kernel and its singletons last
            // for the whole process.
            if (_instance == null)
            {
                _instance = new DependencyResolver();
            }

            return _instance;
        }

        // Used to resolve the object to its requested type
        public T Get<T>() {
            // Resolving builds the whole constructor graph; for example, getting
            // NetFrameworkExtensionsContext also creates SocketApiService and, through the
            // context's constructor, starts both connections.
            return _kernel.Get<T>();
        }
    }
}
