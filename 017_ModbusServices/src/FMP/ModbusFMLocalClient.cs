/*
 * Gives FMP client frames a Modbus path: each outgoing frame goes to
 * MbuFMPService.ProcessFMPRequest with the stored slave ID, and the reply bytes replace it.
 */
using FileManager.FileManagerRemote.RemoteServer;

namespace ModbusServices.FMP
{
    public class ModbusFMLocalClient : FMPClient
    {
        const ushort MAX_DATA_SIZE_MODBUS = 1024;

        private byte clientID; // Modbus ID

        public ModbusFMLocalClient()
        {
            MaxBufferSize = MAX_DATA_SIZE_MODBUS;
            // The ID stays 0x00 until setClientID is called; it is read on every send, so a change
            // applies from the next frame on.
            clientID = 0x00;
        }

        public void setClientID(byte id)
        {
            clientID = id;
        }

        protected override void EncapsulateAndSend(ref byte[] frame_FMP)
        {
            // frame_FMP is passed by ref, so the caller's variable now holds the reply returned by
            // the service, not the request.
            frame_FMP = MbuFMPService.ProcessFMPRequest(frame_FMP, clientID);
        }
    }
}
