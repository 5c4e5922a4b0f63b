using System;

namespace DriveApplication
{
    /// <summary>
    /// Command bits written by WritePosCommandAndTarget.
    /// </summary>
    [Flags]
    public enum CommandEnum
    {
        None = 0,
        RunOrder = 0x01,
        ResetFault = 0x02,
        ForwardReverse = 0x04,
        PowerOn = 0x08,
        QuickStop = 0x10,
        HaltActive = 0x20
    }
}
