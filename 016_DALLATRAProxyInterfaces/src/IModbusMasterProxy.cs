/*
 * Declares the Modbus master operations a proxy offers: one method for each standard Modbus
 * function, raw request paths, and settings for the slave, read timeout and driver configuration.
 * Each request method from ReadCoils onward takes the device address first, returns an int, and
 * also gives back exceptionCode through an out parameter, so a caller checks both. Read results
 * come back through out parameters, some as arrays and some as typed response objects from the
 * SchneiderElectric.ModbusStack library.
 */
using System;
using SchneiderElectric.ModbusStack.Message;
using SchneiderElectric.ModbusStack.Data;

namespace DALLATRA.Proxy.Interfaces
{
    public interface IModbusMasterProxy
    {
        int GetModbusSlave();
        void SetModbusSlave(byte mbs);
        int SetReadTimeout(int timeout);
        int SetModbusDriverConf(string conf);
        int GetModbusDriverConf(out string conf);

        /// <summary>
        /// Coil states come back as one Boolean per point rather than as packed bits.
        /// </summary>
        int ReadCoils(byte modbusAddress, ushort startAddress, ushort numberOfPoints, 
            out Boolean[] data,
            out int exceptionCode);

        int ReadDiscretInputs(byte modbusAddress, 
            ushort startAddress, ushort quantity, 
            out Boolean[] data, 
            out int exceptionCode);

        /// <summary>
        /// Each 16-bit register maps to one ushort, so a full reply to numberOfPoints 3 at
        /// startAddress 100 covers addresses 100 to 102.
        /// </summary>
        int ReadHoldingRegisters(byte modbusAddress, ushort startAddress, ushort numberOfPoints, 
            out ushort[] data,
            out int exceptionCode);

        int ReadInputRegisters(byte modbusAddress, ushort startAddress, ushort numberOfPoints, 
            out ushort[] data, 
            out int exceptionCode);

        int WriteSingleCoil(byte modbusAddress, ushort startAddress, Boolean Value, 
            out int exceptionCode);

        int WriteSingleRegister(byte modbusAddress, ushort startAddress, ushort Value, 
            out int exceptionCode);

        int ReadExcepStatus(byte modbusAddress, 
            out byte data, 
            out int exceptionCode);

        int Diagnostics(byte modbusAddress, ushort subFct, ushort[] value, 
            out ushort[] outData, 
            out int exceptionCode);
        int GetCommEventCounter(byte modbusAddress, 
            out ushort status, out ushort eventCount, 
            out int exceptionCode);
        int GetCommEventLog(byte modbusAddress, 
            out GetCommEventLogResponse response, 
            out int exceptionCode);

        /// <summary>
        /// Len is the count of coils to write and is passed apart from Value rather than taken from
        /// its length.
        /// </summary>
        int WriteMultipleCoils(byte modbusAddress, ushort startAddress, int Len, Boolean[] Value, 
            out int exceptionCode);
        int WriteMultipleRegister(byte modbusAddress, ushort startAddress, int Len, ushort[] value, 
            out int exceptionCode);

        /// <summary>
        /// In the standard mask write the device stores (current AND andMask) OR (orMask AND NOT
        /// andMask); with current 0x00FF, andMask 0xFF00 and orMask 0x0012, the register becomes
        /// 0x0012.
        /// </summary>
        int MaskWriteRegister(byte modbusAddress, ushort startAddress, ushort andMask, ushort orMask, 
            out MaskWriteRegisterResponse maskWriteRegisterResponse, 
            out int exceptionCode);

        /// <summary>
        /// In the standard combined function the write is done before the read, so outData shows
        /// the new values wherever the two ranges overlap.
        /// </summary>
        int ReadWriteRegister(byte modbusAddress, ushort readStartAddress, ushort readQuantity, 
            ushort writeStartAddress, ushort writeQuantity, ushort[] value, 
            out ushort[] outData, out int exceptionCode);

        int SendRequest(byte modbusAddress, byte[] modbusReq, 
            out byte[] modbusRsp, 
            out int exceptionCode);
        int SendPrivateRequest(byte modbusAddress, byte[] modbusReq, 
            out byte[] modbusRsp, 
            out int exceptionCode);
        /// <summary>
        /// Unlike SendRequest, this returns no response bytes, so the int result and exceptionCode
        /// are the only outcome reported.
        /// </summary>
        int SendUnconfirmedRequest(byte modbusAddress, byte[] modbusReq, 
            out int exceptionCode);

        int ReportServerId(byte modbusAddress, 
            out ReportServerIdResponse response, out int exceptionCode);

        int ReadFifoQueue(byte modbusAddress, ushort fifoPointerAddress, 
            out ushort[] outData, 
            out int exceptionCode);

        /// <summary>
        /// This is the identification form of function 43; readDeviceIdCode picks basic, regular,
        /// extended or single-object access, and objectId names the object to start from.
        /// </summary>
        int ReadDeviceIdentification(byte modbusAddress, 
            byte readDeviceIdCode, byte objectId, 
            out ReadDeviceIdentificationResponse response, 
            out int exceptionCode);

        int EncapsulatedInterfaceTransport(byte modbusAddress, byte meiType, byte[] meiData, 
            out byte[] outData, 
            out int exceptionCode);

        int ReadFileReccord(byte modbusAddress, 
            FileRecordCollection inputFileRecords, 
            out ReadFileRecordCollection outputFileRecords, 
            out int exceptionCode);

        int WriteFileRecord(byte modbusAddress, 
            FileRecordCollection fileRecordsToWrite, 
            out WriteFileRecordRequestResponse fileResponse, 
            out int exceptionCode);
    }
}
