/*
 * Keeps the serving side's state for one remote client: a random client id, the current
 * transaction and a table of opened entries whose handles come from the local file manager. A
 * repeating timer passes this client to the callback each time it elapses. LockClient takes the
 * client's mutex and restarts that timer with the negotiated timeout, so every locked access
 * pushes the expiry back. LockClient and UnlockClient must be called in pairs on the same thread,
 * because a Mutex belongs to the thread that acquired it.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using FileManager.Manager;
using FileManager.FileManagerRemote.Utils;
using FileManager.ProvidedObjects;
using System.Threading;


namespace FileManager.FileManagerRemote.RemoteClient
{
    internal class Server_Client : FileManagerProtocol.FMP_Client
    {
        #region Delegates
        internal delegate void ClientEndTime_Elapsed(Server_Client client);
        #endregion
        #region Structures
        internal struct FMP_Transaction
        {
            internal byte u08SeqId;
            internal Boolean isTransOK;
            internal UInt16 u16TransRes;
            internal byte[] tu08Data;
            internal UInt16 u16DataSize;
        }
        internal struct FMP_Entry
        {
            internal Handle hEntry;
            internal UInt16 u16EID;

            internal Boolean isFileEntry;
            internal UInt32 u32EntryIndex;
        }
        #endregion
        #region Attributs internes
        /// <summary>
        /// Open entries keyed by their 16-bit entry id. CloseAllEntries closes every handle listed
        /// here but leaves the keys in place.
        /// </summary>
        internal Dictionary<UInt16, FMP_Entry> thEntry;

        private readonly IFileManager fileManager;
        private readonly System.Timers.Timer clientTimer;
        private readonly System.Threading.Mutex clientMut;

        internal FMP_Transaction curTrans;
        #endregion
        #region Ctor
        internal Server_Client
            (UInt16 u16VProt, UInt16 u16MaxDatSz, short s16TO, UInt16 u16RequesterId, ClientEndTime_Elapsed callback)
            : base(u16VProt, u16MaxDatSz, s16TO, u16RequesterId)
        {
            fileManager = global::FileManager.Manager.FileManager.GetLocalProvider();

            clientTimer = new System.Timers.Timer();
            // The first expiry comes after 10000 ms. LockClient later replaces this interval with
            // s16Timeout.
            clientTimer.Interval = 10000;
            clientTimer.AutoReset = true;
           
            clientTimer.Elapsed += (sender, e) => callback(this);

            clientTimer.Start();

            clientMut = new System.Threading.Mutex();

            curTrans.u08SeqId = 0x80;

            u16ClientId = Utils.Utils.GenerateRand();
            thEntry = new Dictionary<ushort, FMP_Entry>();
        }
        #endregion
        #region meths internes
        internal bool CloseAllEntries()
        {
            foreach (KeyValuePair<UInt16, FMP_Entry> keyValue in thEntry)
            {
                fileManager.FileClose(keyValue.Value.hEntry);
            }

            return true;
        }

        internal void LockClient()
        {
            clientMut.WaitOne();
            clientTimer.Stop();
            // Interval must be positive, so a zero or negative s16Timeout makes this setter throw
            // ArgumentException. The value is taken as milliseconds.
            clientTimer.Interval = s16Timeout;
            clientTimer.Start();
        }
        internal void UnlockClient()
        {
            clientMut.ReleaseMutex();
        }
        #endregion
    }
}
