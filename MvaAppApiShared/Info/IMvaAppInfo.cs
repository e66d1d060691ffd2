/*
 * Identity of one app: its names, its AppUserModelId, its two channel names and its API port.
 */
namespace MvaAppApiShared.Info
{
    public interface IMvaAppInfo
    {
        string ApplicationName { get; }
        string ApplicationUserModelId { get; }
        string UwpToExtensionAppCommunicationServiceName { get; }
        string ExtensionAppToUwpCommunicationServiceName { get; }
        int ApiCommunicationPort { get; }
    }
}
