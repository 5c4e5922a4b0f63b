using System.Threading;

namespace DriveApplication
{
    /// <summary>
    /// One request to the drive: queued on the MessageExecutor, which sends it and hands the
    /// response back through NotifyOnResponse.
    /// </summary>
    class Transaction
    {
        private const int ResponseTimeout = 15000;

        internal byte[] _request;
        private byte[] response;
        private readonly AutoResetEvent responseReceived = new AutoResetEvent(false);

        /// <summary>
        /// Blocks until the response arrives. Returns null when the drive gave none, or when none
        /// came within the timeout.
        /// </summary>
        internal byte[] ExecuteTransaction(byte[] request)
        {
            _request = request;
            response = null;
            MessageExecutor.RegisterTransaction(this);
            return responseReceived.WaitOne(ResponseTimeout) ? response : null;
        }

        internal void NotifyOnResponse(byte[] response)
        {
            this.response = response;
            responseReceived.Set();
        }
    }
}
