// Stand-in for the licence server client library (FlxDotNetClient), transport side. The licence
// server is not available: the channel connects to nothing and every
// message gets no answer, so SendBinaryMessage always returns a null response.
using System;

namespace FlxDotNetClient
{
    public interface IComm : IDisposable
    {
        void SendBinaryMessage(byte[] request, out byte[] response);
    }

    public static class CommFactory
    {
        public static IComm Create(string serverUrl)
        {
            return new UnansweredComm();
        }

        private sealed class UnansweredComm : IComm
        {
            public void SendBinaryMessage(byte[] request, out byte[] response)
            {
                response = null;
            }

            public void Dispose()
            {
            }
        }
    }
}
