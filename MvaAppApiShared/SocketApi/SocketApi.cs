/*
 * Message shapes for the socket API. A request carries a GUID, a command and its argument
 * serialized as a string. A response carries a GUID, Ok or Error, and a return value serialized as
 * a string.
 */
using System;

namespace MvaAppApiShared.SocketApi
{
    public enum SocketCommand
    {
        GetLocalPath,
        GetDetectionDateTimes,
        GetAppStatus,
        GetPrivacySettings,
        SetPrivacySettings,
        SetAllCapabilities,
        RegisterBgKeywordDetection,
        SetDetectionFlow,
        ResetDetections
    }

    public enum SocketMessageType
    {
        Request,
        Response
    }

    public enum SocketResponseResult
    {
        Ok,
        Error
    }

    public class SocketRequest
    {
        public Guid RequestGuid { get; set; }
        public SocketCommand Command { get; set; }
        public string SerializedObjectToSend { get; set; }
    }

    public class SocketResponse
    {
        public Guid Guid { get; set; }
        public SocketResponseResult Result { get; set; }
        public string SerializedReturnObject { get; set; }
    }
}
