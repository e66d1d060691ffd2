/*
 * Constant IMvaAppInfo values for MvaApplicationOne. Both service names are the app name plus a
 * direction suffix, and port 48561 differs from the other apps' ports.
 */
namespace MvaAppApiShared.Info
{
    public class MvaApplicationOneInfo : IMvaAppInfo
    {
        public string ApplicationName => "MvaApplicationOne";
        public string ApplicationUserModelId => "MvaApplicationOne_h6nz2pyxsm49t!App";
        public string UwpToExtensionAppCommunicationServiceName => "MvaApplicationOne.UwpToExtensionAppService";
        public string ExtensionAppToUwpCommunicationServiceName => "MvaApplicationOne.ExtensionAppToUwpService";
        public int ApiCommunicationPort => 48561;
    }
}
