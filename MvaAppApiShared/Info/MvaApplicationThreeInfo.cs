/*
 * Constant IMvaAppInfo values for MvaApplicationThree, built the same way as the other two app
 * infos, with its own port, 48563.
 */
namespace MvaAppApiShared.Info
{
    public class MvaApplicationThreeInfo : IMvaAppInfo
    {
        public string ApplicationName => "MvaApplicationThree";
        public string ApplicationUserModelId => "MvaApplicationThree_h6nz2pyxsm49t!App";
        public string UwpToExtensionAppCommunicationServiceName => "MvaApplicationThree.UwpToExtensionAppService";
        public string ExtensionAppToUwpCommunicationServiceName => "MvaApplicationThree.ExtensionAppToUwpService";
        public int ApiCommunicationPort => 48563;
    }
}
