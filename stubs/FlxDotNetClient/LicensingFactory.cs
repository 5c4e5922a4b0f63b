// Stand-in for the licence server client library (FlxDotNetClient), licensing side. It builds a
// capability request from what the caller set (host id, host type and name, rights ids and
// quantities) as plain text bytes, writes nothing into the trusted storage folder, and accepts
// no response: ProcessCapabilityResponse always refuses with an InvalidOperationException.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FlxDotNetClient
{
    /// <summary>
    /// One Licensing object serves as both the ILicensing and its LicenseManager, so the HostType
    /// and HostName set on it, and the rights added to the options, flow into the request text.
    /// </summary>
    public interface ILicensing : IDisposable
    {
        ILicenseManager LicenseManager { get; }
    }

    public interface ILicenseManager
    {
        string HostType { get; set; }

        string HostName { get; set; }

        ICapabilityRequestOptions CreateCapabilityRequestOptions();

        byte[] CreateCapabilityRequest(ICapabilityRequestOptions options);

        ICapabilityResponse ProcessCapabilityResponse(byte[] response);
    }

    public interface ICapabilityRequestOptions
    {
        bool ForceResponse { get; set; }

        void AddRightsId(string rightsId, int count);
    }

    public static class LicensingFactory
    {
        /// <summary>
        /// identityData and trustedStoragePath are ignored here, whereas the real library uses them
        /// for its licensing identity and its trusted storage location.
        /// </summary>
        public static ILicensing GetLicensing(byte[] identityData, string trustedStoragePath, string hostId)
        {
            return new Licensing(hostId);
        }

        private sealed class Licensing : ILicensing, ILicenseManager
        {
            private readonly string hostId;

            public Licensing(string hostId)
            {
                this.hostId = hostId;
            }

            public ILicenseManager LicenseManager => this;

            public string HostType { get; set; }

            public string HostName { get; set; }

            public ICapabilityRequestOptions CreateCapabilityRequestOptions() => new CapabilityRequestOptions();

            public byte[] CreateCapabilityRequest(ICapabilityRequestOptions options)
            {
                var request = (CapabilityRequestOptions)options;
                string rights = string.Join(",", request.RightsIds.Select(r => r.Key + "x" + r.Value));
                return Encoding.UTF8.GetBytes(
                    $"capability-request;hostid={hostId};hosttype={HostType};hostname={HostName};rights={rights};force={request.ForceResponse}");
            }

            public ICapabilityResponse ProcessCapabilityResponse(byte[] response)
            {
                throw new InvalidOperationException("licence server stand-in: no capability response is accepted");
            }

            public void Dispose()
            {
            }
        }

        private sealed class CapabilityRequestOptions : ICapabilityRequestOptions
        {
            public List<KeyValuePair<string, int>> RightsIds { get; } = new List<KeyValuePair<string, int>>();

            public bool ForceResponse { get; set; }

            public void AddRightsId(string rightsId, int count)
            {
                RightsIds.Add(new KeyValuePair<string, int>(rightsId, count));
            }
        }
    }
}
