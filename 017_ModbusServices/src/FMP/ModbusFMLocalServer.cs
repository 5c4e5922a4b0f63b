/*
 * Wraps the file manager's remote provider, which is fetched once at construction: each raw
 * request frame goes to ProcessRequest, and its reply bytes come back unchanged.
 */
using FileManager.FileManagerRemote.Interface;
using FileManager.Manager;


namespace ModbusServices.FMP
{
    class ModbusFMLocalServer
    {
        #region Attributes
        readonly IFMPServices provider;
        #endregion

        #region Constructor
        public ModbusFMLocalServer()
        {
            provider = FileManager.Manager.FileManager.GetRemoteProvider();
        }

        #endregion

        

        #region Methods

        public byte[] ExecuteFM_CommunicationService(byte[] frame)
        {
            return provider.ProcessRequest(frame);
        }
        #endregion
    }
}
