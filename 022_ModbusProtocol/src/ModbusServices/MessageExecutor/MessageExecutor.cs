/*
 * Runs a polling loop until stopRequired is set. Each pass sends the previous response out through
 * ModbusPolling and gets a request back. A request of two or more bytes goes to the manager's
 * local server, chosen by its function byte, and the response it produces is carried into the next
 * pass.
 */
using System.Threading;
using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusServices.Polling;

namespace ModbusProtocol.ModbusServices.MessageExecutor
{
    class MessageExecutor
    {

        #region Private members

        private readonly ModbusManager.ModbusManager _modbusManager;

        #endregion

        #region Public members

        /// <summary>
        /// Written by MessageExecutorMgr from another thread and read by the loop once per pass, so
        /// the loop stops only after its current sleep.
        /// </summary>
        public bool stopRequired;

        #endregion

        #region Constructors

        public MessageExecutor(ModbusManager.ModbusManager modbusManager)
        {
            this._modbusManager = modbusManager;
        }

        #endregion

        #region Public methods

        public bool BeforeRun()
        {
            return true;
        }

        public void DoOneStep()
        {
            // Sleep times in milliseconds. After a handled request the loop sleeps 30, and so do
            // the next ten empty passes while the short counter falls from 10 to 0; the eleventh
            // empty pass switches back to 90.
            ushort doOneStepTimeOutLong = 90;
            ushort doOneStepTimeOutShort = 10;
            ModbusMessage modbusMessage = new ModbusMessage();
            while (!stopRequired)
            {
                modbusMessage.Request = ModbusPolling.ProcessPollingRequest(modbusMessage.Response);
                // Cleared before dispatch, so a request that no service answers sends an empty
                // response on the next pass, not a stale one.
                modbusMessage.Response = new byte[0];

                if (modbusMessage.Request != null && modbusMessage.Request.Length > 1)
                {
                    modbusMessage.requestCode = modbusMessage.Request[1];
                    _modbusManager.ModbusLocalServer.ProcessMessage(ref modbusMessage);
                    doOneStepTimeOutLong = 30;
                    doOneStepTimeOutShort = 10;
                }
                else
                {
                    if (doOneStepTimeOutShort > 0)
                        doOneStepTimeOutShort--;
                    else
                    { doOneStepTimeOutLong = 90; }
                }
                System.Threading.Thread.Sleep(doOneStepTimeOutLong);

            }
        }
        #endregion

    }
}
