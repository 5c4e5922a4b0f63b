/*
 * Declares the file-system types and contract offered to callers: entry metadata, a
 * directory-listing record, seek origins, and a progress-event delegate. The interface covers
 * handle-based and path-based file access, directory listing, entry operations and status queries.
 */
using UtilsUC;

namespace FileManager.ProvidedObjects
{
    /// <summary>
    /// Seven int metadata fields; FileRemClient's serializer writes them in its own order, not in
    /// this declaration order.
    /// </summary>
    public struct Entry_Info
    {
        public int Attrib;
        public int BlckSize;
        public int BlkCnt;
        public int DateAccess;
        public int DateTimeCreate;
        public int DateTimeWr;
        public int Size;
    }

    /// <summary>
    /// One directory-listing result, pairing the metadata with the entry name.
    /// </summary>
    public struct FS_Find_Data
    {
        public Entry_Info info;
        public string strName;
    }

    /// <summary>
    /// The members take the default values 0, 1 and 2 in declaration order; FileSeek itself takes
    /// its origin as a plain ushort.
    /// </summary>
    public enum SeekOrigin
    {
        FS_SEEK_SET,
        FS_SEEK_CUR,
        FS_SEEK_END
    }

    public delegate void UpdateCmdProgress(object sender, ProgressEventArgs e);
    public interface IFileManager
    {
        /* ____________________ Event ___________________ */
        event UpdateCmdProgress onUpdateCmdProgress;

        /* ____________________ Entry Access ___________________ */
        Handle FileOpen(string filePath, string accessMode);
        Handle OpenDir(string dirPath);  
            
        ushort FileClose(Handle fileHandle);
        ushort CloseDir(Handle dirHandle);

        /* ____________________ Get Content of Handle Entry ___________________ */
        ushort FileRead(ref object buffer, ushort size, ushort count, Handle fileHandle);
        /// <summary>
        /// This overload takes a path instead of a handle and returns the data through an out
        /// array.
        /// </summary>
        int FileRead(out byte[] outputBuffer, string filePath);
        ushort ReadDir(Handle dirHandle, ref FS_Find_Data result);

        /* ____________________ Write Content of Handle Entry ___________________ */
        ushort FileWrite(object buffer, ushort size, ushort count, Handle fileHandle);
        ushort FileWrite(byte[] buffer, string filePath);

        /* ____________________ Entry Opetrations ___________________ */
        ushort FileCopy(string src, string dest);
        ushort Remove(string filename);
        ushort RemoveDir(string dirname);
        ushort Rename(string oldPathName, string newPathName);
        ushort MakeDir(string newdirname);

        /* ____________________ Entry Status ___________________ */
        int FileTell(Handle fileHandle);
        ushort FileSeek(Handle fileHandle, int offset, ushort origin);
        bool FileEOF(Handle fileName);
        short FileError(Handle fileName);
    }
}
