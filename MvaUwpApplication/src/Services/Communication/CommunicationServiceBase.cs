/*
 * Base for both ends of an app service link: a derived class supplies the request handler,
 * InitializeConnection binds it to a connection, and the helpers build and read messages whose
 * payload travels as a JSON string.
 */
using Newtonsoft.Json;
using System;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace MvaUwpApplication.Services.Communication
{
    public abstract class CommunicationServiceBase
    {
        protected AppServiceConnection _connection;

        protected abstract void connection_RequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args);

        public void InitializeConnection(AppServiceConnection connection)
        {
            _connection = connection;
            // Call once per connection; calling it again on the same connection subscribes the
            // handler a second time.
            _connection.RequestReceived += connection_RequestReceived;
        }

        protected ValueSet createReturnMessage(int action, object returnObject)
        {
            ValueSet message = new ValueSet();
            message.Add("ActionDone", action);
            message.Add("ReturnedObject", JsonConvert.SerializeObject(returnObject));

            return message;
        }

        protected string getActionArguments(ValueSet message)
        {
            // Returns the raw JSON written by createRequestMessage; the caller deserializes it to
            // the type it expects.
            return ((string)message["ActionArguments"]);
        }

        protected ValueSet createRequestMessage(int action, object actionArguments)
        {
            ValueSet message = new ValueSet();
            message.Add("Action", action);
            message.Add("ActionArguments", JsonConvert.SerializeObject(actionArguments));

            return message;
        }
    }
}
