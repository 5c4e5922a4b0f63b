// Stand-in for ATVLib.Device of the maker's drive-access library (used by 017 ConfigControl):
// the base of a drive connection, with its stop-bits setting.
namespace ATVLib
{
    public class Device
    {
        public enum EStopBits
        {
            One,
            OnePointFive,
            Two
        }
    }
}
