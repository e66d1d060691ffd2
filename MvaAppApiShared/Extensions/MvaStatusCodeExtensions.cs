/*
 * Maps each status code to the sentence the app shows the user. Ok tells the user the app is ready
 * for the keyword. The one warning asks for a restart. Each failure text names the session, model,
 * privacy setting or AAR condition that blocks detection.
 */
namespace MvaAppApiShared.Extensions
{
    public static class MvaStatusCodeExtensions
    {
        public static string GetUserFriendlyText(this MvaStatusCode statusCode)
        {
            switch (statusCode)
            {
                case MvaStatusCode.Ok:
                    return "OK - ready for the keyword";
                // This is the only Warning_ member, so its text asks for an action instead of
                // reporting a failure.
                case MvaStatusCode.Warning_RestartRequired:
                    return "Restart the application to apply the changes";
                case MvaStatusCode.Fail_CannotCreateSession:
                    return "Cannot create the conversational agent session";
                case MvaStatusCode.Fail_NoOrInvalidKeywordActivationModel:
                    return "No or invalid keyword activation model";
                case MvaStatusCode.Fail_MicrophoneAccessForThisDevice:
                    return "Microphone access for this device is off";
                case MvaStatusCode.Fail_AllowAppsToAccessYourMicrophone:
                    return "Apps are not allowed to access your microphone";
                case MvaStatusCode.Fail_AllowAppToUseMicrophone:
                    return "This app is not allowed to use the microphone";
                case MvaStatusCode.Fail_AllowAppsToUseVoiceActivation:
                    return "Apps are not allowed to use voice activation";
                case MvaStatusCode.Fail_DetectWhenDeviceIsLocked:
                    return "Voice activation is off for this app";
                case MvaStatusCode.Fail_AmbientRecognitionEnabled:
                    return "Keyword detection in the background is not registered";
                case MvaStatusCode.Fail_AarConfigForced:
                    return "The AAR configuration file is not in use";
                case MvaStatusCode.Fail_AarServiceRunning:
                    return "The AAR service is not running";
                // Every MvaStatusCode member has its own case, so only an integer cast to the enum
                // that matches no member reaches this branch. Enum.ToString then returns the
                // number, so (MvaStatusCode)42 gives "42".
                default:
                    return statusCode.ToString();
            }
        }
    }
}
