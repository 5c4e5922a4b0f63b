/*
 * One decoded register: its address from the embedded address list and the 32-bit value read at
 * the matching file slot.
 */
namespace TeSysUPS2Decoder
{
    internal class TeSysUPS2RegisterInfo
    {
        public int Address
        {
            get;
            set;
        }

        public int Value
        {
            get;
            set;
        }

        public TeSysUPS2RegisterInfo(int address, int value)
        {
            this.Address = address;
            this.Value = value;
        }
    }
}
