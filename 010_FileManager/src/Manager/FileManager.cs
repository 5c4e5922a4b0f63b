using FileManager.FileManager;
using FileManager.FileManagerRemote.Interface;
using FileManager.FileManagerRemote.RemoteClient;
using FileManager.ProvidedObjects;
using FileManager.RequiredInterfaces;

namespace FileManager.Manager
{
    /// <summary>
    /// Entry point of the file manager. The local provider is the one file system of the process:
    /// the local disk plus the logical drives registered here. The remote provider serves it to
    /// devices through the file manager protocol.
    /// </summary>
    public static class FileManager
    {
        private static readonly FM_Redirector localProvider = new FM_Redirector();
        private static FMPServer remoteProvider;
        private static readonly object remoteLock = new object();

        public static IFileManager GetLocalProvider()
        {
            return localProvider;
        }

        /// <summary>
        /// Created on first use; every later call returns the same server.
        /// </summary>
        public static IFMPServices GetRemoteProvider()
        {
            lock (remoteLock)
            {
                if (remoteProvider == null)
                    remoteProvider = new FMPServer(localProvider);
                return remoteProvider;
            }
        }

        /// <summary>
        /// Paths starting with logicalPath (e.g. "Keypad1:\\") go to server, with logicalPath
        /// replaced by serverRootPath (e.g. "Keypad\\"). False when logicalPath is already taken.
        /// </summary>
        public static bool RegisterNewFSInLocal(IFileServer server, string logicalPath, string serverRootPath)
        {
            return localProvider.Register(server, logicalPath, serverRootPath);
        }

        public static bool UnRegisterLocalFS(string logicalPath)
        {
            return localProvider.UnRegister(logicalPath);
        }

        public static void UnRegisterAllLocalFS()
        {
            localProvider.UnRegisterAll();
        }
    }
}
