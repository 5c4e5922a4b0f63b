using System;
using System.Net;
using System.Net.Sockets;
using SchneiderElectric.ModbusStack.Data;
using SchneiderElectric.ModbusStack.Device;
using SchneiderElectric.ModbusStack.Message;
using SchneiderElectric.ModbusStack.Utility;
using DALLATRA.Proxy.Interfaces;

// ReSharper disable once CheckNamespace
namespace DALLATRA.Proxy
{
    /// <summary>
    /// Implements the interface <see cref="IModbusTcpProxy"/> and provides communication via Ethernet Modbus TCP.
    /// </summary>
    public class ModbusIpMasterProxy : ModbusMasterProxy, IModbusTcpProxy
    {
        /// <summary>
        /// Port 502 is the registered Modbus TCP port. Connect(string) uses it, and ResetConnection
        /// falls back to it.
        /// </summary>
        private const int DefaultPort = 502;
        /// <summary>
        /// Milliseconds. Used as both send and receive timeout when no other value is given.
        /// </summary>
        private const int DefaultTimeout = 1500;
        /// <summary>
        /// This is the base result code that every request override treats as a lost connection.
        /// The code is still passed on to the caller unchanged.
        /// </summary>
        private const int ConnectionLostResult = 10;

        private readonly IModbusLogger _modbusLogger;

        /// <summary>
        /// Owned by this proxy. Only CreateConnection sets it, and ResetConnection or Dispose
        /// closes it.
        /// </summary>
        private TcpClient _tcpClient;
        private IPAddress _ipAddress;
        private int _port;
        private byte _slaveAddress;
        private int _timeout;
        /// <summary>
        /// NotConnected, which a request sets when it finds the link lost, forces the socket and
        /// master to be rebuilt on the next Connect.
        /// </summary>
        private ConnectionState _connectionState;
        /// <summary>
        /// Stored and returned exactly as given. This class never parses it or applies it to the
        /// TCP connection.
        /// </summary>
        private string _driverConfig;
        private bool _disposed;

        #region Constructor

        /// <summary>
        /// Standard Constructor for the <see cref="ModbusIpMasterProxy"/> class.
        /// </summary>
        /// <param name="modbusLoggerProxy">Modbus logger proxy used for logging.</param>
        public ModbusIpMasterProxy(IModbusLoggerProxy modbusLoggerProxy)
        {
            // The socket and stored endpoint stay null until CreateConnection succeeds.
            _connectionState = ConnectionState.NotConnected;
            _tcpClient = null;
            _ipAddress = null;
            _port = DefaultPort;
            _timeout = DefaultTimeout;
            // Serial-style default text. GetModbusDriverConf returns it until SetModbusDriverConf
            // replaces it.
            _driverConfig = "MBS:COM1,19200,E,8,1,3000,,,,,,,,,";

            _modbusLogger = new ModbusLogger(modbusLoggerProxy);
        }

        #endregion

        #region Enums

        private enum ConnectionState
        {
            NotConnected,
            ConnectionReset,
            Connected
        }

        #endregion

        #region Implementation of IModbusTcpProxy

        /// <summary>
        /// Connect to Modbus TCP server
        /// </summary>
        /// <param name="ip">IP address</param>
        /// <param name="port">port</param>
        /// <param name="slaveAddress">slave address of the target device</param>
        /// <param name="timeout">connection timeout in ms</param>
        /// <returns>
        /// 0   Success
        /// 1   Error
        /// 5   Can't connect with device
        /// </returns>
        public int Connect(string ip, int port, byte slaveAddress, int timeout)
        {
            // A changed endpoint tears down the old socket and master first, so the null check
            // below builds a new connection. An unchanged endpoint keeps the socket and only
            // updates slave address and timeout.
            var result = (int)ModbusReturnValue.Success;
            IPAddress ipAddress;
            try
            {
                // Parse throws for null or malformed text and for host names, since no DNS lookup
                // is made. That path returns Exception before any reset happens.
                ipAddress = IPAddress.Parse(ip);
                if (ResetConnectionRequired(ipAddress, port))
                {
                    ResetConnection();
                }
            }
            catch (Exception e)
            {
                return (int)ModbusReturnValue.Exception;
            }

            // Null on first use and after every ResetConnection.
            if (ModbusMaster == null)
            {
                result = CreateConnection(ipAddress, port, slaveAddress, timeout);
            }
            else
            {
                UpdateConnectionSetting(slaveAddress, timeout);
            }

            return result;
        }

        /// <summary>
        /// Connect to Modbus TCP server
        /// </summary>
        /// <param name="ip">IP address</param>
        /// <returns>
        /// 0   Success
        /// 1   Error
        /// 5   Can't connect with device
        /// </returns>
        public int Connect(string ip)
        {
            // Uses the slave address the base class currently holds, so the last one set is kept.
            // Port and timeout go back to the defaults, so an open connection on another port is
            // reset and rebuilt on 502.
            return this.Connect(ip, DefaultPort, SlaveAddress, DefaultTimeout);
        }

        /// <summary>
        /// Close an existing connection to Modbus TCP Server
        /// </summary>
        /// <returns>
        /// 0   Success
        /// 1   Error
        /// </returns>
        public int Close()
        {
            try
            {
                // Also clears the stored endpoint and master, so the next Connect always builds a
                // new socket.
                this.ResetConnection();
                return (int)ModbusReturnValue.Success;
            }
            catch (Exception e)
            {
                // ResetConnection stops at the failing step, so a throw while closing the socket
                // leaves the master and stored endpoint in place.
                return (int)ModbusReturnValue.Exception;
            }
        }

        #endregion

        #region Override of ModbusMasterProxy

        /// <summary>
        /// Set new communication timeout.
        /// </summary>
        /// <param name="timeout">new communication timeout</param>
        /// <returns>
        /// 0   Success
        /// 1   Error
        /// 4   Not connected 
        /// 6   Invalid timeout
        /// </returns>
        public override int SetReadTimeout(int timeout)
        {
            // Zero passes this check. For a socket, a zero receive timeout means waiting without
            // limit.
            if (timeout < 0)
            {
                return (int)ModbusReturnValue.InvalidTimeout;
            }

            try
            {
                // Only the receive timeout changes. _timeout keeps the last Connect value, so a
                // later Connect with that same value leaves this receive timeout in place.
                if (_tcpClient != null)
                {
                    _tcpClient.ReceiveTimeout = timeout;
                    return (int)ModbusReturnValue.Success;
                }
                else
                {
                    // Without a socket the value is not stored for a later connect.
                    return (int)ModbusReturnValue.NotConnected;
                }
            }
            catch (Exception e)
            {
                return (int)ModbusReturnValue.Exception;
            }
        }

        /// <summary>
        /// Query the current Modbus device configuration.  
        /// </summary>
        /// <param name="config">current driver configuration</param>
        /// <returns>
        /// 0   Success
        /// </returns>
        public override int GetModbusDriverConf(out string config)
        {
            config = this._driverConfig;
            return (int)ModbusReturnValue.Success;
        }

        /// <summary>
        /// Sets a new Modbus device configuration.
        /// </summary>
        /// <param name="config">device configuration</param>
        /// <returns>
        /// 0   Success
        /// </returns>
        public override int SetModbusDriverConf(string config)
        {
            // No validation is done. Null is stored and later returned as is.
            _driverConfig = config;
            return (int)ModbusReturnValue.Success;
        }

        /// <summary>
        /// Read the status of discret outputs (0x) in a remote device.
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">address of first output to read</param>
        /// <param name="numberOfPoints">number of outputs to read</param>
        /// <param name="data">coil status</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// 6 Invalid argument i.e. odd coil number
        /// </returns>
        public override int ReadCoils(byte modbusAddress, ushort startAddress, ushort numberOfPoints, out bool[] data, out int exceptionCode)
        {
            // Every request override follows this pattern: the base result is returned unchanged,
            // and ConnectionLostResult only changes the state field. Socket and master stay open
            // until Close or a reconnect.
            var result = base.ReadCoils(modbusAddress, startAddress, numberOfPoints, out data, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Read the discret inputs (1x) in a remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">address of the first discret input address to read</param>
        /// <param name="quantity">number of discret inputs to read</param>
        /// <param name="data">discret input states</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// 6 Invalid argument i.e. quantity is out of range
        /// </returns>
        public override int ReadDiscretInputs(byte modbusAddress, ushort startAddress, ushort quantity, out bool[] data, out int exceptionCode)
        {
            int result = base.ReadDiscretInputs(modbusAddress, startAddress, quantity, out data, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Read the contents of holding registers (4x) in a remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">begin register of selected block</param>
        /// <param name="numberOfPoints">number of holding registers to read</param>
        /// <param name="data">contents of the read holding registers</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// 6 Invalid argument i.e. data values are out of range
        /// </returns>
        public override int ReadHoldingRegisters(byte modbusAddress, ushort startAddress, ushort numberOfPoints, out ushort[] data, out int exceptionCode)
        {
            int result = base.ReadHoldingRegisters(modbusAddress, startAddress, numberOfPoints, out data, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Read the contents of input registers (3x) in a remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">begin of selected block of input registers</param>
        /// <param name="numberOfPoints">number of registers to read</param>
        /// <param name="data">contents of the read input registers</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// 6 Invalid argument i.e. number of registers is not between 1 and 125
        /// </returns>
        public override int ReadInputRegisters(byte modbusAddress, ushort startAddress, ushort numberOfPoints, out ushort[] data, out int exceptionCode)
        {
            int result = base.ReadInputRegisters(modbusAddress, startAddress, numberOfPoints, out data, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Write a single discret output in the remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">address of the discret output to write</param>
        /// <param name="Value">value to write</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// 6 Invalid argument i.e. odd number or value to write not 0 or 1
        /// </returns>
        public override int WriteSingleCoil(byte modbusAddress, ushort startAddress, bool Value, out int exceptionCode)
        {
            var result = base.WriteSingleCoil(modbusAddress, startAddress, Value, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Write a single output register in the remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">address of the output register to write</param>
        /// <param name="Value">value to write</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int WriteSingleRegister(byte modbusAddress, ushort startAddress, ushort Value, out int exceptionCode)
        {
            var result = base.WriteSingleRegister(modbusAddress, startAddress, Value, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Retrieves 8 bit value containing the contents of 8 Exception Status outputs in a remote device
        /// Broadcast is not supported
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="data">8 bit value containing contents of 8 error status</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 4 Not connected
        /// 5 Invalid Response
        /// 6 Invalid argument i.e. Broadcast address provided
        /// </returns>
        public override int ReadExcepStatus(byte modbusAddress, out byte data, out int exceptionCode)
        {
            int result = base.ReadExcepStatus(modbusAddress, out data, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Execute diagnostic functions
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="subFct">subfunction of diagnostic function to perform</param>
        /// <param name="value">in diagnostic data</param>
        /// <param name="outData">out diagnostic data</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int Diagnostics(byte modbusAddress, ushort subFct, ushort[] value, out ushort[] outData, out int exceptionCode)
        {
            var result = base.Diagnostics(modbusAddress, subFct, value, out outData, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Read the error counter from the remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="status">status word from succesfully processed commands</param>
        /// <param name="eventCount">number of successfully processed commands</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int GetCommEventCounter(byte modbusAddress, out ushort status, out ushort eventCount, out int exceptionCode)
        {
            var result = base.GetCommEventCounter(modbusAddress, out status, out eventCount, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Retrieves the communication events log, including a status word,
        /// an event counter, a message counter and a list of events
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="response">modbus response pdu</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int GetCommEventLog(byte modbusAddress, out GetCommEventLogResponse response, out int exceptionCode)
        {
            var result = base.GetCommEventLog(modbusAddress, out response, out exceptionCode);
            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Write a block of contiguous discret outputs in a remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">address of the first discret ouput to write</param>
        /// <param name="Len">length of the discret output block to write</param>
        /// <param name="Value">a discret output block value</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int WriteMultipleCoils(byte modbusAddress, ushort startAddress, int Len, bool[] Value, out int exceptionCode)
        {
            var result = base.WriteMultipleCoils(modbusAddress, startAddress, Len, Value, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Write a block of contiguous registers (1x to 12x) in a remote device
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="startAddress">begin of selected register block</param>
        /// <param name="Len">length of the register block to write</param>
        /// <param name="value">a register block value</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int WriteMultipleRegister(byte modbusAddress, ushort startAddress, int Len, ushort[] value, out int exceptionCode)
        {
            var result = base.WriteMultipleRegister(modbusAddress, startAddress, Len, value, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Modifies the contents of a specified holding register using a combination of an AND mask, an OR mask and the register's current contents
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="startAddress">start address of the register</param>
        /// <param name="andMask">AND bit mask to apply</param>
        /// <param name="orMask">OR bit mask to apply</param>
        /// <param name="maskWriteRegisterResponse">modbus response pdu</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int MaskWriteRegister(byte modbusAddress, ushort startAddress, ushort andMask, ushort orMask, out MaskWriteRegisterResponse maskWriteRegisterResponse, out int exceptionCode)
        {
            var result = base.MaskWriteRegister(modbusAddress, startAddress, andMask, orMask, out maskWriteRegisterResponse, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Performs a combination of one read operation and one write operation in a single MODBUS transaction.<br />
        /// </summary>
        /// <remarks>The write operation is performed before the read.</remarks>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="readStartAddress">read start address</param>
        /// <param name="readQuantity">read quantity</param>
        /// <param name="writeStartAddress">write start address</param>
        /// <param name="writeQuantity">write quantity</param>
        /// <param name="value">value to write</param>
        /// <param name="outData">value read</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int ReadWriteRegister(byte modbusAddress, ushort readStartAddress, ushort readQuantity, ushort writeStartAddress, ushort writeQuantity, ushort[] value, out ushort[] outData, out int exceptionCode)
        {
            var result = base.ReadWriteRegister(modbusAddress, readStartAddress, readQuantity, writeStartAddress, writeQuantity, value, out outData, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Standard function for diagnostic request of a custom Modbus request
        /// </summary>
        /// <param name="modbusAddress">Modbus address</param>
        /// <param name="modbusReq">modbus request</param>
        /// <param name="modbusRsp">modbus response</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int SendRequest(byte modbusAddress, byte[] modbusReq, out byte[] modbusRsp, out int exceptionCode)
        {
            var result = base.SendRequest(modbusAddress, modbusReq, out modbusRsp, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        public override int SendPrivateRequest(byte modbusAddress, byte[] modbusReq, out byte[] modbusRsp, out int exceptionCode)
        {
            var result = base.SendPrivateRequest(modbusAddress, modbusReq, out modbusRsp, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        public override int SendUnconfirmedRequest(byte modbusAddress, byte[] modbusReq, out int exceptionCode)
        {
            var result = base.SendUnconfirmedRequest(modbusAddress, modbusReq, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Returns descriptive data from the remote device
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="response">modbus response</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int ReportServerId(byte modbusAddress, out ReportServerIdResponse response, out int exceptionCode)
        {
            var result = base.ReportServerId(modbusAddress, out response, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Read the contents of a FIFO queue of register in a remote device
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="fifoPointerAddress">FIFO pointer address</param>
        /// <param name="outData">FIFO value register</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int ReadFifoQueue(byte modbusAddress, ushort fifoPointerAddress, out ushort[] outData, out int exceptionCode)
        {
            var result = base.ReadFifoQueue(modbusAddress, fifoPointerAddress, out outData, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Retrieves the identification and additional information relative to the physical and functional description of a remote device
        /// </summary>
        /// <param name="modbusAddress">modbus address</param>
        /// <param name="readDeviceIdCode">access type</param>
        /// <param name="objectId">Id of first object to get</param>
        /// <param name="response">modbus response</param>
        /// <param name="exceptionCode">modbus exception code</param>
        /// <returns>
        /// 0   Success
        /// 1 Error
        /// 2 Received exception
        /// 3 Reserved
        /// 4 Not connected
        /// 5 Invalid Response
        /// </returns>
        public override int ReadDeviceIdentification(byte modbusAddress, byte readDeviceIdCode, byte objectId, out ReadDeviceIdentificationResponse response, out int exceptionCode)
        {
            var result = base.ReadDeviceIdentification(modbusAddress, readDeviceIdCode, objectId, out response, out exceptionCode);

            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Generic service
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="meiType">mei type</param>
        /// <param name="meiData">mei data</param>
        /// <param name="outData">mei response</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int EncapsulatedInterfaceTransport(byte modbusAddress, byte meiType, byte[] meiData, out byte[] outData, out int exceptionCode)
        {
            var result = base.EncapsulatedInterfaceTransport(modbusAddress, meiType, meiData, out outData, out exceptionCode);
            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Reads the contents of a file record
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="inputFileRecords">file records to read</param>
        /// <param name="outputFileRecords">data read from file records</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int ReadFileReccord(byte modbusAddress, FileRecordCollection inputFileRecords, out ReadFileRecordCollection outputFileRecords, out int exceptionCode)
        {
            var result = base.ReadFileReccord(modbusAddress, inputFileRecords, out outputFileRecords, out exceptionCode);
            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        /// <summary>
        /// Writes the contents of a file record
        /// </summary>
        /// <param name="modbusAddress">modbus device address</param>
        /// <param name="fileRecordsToWrite">file records to write</param>
        /// <param name="fileResponse">response</param>
        /// <param name="exceptionCode">exception code</param>
        /// <returns>Result of an operation</returns>
        public override int WriteFileRecord(byte modbusAddress, FileRecordCollection fileRecordsToWrite,
            out WriteFileRecordRequestResponse fileResponse, out int exceptionCode)
        {
            var result = base.WriteFileRecord(modbusAddress, fileRecordsToWrite, out fileResponse, out exceptionCode);
            if (result == ConnectionLostResult)
            {
                _connectionState = ConnectionState.NotConnected;
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            // A second call returns at once.
            if (_disposed)
            {
                return;
            }

            base.Dispose(disposing);

            // TcpClient is a managed object, so it is closed only on the disposing path, not from
            // a finalizer.
            if (disposing)
            {
                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                }
            }

            _disposed = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks run in order: a lost link, a different IP address, then a different port.
        /// A first Connect, or one after Close or a failed connect, also finds NotConnected and
        /// calls ResetConnection on an empty proxy, which only restores defaults.
        /// </summary>
        private bool ResetConnectionRequired(IPAddress ipAddress, int port)
        {
            // Link lost (or not made)
            if (_connectionState == ConnectionState.NotConnected)
            {
                return true;
            }

            // Endpoint changed
            if (_ipAddress != null && !_ipAddress.Equals(ipAddress))
            {
                return true;
            }

            if (_port != port)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reset last connection.
        /// </summary>
        private void ResetConnection()
        {
            // The socket is closed before the master is disposed. Both are set to null, so a null
            // ModbusMaster tells Connect to build a new connection.
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }

            if (ModbusMaster != null)
            {
                ModbusMaster.Dispose();
                ModbusMaster = null;
            }

            _ipAddress = null;
            _port = DefaultPort;
            _slaveAddress = 255;
            _timeout = DefaultTimeout;
            _connectionState = ConnectionState.NotConnected;
        }

        /// <summary>
        /// Create a new Modbus connection.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">Port</param>
        /// <param name="slaveAddress">Slave address</param>
        /// <param name="timeout">new timeout</param>
        /// <returns>Result of the operation.</returns>
        private int CreateConnection(IPAddress ipAddress, int port, byte slaveAddress, int timeout)
        {
            var result = ModbusReturnValue.Success;
            TcpClient tcpClient = null;
            try
            {
                // Creating the client for the target's address family lets both IPv4 and IPv6
                // addresses connect.
                tcpClient = new TcpClient(ipAddress.AddressFamily);
                // These timeouts govern reads and writes once connected. TcpClient.Connect itself
                // waits for the operating system's connect timeout, not this value.
                tcpClient.ReceiveTimeout = timeout;
                tcpClient.SendTimeout = timeout;
                tcpClient.Connect(ipAddress, port);

                // TcpClient.Connect throws on failure, so the else branch is only a guard.
                if (tcpClient.Connected)
                {
                    // Fields are assigned only after the master exists, so a failure here leaves
                    // ModbusMaster null and the state NotConnected.
                    var ipMaster = ModbusIpMaster.CreateIp(tcpClient, _modbusLogger);
                    
                    this.SlaveAddress = slaveAddress;
                    ipMaster.SetSlaveAddress(this.SlaveAddress);
                    ModbusMaster = ipMaster;

                    _tcpClient = tcpClient;
                    _ipAddress = ipAddress;
                    _port = port;
                    _slaveAddress = slaveAddress;
                    _timeout = timeout;
                    _connectionState = ConnectionState.Connected;
                }
                else
                {
                    tcpClient.Close();
                    _connectionState = ConnectionState.NotConnected;
                    result = ModbusReturnValue.ConnectionFailed;
                }
            }
            catch (Exception e)
            {
                // Closing the local client releases the socket when Connect or CreateIp throws. No
                // field was assigned yet, so nothing else needs undoing.
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }

                _connectionState = ConnectionState.NotConnected;
                result = ModbusReturnValue.ConnectionFailed;
            }

            return (int)result;
        }

        /// <summary>
        /// Applies only what changed since the last Connect, and the socket is not reopened. The
        /// base SlaveAddress property is left unchanged and only the master gets the new address,
        /// so Connect(string) still uses the older one.
        /// </summary>
        private int UpdateConnectionSetting(byte slaveAddress, int timeout)
        {
            var result = ModbusReturnValue.Success;
            try
            {
                // Update slave address only if it is different from last set.
                if (slaveAddress != _slaveAddress)
                {
                    ModbusMaster.SetSlaveAddress(slaveAddress);
                    _slaveAddress = slaveAddress;
                }

                // Update the read and write timeout if timeout is different from last set.
                if (timeout != _timeout)
                {
                    // Both send and receive timeouts are updated here, unlike SetReadTimeout,
                    // which changes only receive.
                    _tcpClient.ReceiveTimeout = timeout;
                    _tcpClient.SendTimeout = timeout;
                    _timeout = timeout;
                }
            }
            catch (Exception e)
            {
                // Fields updated before the throw keep their new values.
                result = ModbusReturnValue.Exception;
            }

            return (int)result;
        }
        #endregion
    }
}
