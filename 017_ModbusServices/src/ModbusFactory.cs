/*
 * Builds the Modbus manager and registers the local services on its local server, each built
 * around the manager's own local client. The polling service is also registered as the manager's
 * alternate server. The new manager is returned and also kept in a static field.
 */
using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusServices.Polling;
using ModbusServices.DriveApplications;
using ModbusServices.FMP;
using ModbusServices.Keypad;
using ModbusServices.ParametersAcc;
using ModbusServices.ZallanexIdentification;


namespace ModbusServices
{
    public class ModbusFactory
    {
        /// <summary>
        /// Shared by every instance; each call to ModbusManagerFactory replaces it.
        /// </summary>
        public static ModbusManager mbusManager;

        /// <summary>
        /// isMdbMaster is passed unchanged to the ModbusManager constructor.
        /// </summary>
        public  ModbusManager ModbusManagerFactory(bool isMdbMaster)
        {
            mbusManager = new ModbusManager(isMdbMaster);
            // zallanex services 
            var identificationSvc = new ZallanexIdentification.ZallanexIdentification(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(identificationSvc);

            // write params as specified by Template
            var paramWriteSvc = new WriteParameter(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(paramWriteSvc);

            // read params as specified by Template
            var paramReadSvc  = new ReadParameter(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(paramReadSvc);

            // FMP commands as per Template 
            var FMPSvc = new MbuFMPService(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(FMPSvc);

            // Drive Applications as in old webui : resources & co 
            var driveApplicationsSvc = new ModbusDriveSvc(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(driveApplicationsSvc);
           
            // Registered twice: once as a local service and once as the alternate server.
            ModbusPolling pollingSvc = new ModbusPolling(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(pollingSvc);
            mbusManager.RegisterAlternateMbuServer(pollingSvc);

            Keypad.Keypad keypadSvc = new Keypad.Keypad(mbusManager.ModbusLocalClient);
            mbusManager.ModbusLocalServer.RegisterNewLocalService(keypadSvc);

            return mbusManager;
        }

    
    }
}
