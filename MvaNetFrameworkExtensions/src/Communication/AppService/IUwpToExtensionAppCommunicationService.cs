namespace MvaNetFrameworkExtensions.Communication.AppService
{
    /// <summary>
    /// Receiving side of the channel from the store app to this helper.
    /// </summary>
    public interface IUwpToExtensionAppCommunicationService : IAppServiceCommunicationBase
    {
    }
}
