/*
 * Answers requests that the extension app sends over an app service connection. It reads an action
 * code from each message, performs that action against a view model, the log service or the
 * detection time collection, and sends a response. Actions that set values take a JSON argument
 * and deserialize it to the expected type. Actions that read values return an object that goes
 * into the reply. Any exception while reading, handling or replying is logged as critical, and the
 * deferral is completed in every case.
 */
using MvaAppApiShared.Settings;
using MvaAppShared.AppService;
using MvaAppShared.Logging;
using MvaUwpApplication.ConversationalAgent;
using MvaUwpApplication.ViewModels;
using Newtonsoft.Json;
using System;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace MvaUwpApplication.Services.Communication
{
    public class ExtensionAppToUwpCommunicationService: CommunicationServiceBase, IExtensionAppToUwpCommunicationService
    {
        private readonly ILoggerService _loggerService;
        private readonly IPrivacySettingsViewModel _privacySettingsViewModel;
        private readonly IDetectionFlowViewModel _detectionFlowViewModel;
        private readonly IMvaStatusViewModel _mvaStatusViewModel;
        private readonly IDetectionDateTimesCollection _detectionDateTimesCollection;

        public ExtensionAppToUwpCommunicationService(
            ILoggerService loggerService,
            IPrivacySettingsViewModel privacySettingsViewModel,
            IDetectionFlowViewModel detectionFlowViewModel,
            IMvaStatusViewModel mvaStatusViewModel,
            IDetectionDateTimesCollection detectionDateTimesCollection)
        {
            _loggerService = loggerService;
            _privacySettingsViewModel = privacySettingsViewModel;
            _detectionFlowViewModel = detectionFlowViewModel;
            _mvaStatusViewModel = mvaStatusViewModel;
            _detectionDateTimesCollection = detectionDateTimesCollection;
        }

        protected override async void connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            // The deferral keeps the request open across the await; the finally block completes it
            // whether or not handling succeeded.
            var deferral = args.GetDeferral();
            try
            {
                var message = args.Request.Message;
                // The Action entry is unboxed straight to the enum, so a missing key or a value of
                // another type throws and ends in the catch block without a response.
                var netFrameworkToUwpAction = (NetFrameworkToUwpActions)message["Action"];
                var returnedObject = handleMessage(message, netFrameworkToUwpAction);

                // The numeric action is echoed back together with the returned object, which is
                // null for actions that only change state.
                var returnMessage = createReturnMessage((int)netFrameworkToUwpAction, returnedObject);

                await args.Request.SendResponseAsync(returnMessage);
            }
            catch (Exception ex)
            {
                _loggerService.Log($"Exception during handling RequestReceived by NetFrameworkLoggerService: {ex}", MessageSeverity.Critical);
            }
            finally
            {
                deferral.Complete();
            }
        }

        /// <summary>
        /// Returns a value only for the two query actions; every other branch, including unknown
        /// codes, falls through to null.
        /// </summary>
        private object handleMessage(ValueSet message, NetFrameworkToUwpActions action)
        {
            // The argument is read before dispatch, even for actions that ignore it.
            var actionArgument = getActionArguments(message);
            switch (action)
            {
                case NetFrameworkToUwpActions.Log:
                    {
                        // Log payloads are handled in their own try block, so a malformed one is
                        // logged with its text instead of reaching the outer handler.
                        tryLogDeserializedMessage(actionArgument);
                        break;
                    }
                case NetFrameworkToUwpActions.SendingRegisterBackgroundTask:
                    {
                        // The argument must be JSON for a boolean, e.g. "true"; malformed input
                        // throws and is logged as critical by the request handler.
                        _privacySettingsViewModel.RegisterBackgroundTask = JsonConvert.DeserializeObject<bool>(actionArgument);
                        break;
                    }
                case NetFrameworkToUwpActions.GetDetectionDateTimes:
                    {
                        // Returned as is; createReturnMessage puts it into the reply.
                        return _detectionDateTimesCollection.DateTimes;
                    }
                case NetFrameworkToUwpActions.ClearDetectionDateTimes:
                    {
                        _detectionDateTimesCollection.Clear();
                        break;
                    }
                case NetFrameworkToUwpActions.SendingDetectionFlowSettings:
                    {
                        // Replaces the whole settings object with the deserialized one rather than
                        // merging fields.
                        _detectionFlowViewModel.DetectionFlowSettings = JsonConvert.DeserializeObject<DetectionFlowSettings>(actionArgument);
                        break;
                    }
                case NetFrameworkToUwpActions.GetStatusCode:
                    {
                        return _mvaStatusViewModel.StatusCode;
                    }
                default:
                    {
                        // Unknown codes are logged as errors, and the reply carries a null
                        // returned object.
                        _loggerService.Log("Uknown command came from ExtensionApp", MessageSeverity.Error);
                        break;
                    }
            }

            return null;
        }

        private void tryLogDeserializedMessage(string serializedMessage)
        {
            try
            {
                var message = JsonConvert.DeserializeObject<LogMessage>(serializedMessage);
                _loggerService.Log(message);
            }
            catch (Exception ex)
            {
                // The raw payload is embedded in the critical entry so the failing text can be
                // inspected.
                _loggerService.Log($"Exception during deserialization of message: {serializedMessage}. Exception: {ex}", MessageSeverity.Critical);
            }
        }
    }
}
