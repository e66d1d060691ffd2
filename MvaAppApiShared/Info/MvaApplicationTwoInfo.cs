/*
 * Constant IMvaAppInfo values for MvaApplicationTwo. It follows the same naming pattern as the
 * others and uses port 48562, between apps One and Three.
 */
namespace MvaAppApiShared.Info
{
    public class MvaApplicationTwoInfo : IMvaAppInfo
    {
        public string ApplicationName => "MvaApplicationTwo";
        public string ApplicationUserModelId => "MvaApplicationTwo_h6nz2pyxsm49t!App";
        public string UwpToExtensionAppCommunicationServiceName => "MvaApplicationTwo.UwpToExtensionAppService";
        public string ExtensionAppToUwpCommunicationServiceName => "MvaApplicationTwo.ExtensionAppToUwpService";
        public int ApiCommunicationPort => 48562;
    }
}
