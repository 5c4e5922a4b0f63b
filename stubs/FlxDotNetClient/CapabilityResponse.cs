// Stand-in for the licence server client library (FlxDotNetClient), response side: the shapes of
// a capability response and its statuses, as the callers read them. The stand-in never creates
// a response (see LicensingFactory and CommFactory), so nothing here holds values.
using System.Collections.Generic;

namespace FlxDotNetClient
{
    public enum MessageStatusCode
    {
    }

    public enum ResponseStatusType
    {
    }

    public interface IResponseStatus
    {
        ResponseStatusType Type { get; }

        string TypeDescription { get; }

        MessageStatusCode Code { get; }

        string CodeDescription { get; }

        string Details { get; }
    }

    public interface ICapabilityResponse
    {
        string CorrelationId { get; }

        IList<IResponseStatus> Status { get; }

        IDictionary<string, IList<string>> HostIds { get; }
    }
}
