/*
 * Starts and stops the MessageExecutor polling loop on connection events. OnConnected starts a new
 * low-priority background thread running the loop, first joining an earlier thread that was told
 * to stop. OnDisconnected sets the stop flag only when a connection is recorded.
 */
using System.Diagnostics;
using System.Threading;
using ModbusProtocol.ModbusManager;

namespace ModbusServices.MessageExecutor
{
    public class MessageExecutorMgr
    {
        private readonly ModbusProtocol.ModbusServices.MessageExecutor.MessageExecutor messageExecutor;
        private bool connected;
        private Thread pollingThread;

        public MessageExecutorMgr(ModbusManager mbusManager)
        {
            messageExecutor = new ModbusProtocol.ModbusServices.MessageExecutor.MessageExecutor(mbusManager);

        }


        public void OnConnected(byte destinationaddress)
        {
            connected = true;
            Debug.WriteLine("Launch polling for message executor");
            var canPollingBeStarted = messageExecutor.BeforeRun();
            if (canPollingBeStarted)
            {
                // An earlier loop that was told to stop is allowed to end before the flag is cleared.
                if (pollingThread != null && messageExecutor.stopRequired)
                {
                    pollingThread.Join();
                }
                messageExecutor.stopRequired = false;
                pollingThread = new Thread(messageExecutor.DoOneStep);
                pollingThread.Name = "polling";
                pollingThread.Priority = ThreadPriority.Lowest;
                // As a background thread, the polling loop does not keep the process alive on
                // exit.
                pollingThread.IsBackground = true;
                pollingThread.Start();
            }
        }

        public void OnDisconnected()
        {
            Debug.WriteLine("Stop polling and clear message");
            // A second call with no OnConnected in between does nothing.
            if (connected)
            {
                connected = false;
                messageExecutor.stopRequired = true;
            }
        }
    }
}
