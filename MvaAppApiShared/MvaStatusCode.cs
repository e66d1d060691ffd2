/*
 * Outcome of checking whether an app can detect its keyword: one success, one warning and ten
 * failures. MvaStatusCodeExtensions turns each into user text.
 */
namespace MvaAppApiShared
{
    public enum MvaStatusCode
    {
        /// <summary>
        /// Ok is 0, the enum's default value.
        /// </summary>
        Ok,
        Warning_RestartRequired,
        Fail_CannotCreateSession,
        Fail_NoOrInvalidKeywordActivationModel,
        Fail_MicrophoneAccessForThisDevice,
        Fail_AllowAppsToAccessYourMicrophone,
        Fail_AllowAppToUseMicrophone,
        Fail_AllowAppsToUseVoiceActivation,
        Fail_DetectWhenDeviceIsLocked,
        Fail_AmbientRecognitionEnabled,
        Fail_AarConfigForced,
        Fail_AarServiceRunning
    }
}
