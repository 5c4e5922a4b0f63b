/*
 * Enumerations whose numeric values are tied to file data: version values are compared with the
 * file header, and base and module types are cast from integers read from the file.
 */
namespace TeSysUPS2Decoder
{
    internal enum TeSysUPS2BaseType
    {
        Protector,
        Starter,
        Controller,
        Unknown
    }

    internal enum TeSysUPS2ModuleType
    {
        empty,
        LULC031,
        LULC032,
        LULC033,
        LULC07,
        LULC08,
        LULC09,
        LUFC14,
        LULC15,
        None = -1
    }

    internal enum TeSysUPS2Version
    {
        V0 = 0,
        V150 = 150,
        V210 = 210,
        V250 = 250,
        None = -1
    }
}
