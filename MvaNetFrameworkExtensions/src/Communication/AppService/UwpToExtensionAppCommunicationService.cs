/*
 * Answers requests from the UWP app over the AppService. Each request's Action and ActionArguments
 * are read and dispatched under a lock to configuration, AAR service or capability handlers. The
 * result is sent back through createReturnMessage. Get actions return a value, while Set actions
 * deserialize a bool argument, store it and return null. A handler exception is logged and the
 * reply still goes out, carrying null.
 */
using MvaAppApiShared.Info;
using MvaAppApiShared.Settings;
using MvaAppNetFrameworkShared.Models;
using MvaAppNetFrameworkShared.Services;
using MvaAppNetFrameworkShared.Services.WindowsServices;
using MvaAppShared;
using MvaAppShared.AppService;
using MvaAppShared.Logging;
using MvaNetFrameworkExtensions.Services;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace MvaNetFrameworkExtensions.Communication.AppService
{
    public class UwpToExtensionAppCommunicationService : AppServiceCommunicationBase, IUwpToExtensionAppCommunicationService
    {
        private readonly IMvaAppInfo _mvaAppInfo;
        private readonly IAarConfigService _aarConfigService;
        private readonly IAppCapabilityService _appCapabilityService;
        private readonly ILoggerService _loggerService;
        private readonly IAarServiceHandler _aarServiceHandler;
        private readonly IKnownRegsHandler _knownRegsHandler;

        /// <summary>
        /// Lock object that makes handleRequest run one request at a time, even when
        /// RequestReceived events overlap.
        /// </summary>
        private object _actionBlocker = new object();

        public UwpToExtensionAppCommunicationService(
            IMvaAppInfo mvaAppInfo,
            IAarConfigService aarConfigService,
            IAppCapabilityService appCapabilityService,
            ILoggerService loggerService,
            IAarServiceHandler aarServiceHandler,
            ITaskService taskService,
            IKnownRegsHandler knownRegsHandler) : base(taskService)
        {
            _mvaAppInfo = mvaAppInfo;
            _aarConfigService = aarConfigService;
            _appCapabilityService = appCapabilityService;
            _loggerService = loggerService;
            _aarServiceHandler = aarServiceHandler;
            _knownRegsHandler = knownRegsHandler;
        }

        public override Task InitializeConnectionAsync()
        {
            return initializeConnectionAsync(_mvaAppInfo.UwpToExtensionAppCommunicationServiceName);
        }

        /// <summary>
        /// async void is the form the event delegate requires, so exceptions cannot reach a caller;
        /// the deferral and finally block handle cleanup.
        /// </summary>
        protected async override void connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // The deferral keeps the request valid across the await on SendResponseAsync; without
            // it the request could end before the response is sent.
            var deferral = args.GetDeferral();

            try
            {
                var message = args.Request.Message;

                // The boxed Action value is cast straight to the enum; if this or the argument
                // read throws, no response is sent, but the deferral is still completed.
                var action = (UwpToNetFrameworkActions)message["Action"];
                var actionArguments = getActionArguments(message);

                // handleRequest catches its own exceptions, so the code always reaches the
                // response with either a value or null.
                var result = handleRequest(action, actionArguments);

                // The action number is echoed as ActionDone; a null result becomes the JSON text
                // "null".
                var returnMessage = createReturnMessage((int)action, result);

                await args.Request.SendResponseAsync(returnMessage);
            }
            finally
            {
                // Completed in finally so the request is released even when reading the message or
                // sending fails.
                deferral.Complete();
            }
        }

        /// <summary>
        /// Returns the value for a Get action, or null for Set actions, unknown actions and
        /// failures.
        /// </summary>
        private object handleRequest(UwpToNetFrameworkActions action, string actionArguments)
        {
            // The lock spans the whole switch, so a Set cannot interleave with another request's
            // Get or Set.
            lock (_actionBlocker)
            {
                try
                {
                    switch (action)
                    {
                        case UwpToNetFrameworkActions.GetApplicationConfiguration:
                            var config = _aarConfigService.ReadCurrentConfiguration();
                            // A null configuration gives null. Otherwise the first entry whose
                            // application's user model id equals this app's is taken and its Model
                            // is returned, or null when none match.
                            return config?.Where(x => x.Application.ApplicationUserModelId == _mvaAppInfo.ApplicationUserModelId).Select(x => x.Model).FirstOrDefault();
                        case UwpToNetFrameworkActions.UseAarConfiguration:
                            // Reports the UseAarConfigFile flag as it stands.
                            return _knownRegsHandler.UseAarConfigFile;
                        case UwpToNetFrameworkActions.GetAarServiceStatus:
                            // The && short-circuits, so Service is only read when
                            // IsServiceAvailable is true; for example, an available service that
                            // is stopped gives false.
                            return _aarServiceHandler.IsServiceAvailable && _aarServiceHandler.Service.Status == System.ServiceProcess.ServiceControllerStatus.Running;
                        case UwpToNetFrameworkActions.GetMicrophoneAccessForThisDevice:
                            return _appCapabilityService.MicrophoneAccessForThisDevice;
                        case UwpToNetFrameworkActions.GetAllowAppsToAccessYourMicrophone:
                            return _appCapabilityService.AllowAppsToAccessYourMicrophone;
                        case UwpToNetFrameworkActions.GetAllowAppToUseMicrophone:
                            return _appCapabilityService.AllowAppToUseMicrophone;
                        case UwpToNetFrameworkActions.GetAllowAppsToUseVoiceActivation:
                            return _appCapabilityService.AllowAppsToUseVoiceActivation;
                        case UwpToNetFrameworkActions.GetAllowAppsToUseVoiceActivationWhenDeviceIsLocked:
                            return _appCapabilityService.AllowAppsToUseVoiceActivationWhenDeviceIsLocked;
                        case UwpToNetFrameworkActions.GetVoiceActivation:
                            return _appCapabilityService.VoiceActivation;
                        case UwpToNetFrameworkActions.GetVoiceActivationWhenDeviceIsLocked:
                            return _appCapabilityService.VoiceActivationWhenDeviceIsLocked;
                        // Each Set expects the argument to be JSON for a bool, such as "true".
                        // Other text throws, is logged below, leaves the setting unchanged and
                        // yields a null reply.
                        case UwpToNetFrameworkActions.SetMicrophoneAccessForThisDevice:
                            _appCapabilityService.MicrophoneAccessForThisDevice = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                        case UwpToNetFrameworkActions.SetAllowAppsToAccessYourMicrophone:
                            _appCapabilityService.AllowAppsToAccessYourMicrophone = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                        case UwpToNetFrameworkActions.SetAllowAppToUseMicrophone:
                            _appCapabilityService.AllowAppToUseMicrophone = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                        case UwpToNetFrameworkActions.SetAllowAppsToUseVoiceActivation:
                            _appCapabilityService.AllowAppsToUseVoiceActivation = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                        case UwpToNetFrameworkActions.SetAllowAppsToUseVoiceActivationWhenDeviceIsLocked:
                            _appCapabilityService.AllowAppsToUseVoiceActivationWhenDeviceIsLocked = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                        case UwpToNetFrameworkActions.SetVoiceActivation:
                            _appCapabilityService.VoiceActivation = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                        case UwpToNetFrameworkActions.SetVoiceActivationWhenDeviceIsLocked:
                            _appCapabilityService.VoiceActivationWhenDeviceIsLocked = JsonConvert.DeserializeObject<bool>(actionArguments);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Logs the action and the raw argument text together with the exception, then
                    // falls through to return null.
                    _loggerService.Log($"UwpAppCommunicationService: Exception during handling request: {action}, arguments: {actionArguments}. Exception: {e}", MessageSeverity.Error);
                }
            }

            // Reached after any Set case, after a caught exception, or for an action no case
            // matches.
            return null;
        }
    }
}
