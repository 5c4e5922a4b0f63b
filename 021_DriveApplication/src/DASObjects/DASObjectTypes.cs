using System;
using System.Runtime.InteropServices;

namespace DriveApplication.DASObjects
{
    /// <summary>
    /// Rôle du drive dans le réseau Drive to Drive
    /// </summary>
    public enum D2DRole
    {
        None = 0,
        Master = 1,
        Slave = 2
    }

    /// <summary>
    /// Etat Drive to Drive; les noms sont affichés dans la grille de supervision
    /// </summary>
    public enum D2DState
    {
        Init = 0,
        Config = 1,
        Ready = 2,
        Running = 3,
        Fault = 4
    }

    /// <summary>
    /// Résultat d'une donnée de supervision (0 = OK)
    /// </summary>
    public enum D2DRes
    {
        OK = 0,
        KO = 1,
        InvalidParam = 2
    }

    /// <summary>
    /// Type d'une donnée de supervision (bits 4-7 de l'octet de type)
    /// </summary>
    public enum ParamType
    {
        List = 0,
        Num16 = 1,
        Num32 = 2,
        Reg16 = 3
    }

    /// <summary>
    /// Objet 0x2300: statut Drive to Drive, tel qu'il arrive dans la réponse
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct D2DDASObject
    {
        public byte deviceID;
        public byte deviceRole;
        public byte masterID;
        public byte d2DState;
        public byte devStateData;
        public UInt32 registeredDevices;
        public UInt32 availableDevices;
    }

    /// <summary>
    /// Entête de la réponse du service MSMonitor (0x23/0x10)
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorServiceRespHeader
    {
        public byte nbOfMsMonitorData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorDataRes
    {
        public byte result;
        public UInt16 adl;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorData
    {
        public byte type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorDataList
    {
        public UInt16 value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorDataReg16
    {
        public UInt16 value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorDataNum16
    {
        public UInt16 value;
        public byte valueDot;
        public byte valueUnitSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorDataNum32
    {
        public UInt32 value;
        public byte valueDot;
        public byte valueUnitSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MSMonitorDataUnit
    {
        public byte unitVal;
    }
}
