/*
 * Opens a serial port from a SerialConnectionSetting and wraps it in a ModbusStack serial master,
 * stored in the inherited ModbusMaster property. The master uses ASCII framing when the port has 7
 * data bits and RTU framing otherwise. The port and the master are shared state: Connect sets both
 * only after the port opens, and Close and Dispose release them. While a master exists, Connect
 * does nothing. Driver configuration travels as a comma-separated "MBS:" string:
 * GetModbusDriverConf renders the live port settings into it, and SetModbusDriverConf parses one
 * back and applies each valid field to the existing port, so settings changes need a prior
 * successful Connect.
 */
using System;
using System.IO.Ports;
using SchneiderElectric.ModbusStack.Data;
using SchneiderElectric.ModbusStack.Device;
using SchneiderElectric.ModbusStack.Message;
using SchneiderElectric.ModbusStack.Utility;
using DALLATRA.Proxy.Interfaces;

// ReSharper disable once CheckNamespace
namespace DALLATRA.Proxy
{
    /// <summary>
    /// Implements the interface <see cref="IModbusSerialProxy"/> and provides communication via Modbus RTU and Modbus ASCII.
    /// </summary>
    public class ModbusSerialMasterProxy : ModbusMasterProxy, IModbusSerialProxy
    {
        /// <summary>
        /// These are the field values used in the configuration string and in
        /// SerialConnectionSetting. Parity letters are compared after ToUpper, but stop bits are
        /// compared as given, so only exactly "1" or "2" match.
        /// </summary>
        private const string OneStopBit = "1";
        private const string TwoStopBit = "2";
        private const string ParityEven = "E";
        private const string ParityOdd = "O";
        private const string ParityNone = "N";
        /// <summary>
        /// These are data-bit counts compared in CreateSerialMaster. Only 7 is tested, so 8 or any
        /// other count selects RTU.
        /// </summary>
        private const int ModeRtu = 8;
        private const int ModeASCII = 7;

        private readonly IModbusLogger _modbusLogger;
        private bool _disposed;
        /// <summary>
        /// This is set only once an opened port has a master, and cleared by Close.
        /// GetModbusDriverConf, SetModbusDriverConf and SetReadTimeout use null here to mean no
        /// session.
        /// </summary>
        private SafeSerialPort _serialPort;
        private object _lock = new object();

        /// <summary>
        /// Standard Constructor for the <see cref="ModbusSerialMasterProxy"/> class.
        /// </summary>
        /// <param name="modbusLoggerProxy">Modbus logger proxy used for logging.</param>
        public ModbusSerialMasterProxy(IModbusLoggerProxy modbusLoggerProxy)
        {
            _modbusLogger = new ModbusLogger(modbusLoggerProxy);
            _serialPort = null;
        }

        #region Implementation of IModbusSerial

        /// <summary>
        /// Establishes a Modbus communication session with the target device
        /// </summary>
        /// <param name="slaveAddress">modbus address of the target device</param>
        /// <param name="connectionSetting">communication settings(baudrate, parity, com port, data bits, stop bits, timeout</param>
        /// <returns>Result of connect</returns>
        public int Connect(byte slaveAddress, SerialConnectionSetting connectionSetting)
        {
            ModbusReturnValue result = ModbusReturnValue.Success;
            // An existing master means a session is open. The call then returns Success without
            // applying slaveAddress or connectionSetting, so Close must run first to change port
            // or settings.
            if (this.ModbusMaster == null)
            {
                SafeSerialPort serialPort = null;
                try
                {
                    // A numeric string that Convert.ToInt32 rejects, or a port that fails to open,
                    // throws here and ends as ConnectionFailed in the catch.
                    serialPort = CreateSerialPort(connectionSetting);
                    if (serialPort.IsOpen)
                    {
                        var serialMaster = CreateSerialMaster(serialPort, connectionSetting.DataBits);
                        this.SlaveAddress = slaveAddress;
                        serialMaster.SetSlaveAddress(this.SlaveAddress);
                        // Master and port are stored only at this point, so a failed attempt
                        // leaves the proxy unconnected and Connect can simply be called again.
                        this.ModbusMaster = serialMaster;
                        _serialPort = serialPort;
                    }
                    else
                    {
                        serialPort.SafeClose();
                        result = ModbusReturnValue.ConnectionFailed;
                    }
                }
                catch (Exception ex)
                {
                    // A port opened before the failure is closed here so the COM port isn't left
                    // held open.
                    if (serialPort != null)
                    {
                        serialPort.SafeClose();
                        serialPort = null;
                        _serialPort = null;
                    }

                    if (this.ModbusMaster != null)
                    {
                        this.ModbusMaster.Dispose();
                        this.ModbusMaster = null;
                        serialPort = null;
                        _serialPort = null;
                    }

                    result = ModbusReturnValue.ConnectionFailed;
                }
            }

            return (int)result;
        }

        private static SafeSerialPort CreateSerialPort(SerialConnectionSetting connectionSetting)
        {
            SafeSerialPort safeSerialPort = new SafeSerialPort(connectionSetting.ComPort)
            {
                BaudRate = Convert.ToInt32(connectionSetting.BaudRate),
                DataBits = Convert.ToInt32(connectionSetting.DataBits),
                ReadTimeout = Convert.ToInt32(connectionSetting.Timeout),
                WriteTimeout = Convert.ToInt32(connectionSetting.Timeout)
            };
            // An unknown letter falls back to Even; for example, "M" gives Parity.Even.
            // SetModbusDriverConf instead leaves parity unchanged for such a letter.
            switch (connectionSetting.Parity.ToUpper())
            {
                case ParityOdd:
                    safeSerialPort.Parity = Parity.Odd;
                    break;
                case ParityEven:
                    safeSerialPort.Parity = Parity.Even;
                    break;
                case ParityNone:
                    safeSerialPort.Parity = Parity.None;
                    break;
                default:
                    safeSerialPort.Parity = Parity.Even;
                    break;
            }
            // Any stop-bit value other than exactly "2", including null or "1.5", yields one stop
            // bit.
            safeSerialPort.StopBits = StopBits.One;
            if (connectionSetting.StopBits == TwoStopBit)
            {
                safeSerialPort.StopBits = StopBits.Two;
            }
            // Open runs after every property is set, so the port starts with the requested line
            // settings.
            safeSerialPort.Open();
            return safeSerialPort;
        }

        private ModbusSerialMaster CreateSerialMaster(SafeSerialPort serialPort, string dataBits)
        {
            ModbusSerialMaster serialMaster;
            // The data-bit count doubles as the mode switch: "7" gives ASCII and anything else
            // RTU. The choice is made only here, so data-bit changes through SetModbusDriverConf
            // don't change the framing of a running session.
            if (Convert.ToInt32(dataBits) == ModeASCII)
            {
                serialMaster = ModbusSerialMaster.CreateAscii(serialPort, _modbusLogger);
            }
            else
            {
                serialMaster = ModbusSerialMaster.CreateRtu(serialPort, _modbusLogger);
            }
            return serialMaster;
        }

        #endregion


        #region Implementation of IModbusProxy

        /// <summary>
        /// Closes and releases the transport resources for the current session.
        /// </summary>
        /// <returns>
        /// 0   Success
        /// 1   Error
        /// </returns>
        public int Close()
        {
            try
            {
                // The port is closed with SafeClose before the master is disposed. Both references
                // are cleared so the next Connect builds a fresh session.
                if (_serialPort != null)
                {
                    _serialPort.SafeClose();
                    _serialPort = null;
                }

                if (this.ModbusMaster != null)
                {
                    this.ModbusMaster.Dispose();
                    this.ModbusMaster = null;
                }

                return (int)ModbusReturnValue.Success;
            }
            catch (Exception e)
            {
                return (int)ModbusReturnValue.Exception;
            }
        }

        #endregion

        #region Implement Of IModbusMasterProxy

        /// <summary>
        /// Query the current Modbus device configuration.  
        /// </summary>
        /// <param name="config">current driver configuration</param>
        /// <returns>
        /// 0   Success
        /// </returns>
        public override int GetModbusDriverConf(out string config)
        {
            if (_serialPort != null)
            {
                string comPort = _serialPort.PortName;
                int baudRate = _serialPort.BaudRate;
                string parity = "N";
                if (_serialPort.Parity == Parity.Even)
                {
                    parity = "E";
                }
                else if (_serialPort.Parity == Parity.Odd)
                {
                    parity = "O";
                }
                string stopBits = OneStopBit;
                if (_serialPort.StopBits == StopBits.Two)
                {
                    stopBits = TwoStopBit;
                }
                int dataBits = _serialPort.DataBits;
                int timeout = _serialPort.ReadTimeout;
                // Fields are port, baud rate, parity letter, data bits, stop bits and read
                // timeout, followed by nine empty fields. For example, COM3 at 9600, no parity, 8
                // data bits, one stop bit and 1000 ms gives "MBS:COM3,9600,N,8,1,1000,,,,,,,,,".
                // Any stop-bit setting other than Two is reported as "1".
                config = String.Format("MBS:{0},{1},{2},{3},{4},{5},,,,,,,,,", comPort, baudRate, parity, dataBits,
                    stopBits, timeout);
            }
            else
            {
                // With no session, a fixed default is reported rather than the settings last
                // passed to Connect.
                config = "MBS:COM1,19200,E,8,1,3000,,,,,,,,,";
            }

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
            if (string.IsNullOrEmpty(config))
            {
                return (int)ModbusReturnValue.InvalidConfig;
            }

            try
            {
                if (_serialPort == null)
                {
                    return (int)ModbusReturnValue.NotConnected;
                }

                // Fields are split on commas by position, so the first field keeps its "MBS:"
                // prefix. For example, "MBS:COM1,19200,E,8,1,3000" gives ComPort "MBS:COM1",
                // BaudRate "19200", Parity "E", DataBits "8", StopBits "1" and Timeout "3000".
                SerialConnectionSetting serialConnection = ParseDriverConfig(config);

                // The port name changes only while the port is closed, and only to a value
                // containing "COM".
                if (!_serialPort.IsOpen)
                {
                    string comPort = serialConnection.ComPort;
                    if (!string.IsNullOrEmpty(comPort) && comPort.ToUpper().Contains("COM"))
                    {
                        _serialPort.PortName = comPort;
                    }
                }

                // Each following field is applied on its own and skipped when it fails to parse or
                // falls out of range, leaving that setting as it was while the call still returns
                // Success. A setter that throws, such as one given an unsupported baud rate,
                // yields Exception with the earlier fields already applied.
                int result;
                bool parsed = Int32.TryParse(serialConnection.BaudRate, out result);
                if (parsed)
                {
                    _serialPort.BaudRate = result;
                }
                string parity = serialConnection.Parity.ToUpper();
                if (parity == ParityEven)
                {
                    _serialPort.Parity = Parity.Even;
                }
                else if (parity == ParityOdd)
                {
                    _serialPort.Parity = Parity.Odd;
                }
                else if (parity == ParityNone)
                {
                    _serialPort.Parity = Parity.None;
                }

                parsed = Int32.TryParse(serialConnection.DataBits, out result);
                // Data bits outside 5 to 8 are ignored rather than rejected.
                if (parsed && result >= 5 && result <= 8)
                {
                    _serialPort.DataBits = result;
                }

                if (!string.IsNullOrEmpty(serialConnection.StopBits))
                {
                    if (serialConnection.StopBits == OneStopBit)
                    {
                        _serialPort.StopBits = StopBits.One;
                    }
                    else if (serialConnection.StopBits == TwoStopBit)
                    {
                        _serialPort.StopBits = StopBits.Two;
                    }
                }

                parsed = Int32.TryParse(serialConnection.Timeout, out result);
                if (parsed)
                {
                    // -1 is SerialPort.InfiniteTimeout, while zero and other negative values are
                    // ignored. Unlike SetReadTimeout, this changes both the read and write
                    // timeouts.
                    if (result > 0 || result == -1)
                    {
                        _serialPort.ReadTimeout = result;
                        _serialPort.WriteTimeout = result;
                    }
                }

                return (int)ModbusReturnValue.Success;
            }
            catch (Exception e)
            {
                return (int)ModbusReturnValue.Exception;
            }
        }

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
            // Negative values are refused here, including -1, which SetModbusDriverConf accepts as
            // infinite; zero passes. Only the read timeout changes, and the write timeout keeps
            // its value.
            if (timeout < 0)
            {
                return (int)ModbusReturnValue.InvalidTimeout;
            }

            try
            {
                if (_serialPort != null)
                {
                    _serialPort.ReadTimeout = timeout;
                    return (int)ModbusReturnValue.Success;
                }
                else
                {
                    return (int)ModbusReturnValue.NotConnected;
                }
            }
            catch (Exception e)
            {
                return (int)ModbusReturnValue.Exception;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Base cleanup runs first, and the port is then closed with plain Close rather than
            // SafeClose, only on explicit disposal. _disposed makes repeated calls no-ops.
            base.Dispose(disposing);

            if (disposing)
            {
                if (_serialPort != null)
                {
                    _serialPort.Close();
                    _serialPort = null;
                }
            }

            _disposed = true;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Fields map by position to port, baud rate, parity, data bits, stop bits, timeout and
        /// inter-character timeout. Extra fields are ignored, missing ones are not assigned, and
        /// all values stay unvalidated strings for the caller to check.
        /// </summary>
        private static SerialConnectionSetting ParseDriverConfig(string driverConfig)
        {
            SerialConnectionSetting serialConnection = new SerialConnectionSetting();
            string[] commSettings = driverConfig.Split(',');
            int len = commSettings.Length;
            if (len > 0)
            {
                serialConnection.ComPort = commSettings[0];
            }

            if (len > 1)
            {
                serialConnection.BaudRate = commSettings[1];
            }

            if (len > 2)
            {
                serialConnection.Parity = commSettings[2];
            }

            if (len > 3)
            {
                serialConnection.DataBits = commSettings[3];
            }

            if (len > 4)
            {
                serialConnection.StopBits = commSettings[4];
            }

            if (len > 5)
            {
                serialConnection.Timeout = commSettings[5];
            }

            if (len > 6)
            {
                serialConnection.InterCharTimeout = commSettings[6];
            }

            return serialConnection;
        }

        #endregion
    }
}
