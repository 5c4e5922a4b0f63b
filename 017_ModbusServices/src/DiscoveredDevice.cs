using DiscoveryIpv6;

namespace ModbusServices
{
    /// <summary>
    /// A drive found by IPv6 discovery, with the status read from it. The list columns show
    /// CommRef, DeviceName, DriveHMIS, IPv6AddrIntID and the Localize button.
    /// </summary>
    public class DiscoveredDevice : DiscoveredItem
    {
        /// <summary>
        /// Register holding the drive state (HMIS), as in the ports panel.
        /// </summary>
        public const ushort HMISAdl = 3240;

        /// <summary>
        /// Drive states by HMIS code. Codes above STO are not known on the wire and follow it.
        /// </summary>
        public enum DriveHMISEnum
        {
            TUN = 0,
            DCB = 1,
            RDY = 2,
            NST = 3,
            RUN = 4,
            ACC = 5,
            DEC = 6,
            CLI = 7,
            FST = 8,
            FLU = 9,
            NLP = 11,
            PRA = 12,
            CTL = 13,
            OBR = 14,
            SOC = 15,
            USA = 17,
            TC = 18,
            ST = 19,
            FA = 20,
            YES = 21,
            EP = 22,
            FLT = 23,
            SS1 = 28,
            SLS = 29,
            STO = 30,
            DCP,
            TF,
            CTUN,
            FRF,
            VCO,
            ICC,
            REM,
            LOC,
            WAIT,
            LS,
            IDLE,
            URA,
            ASA,
            BSC,
            NO,
            FWUP
        }

        public DiscoveredDevice(IDiscoveredItem item)
            : base(item.IPv6AddrIntID, item.MacAddress, item.DeviceName, item.CommRef, item.ApplicationName, item.SoftwareVersion)
        {
            DriveHMIS = (DriveHMISEnum)(-1);
        }

        public DiscoveredDevice(string ipv6AddrIntId, string macAddress, string deviceName, string commRef, string applicationName, string softwareVersion, DriveHMISEnum driveHMIS)
            : base(ipv6AddrIntId, macAddress, deviceName, commRef, applicationName, softwareVersion)
        {
            DriveHMIS = driveHMIS;
        }

        /// <summary>
        /// -1 until the state has been read.
        /// </summary>
        public DriveHMISEnum DriveHMIS { get; set; }

        /// <summary>
        /// Text of the Localize button column; the list replaces it with the locate state.
        /// </summary>
        public string Localize
        {
            get { return "Localize"; }
        }
    }
}
