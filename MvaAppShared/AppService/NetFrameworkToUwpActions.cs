namespace MvaAppShared.AppService
{
    /// <summary>
    /// Requests the companion sends to the app.
    /// </summary>
    public enum NetFrameworkToUwpActions
    {
        Log,
        SendingRegisterBackgroundTask,
        GetDetectionDateTimes,
        ClearDetectionDateTimes,
        SendingDetectionFlowSettings,
        GetStatusCode
    }
}
