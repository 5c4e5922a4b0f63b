namespace SoMove.FirmwareUpdateApplication.Model
{

    /// <summary>
    /// Contains all update item supported by Firmware Update tool.
    /// </summary>
    public static class FirmwareUpdateToolConstants
    {
        public const string Product = "Product";
        public const string Keypad = "Keypad";
        public const string EthOpt = "EthOpt";
        public const string Profinet = "Profinet";
        /// <summary>
        /// Holds a help topic file name, not an update item name like its siblings.
        /// </summary>
        public const string HelptopicID = "SoMoveFDT_FirmwareUpdate-77C0653E.htm";
        public const string Bacnet = "Bacnet";
    }
}
