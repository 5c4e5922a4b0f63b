/*
 * Tunnels Modbus frames inside function-code 105 messages, so a device is reached through polling.
 * ProcessMessage parks an outgoing message per port id and blocks for up to 4000 ms. When a
 * polling frame arrives, ExecuteLocalService takes the tunneled response from its payload, stores
 * it and wakes the waiter, then replies with the next parked request wrapped in a 105 frame.
 * ProcessPollingRequest drives the other side: it wraps a response, sends it through the local
 * client and unwraps the request it gets back. lockDico guards both dictionaries, and a per-port
 * lock allows one exchange per port at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UtilsUC;

namespace ModbusProtocol.ModbusServices.Polling
{
    public class ModbusPolling : IModbusLocalService, IModbusServer
    {
        #region Constructors

        public ModbusPolling(ModbusLocal.ModbusLocalClient modbusLocalClient)
        {
            _modbusLocalClient = modbusLocalClient;
            responseReceivedDico = new Dictionary<byte, ManualResetEvent>();
            messageDico = new Dictionary<byte, ModbusMessage>();
            lockDico = new Dictionary<int, object>();

        }

        #endregion

        #region Private enums methods

        private const int MODBUS_REQUERST_INDEX_ADD = 0;
        private const byte MODBUS_REQUEST_CODE = 105;
        /// <summary>
        /// The header is address, code 105 and a zero byte, so the payload starts at index 3.
        /// </summary>
        private const byte MODBUS_REQUEST_HEADER_SIZE = 3;

        private const int MODBUS_REQUEST_INDEX_REQ_COD = 1;
        private const int MODBUS_REQUEST_INDEX_SUB_FUNC = 2;


        const int responseTimeout = 4000;

        private const int TIME_OUT = 4000;

        #endregion

        #region Private members

        /// <summary>
        /// Static, so the most recently constructed instance decides which client
        /// ProcessPollingRequest uses; it is null until an instance is constructed.
        /// </summary>
        private static ModbusProtocol.ModbusLocal.ModbusLocalClient _modbusLocalClient;
        private Dictionary<byte, ManualResetEvent> responseReceivedDico;
        private Dictionary<byte, ModbusMessage> messageDico;
        /// <summary>
        /// Serves as the lock for all three dictionaries and also maps each port id to its per-port
        /// lock object.
        /// </summary>
        Dictionary<int, object> lockDico;

        #endregion

        #region Public methods

        public byte GetRequestCode()
        {
            return MODBUS_REQUEST_CODE;
        }

        public void ExecuteLocalService(ref ModbusMessage pollingModbusMessage)
        {
            lock (lockDico)
            {
                // A payload of at least one byte, for a port with a parked message, is taken as
                // the response to that message.
                if (pollingModbusMessage.Request != null && pollingModbusMessage.Request.Length > MODBUS_REQUEST_HEADER_SIZE
                    && messageDico.ContainsKey(pollingModbusMessage.portId)
                    && responseReceivedDico.ContainsKey(pollingModbusMessage.portId))
                {
                    var tempModbusMessage = messageDico[pollingModbusMessage.portId];
                    // Request is cleared so the reply below does not send the same request again.
                    tempModbusMessage.Request = null;
                    tempModbusMessage.Response = Decapsulate(pollingModbusMessage.Request);
                    messageDico[pollingModbusMessage.portId] = tempModbusMessage;
                    // Wakes the ProcessMessage call waiting on this port.
                    responseReceivedDico[pollingModbusMessage.portId].Set();
                }

                // The reply carries the parked request, or a bare 3-byte header when the port has
                // no request parked or the request has already been answered.
                if (messageDico.ContainsKey(pollingModbusMessage.portId))
                    pollingModbusMessage.Response = Encapsulate(messageDico[pollingModbusMessage.portId].Request);
                else
                {
                    pollingModbusMessage.Response = Encapsulate(null);
                }
            }
        }


        public bool ProcessMessage(ref ModbusMessage modbusMessage)
        {
            bool waitResponse = false;

            object lockObj;
            lock (lockDico)
            {
                // Created once per port id and never removed.
                if (!lockDico.ContainsKey(modbusMessage.portId))
                {
                    lockDico.Add(modbusMessage.portId, new object());
                }

                lockObj = lockDico[modbusMessage.portId];
            }

            lock (lockObj)
            {
                ManualResetEvent waitEvent;
                lock (lockDico)
                {
                    if (messageDico.ContainsKey(modbusMessage.portId))
                    {
                        // Replacing the entry parks the new request for the next poll.
                        messageDico[modbusMessage.portId] = modbusMessage;
                    }
                    else
                    {
                        messageDico.Add(modbusMessage.portId, modbusMessage);
                        ManualResetEvent responseEvent = new ManualResetEvent(false);
                        responseReceivedDico.Add(modbusMessage.portId, responseEvent);
                    }
                    waitEvent = responseReceivedDico[modbusMessage.portId];
                    // Reset so a Set left over from an earlier exchange does not end this wait at
                    // once.
                    waitEvent.Reset();
                }
                // lockDico is not held during the wait, which lets ExecuteLocalService store the
                // response and set the event.
                waitResponse = waitEvent.WaitOne(TIME_OUT, false);
                lock (lockDico)
                {
                    // The caller gets the stored message: after success it holds the response and
                    // a null Request; after a timeout the request stays parked, so a later poll
                    // can still send it.
                    modbusMessage = messageDico[modbusMessage.portId];
                    var tempModbusMessage = messageDico[modbusMessage.portId];
                    // The stored response is cleared after copying, so it is not returned to a
                    // later call.
                    tempModbusMessage.Response = null;
                    messageDico[modbusMessage.portId] = tempModbusMessage;
                    responseReceivedDico[modbusMessage.portId].Reset();
                }
            }

            return waitResponse;
        }

        /// <summary>
        /// The response payload travels out in the polling frame, and the returned frame's payload
        /// is the next request; a reply that is null or shorter than three bytes gives null.
        /// </summary>
        public static byte[] ProcessPollingRequest(byte[] modbusResponse)
        {

            var modbusMessage = new ModbusMessage();
            modbusMessage.Request = Encapsulate(modbusResponse);
            _modbusLocalClient.ExecuteCommunicationMessage(ref modbusMessage);
            return Decapsulate(modbusMessage.Response);
        }

        public static byte[] Encapsulate(byte[] frame)
        {
            // E.g. a 5-byte frame gives 8 bytes: 248, 105, 0 and then the five bytes;
            // ModbusLocalClient replaces byte 0 with its own ModbusAddress before sending.
            ushort dataLength = (ushort)((frame == null) ? 0 : frame.Length);

            byte[] pollingRequest = new byte[MODBUS_REQUEST_HEADER_SIZE + dataLength];

            pollingRequest[0] = 248;
            pollingRequest[1] = MODBUS_REQUEST_CODE;
            pollingRequest[2] = 0x00;

            if (frame != null)
                frame.CopyTo(pollingRequest, MODBUS_REQUEST_HEADER_SIZE);
            return pollingRequest;
        }

        public static byte[] Decapsulate(byte[] frameToDecapsulate)
        {
            byte[] responseFrame = null;

            // Null, empty and under-three-byte frames give null, and exactly three bytes give an
            // empty array; e.g. {248, 105, 0, 1, 3} gives {1, 3}. The header bytes are not
            // checked.
            if (frameToDecapsulate == null || frameToDecapsulate.Length == 0)
            {
                return null;
            }
            else if (frameToDecapsulate.Length < MODBUS_REQUEST_HEADER_SIZE)
            {
                return null;
            }
            else
            {
                if (frameToDecapsulate.Length > MODBUS_REQUEST_HEADER_SIZE)
                {
                    ushort newLengthData = (ushort)(frameToDecapsulate.Length - MODBUS_REQUEST_HEADER_SIZE);
                    responseFrame = new byte[newLengthData];
                    for (int iNew = 0, iOld = MODBUS_REQUEST_HEADER_SIZE; iNew < newLengthData; iNew++, iOld++)
                    {
                        responseFrame[iNew] = frameToDecapsulate[iOld];
                    }
                }
                else
                {
                    responseFrame = new byte[0];
                }
            }
            return responseFrame;
        }

        #endregion
    }
}
