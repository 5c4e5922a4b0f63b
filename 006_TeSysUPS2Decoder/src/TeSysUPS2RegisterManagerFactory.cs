/*
 * Maps a file version to its register manager: V250 and V210 get their own classes, and every
 * other value, including V150 and None, gets the V0 manager.
 */
namespace TeSysUPS2Decoder
{
    internal static class TeSysUPS2RegisterManagerFactory
    {
        public static TeSysUPS2RegisterManager GetTeSysUPS2RegisterManager(TeSysUPS2Version ps2Version)
        {
            switch (ps2Version)
            {
                case TeSysUPS2Version.V250:
                    return (new TeSysUPS2RegisterManagerV250());

                case TeSysUPS2Version.V210:
                    return (new TeSysUPS2RegisterManagerV210());

                default:
                    return (new TeSysUPS2RegisterManagerV0());
            }
        }
    }
}
