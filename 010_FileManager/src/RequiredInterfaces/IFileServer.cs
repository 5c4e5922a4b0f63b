/*
 * Declares a file-server contract with the same handle-based and path-based operations as
 * IFileManager, reusing its types and progress-event delegate, but without the path-based
 * FileWrite overload.
 */
using FileManager.ProvidedObjects;

namespace FileManager.RequiredInterfaces
{
    public interface IFileServer
    {
        /* ____________________ Event ___________________ */
        event UpdateCmdProgress onUpdateCmdProgress;

        /* ____________________ Entry Access ___________________ */
        Handle FileOpen(string filePath, string accessMode);
        Handle OpenDir(string dirPath);
        ushort FileClose(Handle Handle);
        ushort CloseDir(Handle dirHandle);

        /* ____________________ Get Content of Handle Entry ___________________ */
        ushort FileRead(ref object buffer, ushort size, ushort count, Handle Handle);
        int FileRead(out byte[] outputBuffer, string filePath);
        ushort ReadDir(Handle dirHandle, ref FS_Find_Data result);

        /* ____________________ Write Content of Handle Entry ___________________ */
        ushort FileWrite(object buffer, ushort size, ushort count, Handle Handle);

        /* ____________________ Entry Opetrations ___________________ */
        ushort Remove(string filename);
        ushort RemoveDir(string dirname);
        ushort Rename(string oldPathName, string newPathName);
        ushort MakeDir(string newdirname);

        /* ____________________ Entry Status ___________________ */
        int FileTell(Handle Handle);
        /// <summary>
        /// The origin is a raw ushort rather than the SeekOrigin enum from the shared types.
        /// </summary>
        ushort FileSeek(Handle Handle, int offset, ushort origin);
        bool FileEOF(Handle fileName);
        short FileError(Handle fileName);
        /// <summary>
        /// Copies by source and destination path, with no handle involved.
        /// </summary>
        ushort FileCopy(string src, string dest);
    }
}
