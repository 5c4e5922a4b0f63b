namespace SoMove.FirmwareUpdateApplication.Model
{
    /// <summary>
    ///  Enumerates the various possible firmware upgrade operations on the device.
    /// </summary>
    public enum FirmwareCompatibility
    {
        /// <summary>
        ///  The operation is to update to the same version
        /// </summary>
        SameVersion = 0x0,

        /// <summary>
        ///  Upgrade operation.
        /// </summary>
        Upgrade = 0x1,

        /// <summary>
        ///  Downgrade operation.
        /// </summary>
        Downgrade = 0x2
    }
}
