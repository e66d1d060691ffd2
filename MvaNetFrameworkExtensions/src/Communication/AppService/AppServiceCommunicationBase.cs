/*
 * Wraps a Windows AppService connection to a service in the app's own package, opening it with
 * retries and exchanging JSON-wrapped messages over it. A subclass passes its service name to
 * initializeConnectionAsync from InitializeConnectionAsync. Until the open succeeds,
 * sendMessageAsync waits on the _isConnected flag. Requests carry Action and ActionArguments, and
 * replies carry ActionDone and ReturnedObject, with each object sent as a JSON string. Incoming
 * requests go to the overridable connection_RequestReceived.
 */
using MvaAppShared;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace MvaNetFrameworkExtensions.Communication.AppService
{
    public abstract class AppServiceCommunicationBase : IAppServiceCommunicationBase
    {
        #region Global Variables

        protected readonly ITaskService _taskService;

        /// <summary>
        /// Created in initializeConnectionAsync and null before it runs, which is why
        /// sendMessageAsync first waits for _isConnected.
        /// </summary>
        protected AppServiceConnection _connection;

        protected bool _isConnected;

        #endregion

        #region Abstract Part

        public abstract Task InitializeConnectionAsync();

        #endregion

        #region Constructors

        public AppServiceCommunicationBase(ITaskService taskService)
        {
            _taskService = taskService;
        }

        #endregion

        #region Helperfuntions

        protected async Task initializeConnectionAsync(string appServiceName)
        {
            _connection = new AppServiceConnection();
            _connection.AppServiceName = appServiceName;
            // The package family is the current package's own, so the named service must belong to
            // this same package.
            _connection.PackageFamilyName = Package.Current.Id.FamilyName;
            _connection.RequestReceived += connection_RequestReceived;

            // tryConnectAsync returns true on failure, so this loop keeps retrying, pausing
            // between tries, until an open succeeds; there is no retry limit.
            while (await tryConnectAsync(_connection))
            {
                await _taskService.Delay(1000);
            }

            _isConnected = true;
        }

        /// <summary>
        /// A null returnObject is serialized as the JSON text "null", so a reply always has a
        /// ReturnedObject string.
        /// </summary>
        protected ValueSet createReturnMessage(int action, object returnObject)
        {
            var message = new ValueSet();
            message.Add("ActionDone", action);
            message.Add("ReturnedObject", JsonConvert.SerializeObject(returnObject));

            return message;
        }

        /// <summary>
        /// The message is built first, then the call polls _isConnected every 200 until
        /// initialization finishes; a send made before InitializeConnectionAsync starts keeps
        /// waiting.
        /// </summary>
        protected async Task<AppServiceResponse> sendMessageAsync(int action, object objectToSend)
        {
            var message = createRequestMessage(action, objectToSend);

            while (!_isConnected)
            {
                await _taskService.Delay(200);
            }

            return await _connection.SendMessageAsync(message);
        }

        protected ValueSet createRequestMessage(int action, object objectToSend)
        {
            var message = new ValueSet();
            message.Add("Action", action);
            message.Add("ActionArguments", JsonConvert.SerializeObject(objectToSend));

            return message;
        }

        /// <summary>
        /// Reads the key written by createRequestMessage; the cast expects the JSON string stored
        /// there.
        /// </summary>
        protected string getActionArguments(ValueSet message)
        {
            return (string)message["ActionArguments"];
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// The base ignores incoming requests; subclasses that answer requests override this.
        /// </summary>
        protected virtual void connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args) { }

        #endregion

        #region PrivateFunctions

        private async Task<bool> tryConnectAsync(AppServiceConnection appServiceConnection)
        {
            bool result;
            try
            {
                // True means the open did not succeed, matching the retry loop's condition.
                result = await _connection.OpenAsync() != AppServiceConnectionStatus.Success;
            }
            catch
            {
                // A thrown exception also counts as a failed open, so the caller retries instead
                // of failing.
                result = true;
            }

            return result;
        }

        #endregion
    }
}
