/*
 * Wraps a Modbus master object from the SchneiderElectric stack behind a status-code interface.
 * Derived classes create and assign ModbusMaster and supply the timeout and driver-configuration
 * methods. Most request methods follow one pattern: return INCONSISTENT_OPERATION if there is no
 * master, otherwise take _lock, push the requested slave address to the master if it differs from
 * the cached SlaveAddress, call the stack, and turn any exception into a StatusCode value with
 * GetErrorCode. A device-reported Modbus exception code is returned through exceptionCode. Dispose
 * releases the master and sets it to null, so later requests fail with INCONSISTENT_OPERATION.
 */
namespace DALLATRA.Proxy
{
  using System;
  using SchneiderElectric.ModbusStack.Device;
  using SchneiderElectric.ModbusStack;
  using System.IO;
  using SchneiderElectric.ModbusStack.Data;

  using DALLATRA.Proxy.Interfaces;
  using SchneiderElectric.ModbusStack.Message;

  public abstract class ModbusMasterProxy : IModbusMasterProxy, IDisposable
  {
    /// <summary>
    /// Modbus exception responses set the high bit of the function code. For example, a failed
    /// request with function 0x03 comes back as 0x83. SendRequest and SendPrivateRequest use this
    /// to spot exception replies.
    /// </summary>
    private const int ExceptionFunctionCodeMSB = 0x80;
    /// <summary>
    /// Slave address cached until the first call sets another one; GetModbusSlave returns 255 until
    /// then.
    /// </summary>
    protected const int DefaultSlaveAddress = 0xff;
    /// <summary>
    /// Set once Dispose(bool) has run, so a second Dispose does nothing.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Serializes the compare-and-switch of SlaveAddress with the request that follows. Without it,
    /// another thread could change the master's address between the switch and the send, and the
    /// request would go to the wrong device.
    /// </summary>
    private Object _lock = new Object();

    /// <summary>
    /// ModbusMaster starts null, so every request method returns INCONSISTENT_OPERATION until a
    /// derived class assigns a master.
    /// </summary>
    protected ModbusMasterProxy()
    {
      ModbusMaster = null;
      SlaveAddress = DefaultSlaveAddress;
    }

    /// <summary>
    /// Address last pushed to ModbusMaster through SetSlaveAddress. Request methods compare against
    /// it to skip a redundant SetSlaveAddress when consecutive calls target the same device.
    /// </summary>
    protected byte SlaveAddress { get; set; }

    //Modbus master device property with encapsulation
    protected ModbusMaster ModbusMaster { get; set; }

    /// <summary>
    /// Reads the cached address under _lock and widens it to int. It does not query the master.
    /// </summary>
    public int GetModbusSlave()
    {
      int mbs;
      lock (_lock)
      {
        mbs = SlaveAddress;
      }
      return mbs;
    }

    /// <summary>
    /// With no master assigned, the call is silently ignored and the cached address stays as it
    /// was; nothing reports the failure.
    /// </summary>
    public void SetModbusSlave(byte mbs)
    {
      lock (_lock)
      {
        if (null != ModbusMaster)
        {
          SlaveAddress = mbs;
          ModbusMaster.SetSlaveAddress(SlaveAddress);
        }
      }
    }

    //To set timeout
    public abstract int SetReadTimeout(int timeout);

    /// <summary>
    /// Template for the request methods below. The out values and status are set first because C#
    /// requires out parameters to be assigned on every path. If ModbusMaster is null, data stays
    /// null. On a SlaveException, status becomes REQUEST_EXCEPTION and exceptionCode holds the
    /// device's code. On any other exception, status comes from GetErrorCode and exceptionCode
    /// stays 0.
    /// </summary>
    public virtual int ReadCoils(byte modbusAddress, ushort startAddress, ushort numberOfPoints, out bool[] data, out int exceptionCode)
    {
      data = null;
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      // The null test runs before the lock is taken, so it only guards the master's state at the
      // moment of the test.
      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          // The switched address stays in place after the call, so a following request to the same
          // device skips SetSlaveAddress.
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            // On success, data holds the coil states returned by the stack.
            data = ModbusMaster.ReadCoils(SlaveAddress, startAddress, numberOfPoints);
          }
          catch (SlaveException ex)
          {
            // SlaveException must be caught before the general Exception handler, because C#
            // rejects a specific catch after a general one. This is the only handler that fills
            // exceptionCode.
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            // Timeouts, I/O failures and anything else land here and are classified by
            // GetErrorCode.
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Same pattern as ReadCoils. The request goes to the stack's ReadInputs method.
    /// </summary>
    public virtual int ReadDiscretInputs(byte modbusAddress, ushort startAddress, ushort quantity, out bool[] data, out int exceptionCode)
    {
      data = null;
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            data = ModbusMaster.ReadInputs(SlaveAddress, startAddress, quantity);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Same pattern as ReadCoils, but returns 16-bit register words.
    /// </summary>
    public virtual int ReadHoldingRegisters(byte modbusAddress, ushort startAddress, ushort numberOfPoints, out ushort[] data, out int exceptionCode)
    {
      data = null;
      int status = (int)StatusCode.REQ_SUCCESS;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            data = ModbusMaster.ReadHoldingRegisters(SlaveAddress, startAddress, numberOfPoints);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Same pattern as ReadHoldingRegisters, reading the input register table instead.
    /// </summary>
    public virtual int ReadInputRegisters(byte modbusAddress, ushort startAddress, ushort numberOfPoints, out ushort[] data, out int exceptionCode)
    {
      data = null;
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            data = ModbusMaster.ReadInputRegisters(SlaveAddress, startAddress, numberOfPoints);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Write methods have no data output. REQ_SUCCESS means only that the stack call returned
    /// without throwing.
    /// </summary>
    public virtual int WriteSingleCoil(byte modbusAddress, ushort startAddress, bool Value, out int exceptionCode)
    {
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            ModbusMaster.WriteSingleCoil(SlaveAddress, startAddress, Value);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Same pattern as WriteSingleCoil, writing one 16-bit register.
    /// </summary>
    public virtual int WriteSingleRegister(byte modbusAddress, ushort startAddress, ushort Value, out int exceptionCode)
    {
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            ModbusMaster.WriteSingleRegister(SlaveAddress, startAddress, Value);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// data defaults to 0, so a failed call gives the same byte as a genuine zero status. Callers
    /// must check the return value before using data.
    /// </summary>
    public virtual int ReadExcepStatus(byte modbusAddress, out byte data, out int exceptionCode)
    {
      data = 0;
      exceptionCode = 0;
      int ret = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            data = ModbusMaster.ReadExceptionStatus(SlaveAddress);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            ret = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            ret = GetErrorCode(ex);
          }
        }
      }
      else
      {
        ret = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return ret;
    }

    /// <summary>
    /// subFct and value are passed to the stack unchanged, and outData is whatever the stack
    /// returns.
    /// </summary>
    public virtual int Diagnostics(byte modbusAddress, ushort subFct, ushort[] value, out ushort[] outData, out int exceptionCode)
    {
      outData = null;
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            outData = ModbusMaster.Diagnostics(SlaveAddress, subFct, value);

          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    public abstract int GetModbusDriverConf(out string config);

    public abstract int SetModbusDriverConf(string config);

    /// <summary>
    /// The stack returns four bytes: two for the status word, then two for the event count, each
    /// big-endian. For example, {0xFF, 0xFF, 0x01, 0x08} gives status 0xFFFF and eventCount 0x0108,
    /// which is 264.
    /// </summary>
    public virtual int GetCommEventCounter(byte modbusAddress, out ushort status, out ushort eventCount, out int exceptionCode)
    {
      status = 0;
      eventCount = 0;
      exceptionCode = 0;
      int ret = (int)StatusCode.REQ_SUCCESS;

      byte[] commEventCounter = null;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            commEventCounter = ModbusMaster.GetCommEventCounter(SlaveAddress);
            // Separate two-byte buffers are used because CreateUshortFromByteArray reverses its
            // argument in place, and this keeps commEventCounter unchanged.
            byte[] LSB_Data = new byte[2];
            byte[] MSB_Data = new byte[2];
            // Any other length leaves both buffers zeroed, so status and eventCount come back as 0
            // while ret stays REQ_SUCCESS.
            if (commEventCounter.Length == 4)
            {
              LSB_Data[0] = commEventCounter[0];
              LSB_Data[1] = commEventCounter[1];
              MSB_Data[0] = commEventCounter[2];
              MSB_Data[1] = commEventCounter[3];
            }
            // The conversion only happens after a successful stack call. Any exception skips it,
            // and both outputs keep their initial 0.
            status = CreateUshortFromByteArray(LSB_Data);
            eventCount = CreateUshortFromByteArray(MSB_Data);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            ret = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            ret = GetErrorCode(ex);
          }
        }
      }
      else
      {
        ret = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return ret;
    }

    /// <summary>
    /// Returns the stack's response object as-is; response stays null on any failure.
    /// </summary>
    public virtual int GetCommEventLog(byte modbusAddress, out GetCommEventLogResponse response, out int exceptionCode)
    {
      response = null;
      exceptionCode = 0;
      int ret = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            response = ModbusMaster.GetCommEventLog(SlaveAddress);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            ret = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            ret = GetErrorCode(ex);
          }
        }
      }
      else
      {
        ret = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return ret;
    }

    /// <summary>
    /// The stack receives the Value array, and the coil count it writes follows from that array.
    /// </summary>
    public virtual int WriteMultipleCoils(byte modbusAddress, ushort startAddress, int Len, bool[] Value, out int exceptionCode)
    {
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            ModbusMaster.WriteMultipleCoils(SlaveAddress, startAddress, Value);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Writes the value array as consecutive registers starting at startAddress.
    /// </summary>
    public virtual int WriteMultipleRegister(byte modbusAddress, ushort startAddress, int Len, ushort[] value, out int exceptionCode)
    {
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            ModbusMaster.WriteMultipleRegisters(SlaveAddress, startAddress, value);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Under the Modbus mask-write rule, the device stores (current AND andMask) OR (orMask AND NOT
    /// andMask). For example, current 0x12 with andMask 0xF2 and orMask 0x25 gives 0x12 OR 0x05 =
    /// 0x17.
    /// </summary>
    public virtual int MaskWriteRegister(byte modbusAddress, ushort startAddress, ushort andMask, ushort orMask, out MaskWriteRegisterResponse maskWriteRegisterResponse, out int exceptionCode)
    {
      maskWriteRegisterResponse = null;
      exceptionCode = 0;
      int ret = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            maskWriteRegisterResponse = ModbusMaster.MaskWriteRegister(SlaveAddress, startAddress, andMask, orMask);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            ret = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            ret = GetErrorCode(ex);
          }
        }
      }
      else
      {
        ret = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return ret;
    }

    /// <summary>
    /// Under the Modbus read/write-multiple-registers function, the device writes value starting at
    /// writeStartAddress before reading readQuantity registers from readStartAddress. The read
    /// result comes back in outData.
    /// </summary>
    public virtual int ReadWriteRegister(byte modbusAddress, ushort readStartAddress, ushort readQuantity, ushort writeStartAddress, ushort writeQuantity, ushort[] value, out ushort[] outData, out int exceptionCode)
    {
      outData = null;
      exceptionCode = 0;
      int status = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            outData = ModbusMaster.ReadWriteMultipleRegisters(SlaveAddress, readStartAddress, readQuantity, writeStartAddress, value);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Sends a raw request whose first byte is the function code. An exception reply does not throw
    /// here. Instead, it is detected by its function byte, and status becomes REQUEST_EXCEPTION
    /// with exceptionCode taken from the reply's second byte.
    /// </summary>
    public virtual int SendRequest(byte modbusAddress, byte[] modbusReq, out byte[] modbusRsp, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      modbusRsp = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            modbusRsp = ModbusMaster.SendPrivateModbusRequest(SlaveAddress, modbusReq);
            // An empty reply makes these index reads throw IndexOutOfRangeException, which
            // GetErrorCode maps to TRANSPORT_ERROR.
            byte fct = modbusRsp[0];
            byte req_fct = modbusReq[0];
            // The addition is done in int. A request code of 0x03 matches a reply code of 0x83,
            // but a request code of 0x90 gives 0x110, which no byte can equal, so requests with
            // the high bit already set are never flagged.
            if (fct == req_fct + ExceptionFunctionCodeMSB)
            {
              exceptionCode = modbusRsp[1];
              status = (int)StatusCode.REQUEST_EXCEPTION;
            }
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Same behaviour as SendRequest, using the same stack call and the same exception-reply
    /// detection.
    /// </summary>
    public virtual int SendPrivateRequest(byte modbusAddress, byte[] modbusReq, out byte[] modbusRsp, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      modbusRsp = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            modbusRsp = ModbusMaster.SendPrivateModbusRequest(SlaveAddress, modbusReq);
            byte fct = modbusRsp[0];
            byte req_fct = modbusReq[0];
            if (fct == req_fct + ExceptionFunctionCodeMSB)
            {
              exceptionCode = modbusRsp[1];
              status = (int)StatusCode.REQUEST_EXCEPTION;
            }
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// No reply is read. Every exception, including a SlaveException, becomes REQUEST_ERROR rather
    /// than going through GetErrorCode, so exceptionCode is never filled and always comes back 0.
    /// </summary>
    public virtual int SendUnconfirmedRequest(byte modbusAddress, byte[] modbusReq, out int exceptionCode)
    {
      exceptionCode = 0;
      int ret = (int)StatusCode.REQ_SUCCESS;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            ModbusMaster.SendUnconfirmedPrivateModbusRequest(SlaveAddress, modbusReq);
          }
          catch (Exception)
          {
            ret = (int)StatusCode.REQUEST_ERROR;
          }
        }
      }
      else
      {
        ret = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return ret;
    }

    /// <summary>
    /// response stays null on any failure; on success it is the stack's parsed reply.
    /// </summary>
    public virtual int ReportServerId(byte modbusAddress, out ReportServerIdResponse response, out int exceptionCode)
    {
      int ret = (int)StatusCode.REQ_SUCCESS;
      response = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            response = ModbusMaster.ReportServerId(SlaveAddress);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            ret = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            ret = GetErrorCode(ex);
          }
        }
      }
      else
      {
        ret = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return ret;
    }

    /// <summary>
    /// Returns the queue contents that the stack reads at fifoPointerAddress.
    /// </summary>
    public virtual int ReadFifoQueue(byte modbusAddress, ushort fifoPointerAddress, out ushort[] outData, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      outData = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            outData = ModbusMaster.ReadFifoQueue(SlaveAddress, fifoPointerAddress);

          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// The stack call below takes no slave address. The switch above is the only place where
    /// modbusAddress reaches the master for this request.
    /// </summary>
    public virtual int ReadDeviceIdentification(byte modbusAddress, byte readDeviceIdCode, byte objectId, out ReadDeviceIdentificationResponse response, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      response = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            response = ModbusMaster.ReadDeviceIdentification(readDeviceIdCode, objectId);

          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// meiType and meiData are forwarded unchanged, and outData holds the raw bytes returned by the
    /// stack.
    /// </summary>
    public virtual int EncapsulatedInterfaceTransport(byte modbusAddress, byte meiType, byte[] meiData, out byte[] outData, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      outData = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            outData = ModbusMaster.EncapsulatedInterfaceTransport(SlaveAddress, meiType, meiData);
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Only the Data part of the stack's ReadFileRecordResponse is handed back; the rest of the
    /// response object is dropped.
    /// </summary>
    public virtual int ReadFileReccord(byte modbusAddress, FileRecordCollection inputFileRecords, out ReadFileRecordCollection outputFileRecords, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      outputFileRecords = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            // If Data cannot be read, the exception is caught below, and outputFileRecords keeps
            // null.
            ReadFileRecordResponse response = ModbusMaster.ReadFileRecord(SlaveAddress, inputFileRecords);
            outputFileRecords = response.Data;
          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }
      return status;
    }

    /// <summary>
    /// Returns the stack's write response object; fileResponse stays null on any failure.
    /// </summary>
    public virtual int WriteFileRecord(byte modbusAddress, FileRecordCollection fileRecordsToWrite, out WriteFileRecordRequestResponse fileResponse, out int exceptionCode)
    {
      int status = (int)StatusCode.REQ_SUCCESS;
      fileResponse = null;
      exceptionCode = 0;

      if (null != ModbusMaster)
      {
        lock (_lock)
        {
          if (modbusAddress != SlaveAddress)
          {
            SlaveAddress = modbusAddress;
            ModbusMaster.SetSlaveAddress(SlaveAddress);
          }

          try
          {
            fileResponse = ModbusMaster.WriteFileRecord(SlaveAddress, fileRecordsToWrite);

          }
          catch (SlaveException ex)
          {
            exceptionCode = ex.SlaveExceptionCode;
            status = GetErrorCode(ex);
          }
          catch (Exception ex)
          {
            status = GetErrorCode(ex);
          }
        }
      }
      else
      {
        status = (int)StatusCode.INCONSISTENT_OPERATION;
      }

      return status;
    }

    /// <summary>
    /// Runs the managed cleanup path and then tells the garbage collector to skip finalization for
    /// this object.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Safe to call more than once because of _disposed. With disposing false, the master is not
    /// touched, and only the flag is set.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (_disposed)
      {
        return;
      }

      if (disposing)
      {
        if (null != ModbusMaster)
        {
          ((IDisposable)ModbusMaster).Dispose();
          // Clearing the reference makes later requests return INCONSISTENT_OPERATION instead of
          // using a disposed master.
          ModbusMaster = null;
        }
      }

      _disposed = true;
    }

    /// <summary>
    /// Reads two bytes as a big-endian ushort. On little-endian hosts it first reverses the array
    /// in place, so the caller's buffer is changed. For example, {0x01, 0x08} becomes {0x08, 0x01},
    /// and BitConverter reads 0x0108, which is 264.
    /// </summary>
    private static ushort CreateUshortFromByteArray(byte[] inputByteArray)
    {
      if (BitConverter.IsLittleEndian) Array.Reverse(inputByteArray);
      ushort s = BitConverter.ToUInt16(inputByteArray, 0);
      return s;
    }

    /// <summary>
    /// Maps an exception to a status code. SlaveException gives REQUEST_EXCEPTION, TimeoutException
    /// gives REQUEST_TIMEOUT, IOException gives PORT_FAILURE, and every other type, such as
    /// argument or null-reference errors, falls back to TRANSPORT_ERROR.
    /// </summary>
    private int GetErrorCode(Exception inputException)
    {
      int retVal = (Int32)StatusCode.TRANSPORT_ERROR;
      if (inputException is SlaveException)
      {
        retVal = (int)StatusCode.REQUEST_EXCEPTION;
      }
      else if (inputException is TimeoutException)
      {
        retVal = (int)StatusCode.REQUEST_TIMEOUT;
      }
      else if (inputException is IOException)
      {
        retVal = (int)StatusCode.PORT_FAILURE;
      }
      return retVal;
    }
  }
}
