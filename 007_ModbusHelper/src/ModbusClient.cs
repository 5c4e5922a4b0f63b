using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace ModbusHelper
{
    /// <summary>
    /// To create Modbus object
    /// </summary>
    public class ModbusClient : IDisposable
    {
        /// <summary>
        /// Standard Modbus TCP port, used when the constructor is given no port.
        /// </summary>
        public const ushort MODBUS_PORT = 502;
        /// <summary>
        /// The unit ID byte is already the first byte of every request payload, so only 6 header
        /// bytes are added and removed here.
        /// </summary>
        const byte MBAP_SIZE = 6; // MBAP(7byte) - UnitID(1byte)
        /// <summary>
        /// To hold an instance to tcp client object
        /// </summary>
        private TcpClient m_TCPClient = null;
        /// <summary>
        /// To hold the IP address to which the modbus connection is to be established
        /// </summary>
        private string m_IP = String.Empty;
        /// <summary>
        /// To hold the port number which is used for modbus communication
        /// </summary>
        private ushort m_Port = MODBUS_PORT;
        /// <summary>
        /// To hold to transmit data
        /// </summary>
        private List<byte> m_TxData = new List<byte>();
        /// <summary>
        /// To hold the receieved data
        /// </summary>
        private List<byte> m_RxData = new List<byte>();
        /// <summary>
        /// To hold the availability status of Modbus port
        /// </summary>
        private bool isAvaialble = false;
        /// <summary>
        /// To hold the object for locking 
        /// </summary>
        private object requestSync = new object();

        /// <summary>
        /// To get the information on the availability status
        /// </summary>
        public bool IsAvaialble
        {
            get
            {
                return isAvaialble;
            }
        }
        /// <summary>
        /// To setup to Modbus client object Constructor
        /// </summary>
        /// <param name="IP">IP of the unit</param>
        /// <param name="Port">Port at which modbus communication to be established</param>
        public ModbusClient(string IP, ushort Port = MODBUS_PORT)
        {
            m_IP = IP;
            m_Port = Port;
        }
        /// <summary>
        /// To send the request implemented by various modbus request types
        /// </summary>
        /// <param name="mdbReq"></param>
        /// <returns></returns>
        public ModbusRequest.EResult SendRequest(ModbusRequest mdbReq)
        {
            // Returned unchanged when no connection can be opened, when the request body is null,
            // or when an exception occurs.
            ModbusRequest.EResult result = ModbusRequest.EResult.E_TIMEOUT;
            // The whole response is read by a single Receive call into this buffer.
            byte[] rxBuff = new byte[1024];
            // One request and response at a time per connection; m_TxData is shared state and must
            // not be swapped mid-request.
            lock (requestSync)
            {
                // The connection is opened lazily on the first request; if Open fails, m_TCPClient
                // stays null and E_TIMEOUT is returned.
                if (m_TCPClient == null)
                {
                    Open();
                }
                if (m_TCPClient != null)
                {
                    try
                    {
                        m_TxData = mdbReq.GetRequestData();
                        if (m_TxData != null)
                        {
                            // The length counts the whole payload including the unit ID; a
                            // read-words request of 6 bytes gets 00 00 00 00 00 06.
                            AddMBAP(m_TxData.Count);
                            m_TCPClient.Client.SendTimeout = 1000;
                            m_TCPClient.Client.Send(m_TxData.ToArray<byte>());
                            // Availability is set as soon as the send succeeds, before any
                            // response arrives.
                            isAvaialble = true;
                            m_TCPClient.Client.ReceiveTimeout = 1000;
                            // A receive timeout raises SocketException with TimedOut, or WouldBlock on
                            // Mono; a timeout and ConnectionReset are acted on, and every socket error
                            // returns E_TIMEOUT.
                            int rxCnt = m_TCPClient.Client.Receive(rxBuff);
                            if (rxCnt < MBAP_SIZE)
                            {
                                return ModbusRequest.EResult.E_INVALIDSIZE;
                            }
                            List<byte> rxData = new List<byte>(rxBuff);
                            // Drops the unused tail of the buffer so the analysis sees only
                            // received bytes.
                            rxData.RemoveRange(rxCnt, rxBuff.Length - rxCnt);
                            RemoveMBAP(ref rxData);
                            result = mdbReq.AnalyzeResponse(rxData);
                        }
                    }
                    catch (SocketException e)
                    {
                        // After a reset the connection is reopened, but the request is not resent;
                        // the caller still gets E_TIMEOUT.
                        if (e.SocketErrorCode == SocketError.ConnectionReset)
                        {
                            if (ReOpen() == 0)
                            {
                                isAvaialble = true;
                            }
                            else
                            {
                                isAvaialble = false;
                            }
                        }
                        else if (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.WouldBlock)
                        {
                            // A late reply would be read by the next request, so the connection
                            // is dropped and the next request opens a fresh one.
                            m_TCPClient.Close();
                            m_TCPClient = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    return result;
                }
            }
            return result;
        }
        /// <summary>
        /// To open the modbus connection
        /// </summary>
        /// <returns>Returns 0 if successfully connected;-1 if Fail</returns>
        public int Open()
        {
            int result = -1;
            try
            {
                // The constructor connects synchronously and throws on failure, so m_TCPClient is
                // not assigned in that case.
                m_TCPClient = new System.Net.Sockets.TcpClient(m_IP, m_Port);
                if (m_TCPClient != null)
                {
                    result = 0;
                }

            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return result;
        }
        /// <summary>
        /// To close the Modbus Connection
        /// </summary>
        public void Close()
        {
            if (m_TCPClient != null)
            {
                m_TCPClient.Client.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                // Clearing the reference makes the next SendRequest open a fresh connection.
                m_TCPClient.Client.Disconnect(true);
                m_TCPClient = null;
            }
        }
        /// <summary>
        /// To re-open the already closed connection
        /// </summary>
        /// <returns>Returns 0 if re-opened successfully;-1 if Fail</returns>
        public int ReOpen()
        {
            Close();
            return Open();
        }
        /// <summary>
        /// To add MODBUS MBAP header frame
        /// </summary>
        /// <param name="reqSize">Size of the data inlcuding the checksum</param>
        private void AddMBAP(int reqSize)
        {
            // Transaction and protocol IDs are zero, and the length is big-endian; a size of 300
            // gives 0x01, 0x2C.
            m_TxData.InsertRange(0, new byte[] {0,0,0,0,(byte)(reqSize>>8),(byte)reqSize});
        }
        /// <summary>
        /// To remove the MBAP frame information
        /// </summary>
        /// <param name="rxData"></param>
        private void RemoveMBAP(ref List<byte> rxData)
        {
            // Afterwards index 0 is the unit ID and index 1 the function code, which
            // IsErrorResponse relies on.
            rxData.RemoveRange(0, MBAP_SIZE);
        }
        /// <summary>
        /// To dispose the resources
        /// </summary>
        public void Dispose()
        {
            // The TCP client and its socket are closed and the reference is cleared.
            if (m_TCPClient != null)
            {
                m_TCPClient.Close();
            }
            m_TCPClient = null;
        }
    }
}
