/*
 * Provides one file-system interface over the local disk and any number of registered file
 * servers. Each path-based call first runs Resolve, which either rewrites the path under a drive's
 * root and forwards the call to that drive's server, or leaves the path for System.IO. Handles a
 * server returns are recorded with that server, so later handle-based calls go back to it; any
 * other handle must be a LocalFile or LocalDir created here. The drive registry and the handle
 * table each have their own lock, and progress events of registered servers are relayed through
 * this object's own event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileManager.ProvidedObjects;
using FileManager.RequiredInterfaces;

namespace FileManager.FileManager
{
    /// <summary>
    /// The local file system. A path under a registered logical drive goes to that drive's file
    /// server, with the drive replaced by the server's root; any other path goes to the local disk.
    /// Results follow the C library: 0 is success. Nothing here throws, because the protocol server
    /// calls it while holding a client's lock.
    /// </summary>
    internal class FM_Redirector : IFileManager
    {
        #region Types
        /// <summary>
        /// One registered drive; progress keeps the exact delegate added to the server so that
        /// UnRegister can remove that same instance.
        /// </summary>
        private class LogicalDrive
        {
            internal IFileServer server;
            internal string rootPath;
            internal UpdateCmdProgress progress;
        }

        /// <summary>
        /// Local open file: isEOF is set by a short read and cleared by a successful seek; error is
        /// set to 1 when a read or write throws and is never cleared.
        /// </summary>
        private class LocalFile : Handle
        {
            internal FileStream stream;
            internal bool isEOF;
            internal short error;
        }

        /// <summary>
        /// Local listing: entries is the snapshot taken at open, so later changes on disk are not
        /// seen; next is the index ReadDir hands out next; null entries marks the listing closed.
        /// </summary>
        private class LocalDir : Handle
        {
            internal FileSystemInfo[] entries;
            internal int next;
        }
        #endregion

        #region Attributes
        public event UpdateCmdProgress onUpdateCmdProgress;

        /// <summary>
        /// Drive names match without regard to case, both when registering and when resolving.
        /// </summary>
        private readonly Dictionary<string, LogicalDrive> drives = new Dictionary<string, LogicalDrive>(StringComparer.OrdinalIgnoreCase);
        // Handles given by the drives' servers, with the server that owns each.
        private readonly Dictionary<Handle, IFileServer> remoteHandles = new Dictionary<Handle, IFileServer>();

        /// <summary>
        /// General failure result of the local operations here.
        /// </summary>
        private const ushort FAILED = (ushort)CmdResultCode.CMD_ENTRY_INVALID;
        /// <summary>
        /// Unix epoch, the base of the second counts ReadDir returns.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        #endregion

        #region Registry
        internal bool Register(IFileServer server, string logicalPath, string serverRootPath)
        {
            lock (drives)
            {
                // A null server, an empty name or a name already taken is refused; an existing
                // drive is never replaced.
                if (server == null || string.IsNullOrEmpty(logicalPath) || drives.ContainsKey(logicalPath))
                    return false;

                // A null root becomes empty, so the drive name is simply stripped from the path.
                var drive = new LogicalDrive { server = server, rootPath = serverRootPath ?? string.Empty };
                // The lambda reads onUpdateCmdProgress each time it fires, so subscribers added
                // after registration still receive the server's progress.
                drive.progress = (sender, e) => onUpdateCmdProgress?.Invoke(sender, e);
                server.onUpdateCmdProgress += drive.progress;
                drives.Add(logicalPath, drive);
                return true;
            }
        }

        internal bool UnRegister(string logicalPath)
        {
            lock (drives)
            {
                if (logicalPath == null || !drives.TryGetValue(logicalPath, out LogicalDrive drive))
                    return false;

                // Removing the stored delegate detaches only this redirector's relay; other
                // handlers on the server stay.
                drive.server.onUpdateCmdProgress -= drive.progress;
                return drives.Remove(logicalPath);
            }
        }

        internal void UnRegisterAll()
        {
            lock (drives)
            {
                foreach (var drive in drives.Values)
                    drive.server.onUpdateCmdProgress -= drive.progress;
                drives.Clear();
            }
        }

        /// <summary>
        /// The server of the drive path starts with, with the path rewritten under its root; or
        /// null, with the path trimmed of trailing NULs and given local separators.
        /// </summary>
        private IFileServer Resolve(ref string path)
        {
            // Trailing NUL characters are dropped before any prefix test, so a NUL-padded name
            // still matches a drive.
            path = (path ?? string.Empty).TrimEnd('\0');
            lock (drives)
            {
                foreach (var drive in drives)
                {
                    // The first matching drive found wins and only its name is replaced: with
                    // "Keypad1:\\" mapped to "Keypad\\", "Keypad1:\\log.txt" becomes
                    // "Keypad\\log.txt". Separators of a forwarded path are left as they are.
                    if (path.StartsWith(drive.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        path = drive.Value.rootPath + path.Substring(drive.Key.Length);
                        return drive.Value.server;
                    }
                }
            }
            // Only local paths get the platform's separator, so paths written with backslashes
            // also work on disk.
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            return null;
        }

        private IFileServer ServerOf(Handle handle)
        {
            lock (remoteHandles)
            {
                return handle != null && remoteHandles.TryGetValue(handle, out IFileServer server) ? server : null;
            }
        }

        /// <summary>
        /// Returns the handle unchanged so callers can record and return it in one expression; a
        /// null from a failed open is not recorded.
        /// </summary>
        private Handle Remember(IFileServer server, Handle handle)
        {
            if (handle != null)
                lock (remoteHandles)
                    remoteHandles[handle] = server;
            return handle;
        }

        private void Forget(Handle handle)
        {
            lock (remoteHandles)
                remoteHandles.Remove(handle);
        }
        #endregion

        #region Entry Access
        /// <summary>
        /// accessMode is an fopen mode: r, w, a, r+, w+, a+ ('b' is ignored).
        /// </summary>
        public Handle FileOpen(string filePath, string accessMode)
        {
            IFileServer server = Resolve(ref filePath);
            if (server != null)
                return Remember(server, server.FileOpen(filePath, accessMode));

            FileMode mode;
            FileAccess access;
            // 'b' is removed anywhere in the mode, so "rb" and "r+b" act as "r" and "r+"; any
            // other mode, null included, gives a null handle.
            switch ((accessMode ?? string.Empty).Replace("b", string.Empty))
            {
                case "r": mode = FileMode.Open; access = FileAccess.Read; break;
                case "w": mode = FileMode.Create; access = FileAccess.Write; break;
                case "a": mode = FileMode.Append; access = FileAccess.Write; break;
                case "r+": mode = FileMode.Open; access = FileAccess.ReadWrite; break;
                case "w+": mode = FileMode.Create; access = FileAccess.ReadWrite; break;
                // OpenOrCreate is used because FileMode.Append allows write access only; the seek
                // below puts the position at the end instead.
                case "a+": mode = FileMode.OpenOrCreate; access = FileAccess.ReadWrite; break;
                default: return null;
            }

            try
            {
                // FileShare.ReadWrite lets the same file be opened again through other handles
                // while this one is open.
                var stream = new FileStream(filePath, mode, access, FileShare.ReadWrite);
                // Only append modes start at the end; accessMode cannot be null here because the
                // switch matched a case.
                if (accessMode.StartsWith("a"))
                    stream.Seek(0, System.IO.SeekOrigin.End);
                return new LocalFile { stream = stream };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Handle OpenDir(string dirPath)
        {
            IFileServer server = Resolve(ref dirPath);
            if (server != null)
                return Remember(server, server.OpenDir(dirPath));

            try
            {
                // Lists files and subdirectories one level deep; a missing folder or denied access
                // gives a null handle.
                return new LocalDir { entries = new DirectoryInfo(dirPath).GetFileSystemInfos() };
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ushort FileClose(Handle fileHandle)
        {
            IFileServer server = ServerOf(fileHandle);
            if (server != null)
            {
                // The handle leaves the table before the server closes it, so it is forgotten even
                // if that close fails.
                Forget(fileHandle);
                return server.FileClose(fileHandle);
            }

            if (!(fileHandle is LocalFile file) || file.stream == null)
                return FAILED;
            try
            {
                file.stream.Dispose();
                // The stream is cleared on success and on failure alike, so a second close of the
                // same handle returns FAILED.
                file.stream = null;
                return 0;
            }
            catch (Exception)
            {
                file.stream = null;
                return FAILED;
            }
        }

        public ushort CloseDir(Handle dirHandle)
        {
            IFileServer server = ServerOf(dirHandle);
            if (server != null)
            {
                Forget(dirHandle);
                return server.CloseDir(dirHandle);
            }

            if (!(dirHandle is LocalDir dir) || dir.entries == null)
                return FAILED;
            dir.entries = null;
            return 0;
        }
        #endregion

        #region Get Content of Handle Entry
        /// <summary>
        /// Reads up to size * count bytes into a new byte array and returns the number of bytes
        /// read. A short read sets the end-of-file flag.
        /// </summary>
        public ushort FileRead(ref object buffer, ushort size, ushort count, Handle fileHandle)
        {
            IFileServer server = ServerOf(fileHandle);
            if (server != null)
                return server.FileRead(ref buffer, size, count, fileHandle);

            // A local caller always gets a byte array, empty when nothing was read or the handle
            // is not an open local file.
            buffer = new byte[0];
            if (!(fileHandle is LocalFile file) || file.stream == null)
                return 0;
            try
            {
                // Asks for size * count bytes, e.g. size 4 and count 10 ask for 40.
                var data = new byte[size * count];
                int read = 0, got;
                // FileStream.Read may return fewer bytes than asked before the end, so it is
                // called again until the buffer is full or it returns 0.
                while (read < data.Length && (got = file.stream.Read(data, read, data.Length - read)) > 0)
                    read += got;
                // In the example, if only 25 bytes remain, isEOF is set, the array is cut to 25
                // bytes and 25 is returned.
                if (read < data.Length)
                {
                    file.isEOF = true;
                    Array.Resize(ref data, read);
                }
                buffer = data;
                return (ushort)read;
            }
            catch (Exception)
            {
                // The error flag stays set for FileError; bytes read before the exception are
                // discarded.
                file.error = 1;
                return 0;
            }
        }

        /// <summary>
        /// Whole file; outputBuffer stays null and 0 is returned when it cannot be read.
        /// </summary>
        public int FileRead(out byte[] outputBuffer, string filePath)
        {
            outputBuffer = null;
            IFileServer server = Resolve(ref filePath);
            if (server != null)
                return server.FileRead(out outputBuffer, filePath);

            try
            {
                // ReadAllBytes gives an empty array for an empty file, so 0 with a non-null buffer
                // means an empty file rather than a failure.
                outputBuffer = File.ReadAllBytes(filePath);
                return outputBuffer.Length;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Gives 0 and the next entry, then a non-zero result with an empty name at the end.
        /// Times are seconds since 1970 (UTC).
        /// </summary>
        public ushort ReadDir(Handle dirHandle, ref FS_Find_Data result)
        {
            IFileServer server = ServerOf(dirHandle);
            if (server != null)
                return server.ReadDir(dirHandle, ref result);

            // result is reset first, so every failure and the end of the listing give an empty
            // name.
            result = new FS_Find_Data { strName = string.Empty };
            if (!(dirHandle is LocalDir dir) || dir.entries == null)
                return FAILED;
            // Past the last entry the result is EOF_REACH_OUT_OF_RANGE, on this and every later
            // call.
            if (dir.next >= dir.entries.Length)
                return (ushort)CmdResultCode.EOF_REACH_OUT_OF_RANGE;

            try
            {
                // next advances before the entry is read, so an entry that throws is skipped on
                // the following call.
                FileSystemInfo entry = dir.entries[dir.next++];
                // Refresh rereads the entry from disk, since the snapshot's values date from when
                // the directory was opened.
                entry.Refresh();
                result.strName = entry.Name;
                result.info.Attrib = (int)entry.Attributes;
                // Directories report size 0; file length and second counts are cast to int.
                result.info.Size = entry is FileInfo fileInfo ? (int)fileInfo.Length : 0;
                result.info.DateTimeCreate = (int)(entry.CreationTimeUtc - epoch).TotalSeconds;
                result.info.DateAccess = (int)(entry.LastAccessTimeUtc - epoch).TotalSeconds;
                result.info.DateTimeWr = (int)(entry.LastWriteTimeUtc - epoch).TotalSeconds;
                return 0;
            }
            catch (Exception)
            {
                return FAILED;
            }
        }
        #endregion

        #region Write Content of Handle Entry
        /// <summary>
        /// Writes size * count bytes of buffer and returns the number of items written.
        /// </summary>
        public ushort FileWrite(object buffer, ushort size, ushort count, Handle fileHandle)
        {
            IFileServer server = ServerOf(fileHandle);
            if (server != null)
                return server.FileWrite(buffer, size, count, fileHandle);

            // Only a byte array is accepted locally; size 0 writes nothing and returns 0.
            if (!(fileHandle is LocalFile file) || file.stream == null || !(buffer is byte[] data) || size == 0)
                return 0;
            try
            {
                // Writes size * count bytes from the start of data, e.g. size 1 and count 512
                // write 512 bytes; the flush puts them in the file before the count is returned.
                file.stream.Write(data, 0, size * count);
                file.stream.Flush();
                return count;
            }
            catch (Exception)
            {
                file.error = 1;
                return 0;
            }
        }

        /// <summary>
        /// Creates or replaces the whole file. 0 when all bytes were written.
        /// </summary>
        public ushort FileWrite(byte[] buffer, string filePath)
        {
            // A copy is resolved so that filePath stays unchanged for FileOpen, which resolves it
            // again itself.
            string path = filePath;
            IFileServer server = Resolve(ref path);
            if (server == null)
            {
                try
                {
                    File.WriteAllBytes(path, buffer);
                    return 0;
                }
                catch (Exception)
                {
                    return FAILED;
                }
            }

            // A remote file goes through the handle calls, whose count is a ushort, so the data is
            // sent in parts.
            Handle handle = FileOpen(filePath, "w");
            if (handle == null)
                return FAILED;
            bool isComplete = true;
            // Parts are at most 65535 bytes: 150000 bytes go as 65535, 65535 and 18930. The loop
            // stops at the first short write; an empty buffer still leaves an empty file.
            for (int done = 0; isComplete && done < buffer.Length; done += ushort.MaxValue)
            {
                ushort chunk = (ushort)Math.Min(ushort.MaxValue, buffer.Length - done);
                var part = new byte[chunk];
                Array.Copy(buffer, done, part, 0, chunk);
                isComplete = FileWrite(part, 1, chunk, handle) == chunk;
            }
            // The file is closed even after a short write; the close result is returned only when
            // every part was written.
            ushort closed = FileClose(handle);
            return isComplete ? closed : FAILED;
        }
        #endregion

        #region Entry Operations
        public ushort FileCopy(string src, string dest)
        {
            // Whole-file read then write, so source and destination may be on different drives, or
            // one local and one remote.
            FileRead(out byte[] data, src);
            return data == null ? FAILED : FileWrite(data, dest);
        }

        public ushort Remove(string filename)
        {
            IFileServer server = Resolve(ref filename);
            if (server != null)
                return server.Remove(filename);

            // File.Delete does not throw for a missing file, so the existence check turns a
            // missing file into a failure.
            return Run(() => { if (!File.Exists(filename)) throw new FileNotFoundException(); File.Delete(filename); });
        }

        public ushort RemoveDir(string dirname)
        {
            IFileServer server = Resolve(ref dirname);
            if (server != null)
                return server.RemoveDir(dirname);

            // Not recursive: a directory that is not empty fails.
            return Run(() => Directory.Delete(dirname));
        }

        /// <summary>
        /// Both paths must be on the same file system.
        /// </summary>
        public ushort Rename(string oldPathName, string newPathName)
        {
            IFileServer server = Resolve(ref oldPathName);
            // Both paths are rewritten here; a rename between two drives, or between a drive and
            // the local disk, is refused.
            if (server != Resolve(ref newPathName))
                return FAILED;
            if (server != null)
                return server.Rename(oldPathName, newPathName);

            return Run(() =>
            {
                // A path naming a directory is moved as a directory; anything else is moved as a
                // file.
                if (Directory.Exists(oldPathName))
                    Directory.Move(oldPathName, newPathName);
                else
                    File.Move(oldPathName, newPathName);
            });
        }

        public ushort MakeDir(string newdirname)
        {
            IFileServer server = Resolve(ref newdirname);
            if (server != null)
                return server.MakeDir(newdirname);

            // Directory.CreateDirectory succeeds on an existing directory, so an existing file or
            // directory is made a failure here; missing parents are created.
            return Run(() => { if (Directory.Exists(newdirname) || File.Exists(newdirname)) throw new IOException(); Directory.CreateDirectory(newdirname); });
        }

        /// <summary>
        /// Maps completion to 0 and any exception to FAILED.
        /// </summary>
        private static ushort Run(Action operation)
        {
            try
            {
                operation();
                return 0;
            }
            catch (Exception)
            {
                return FAILED;
            }
        }
        #endregion

        #region Entry Status
        public int FileTell(Handle fileHandle)
        {
            IFileServer server = ServerOf(fileHandle);
            if (server != null)
                return server.FileTell(fileHandle);

            if (!(fileHandle is LocalFile file) || file.stream == null)
                return 0;
            // Position is a long cast to int; a handle that is not an open local file gives 0.
            return (int)file.stream.Position;
        }

        /// <summary>
        /// origin is a ProvidedObjects.SeekOrigin value. A successful seek clears the end-of-file
        /// flag.
        /// </summary>
        public ushort FileSeek(Handle fileHandle, int offset, ushort origin)
        {
            IFileServer server = ServerOf(fileHandle);
            if (server != null)
                return server.FileSeek(fileHandle, offset, origin);

            // Origins above FS_SEEK_END are refused; the cast below takes the number as it is, as
            // System.IO.SeekOrigin Begin 0, Current 1, End 2.
            if (!(fileHandle is LocalFile file) || file.stream == null || origin > (ushort)ProvidedObjects.SeekOrigin.FS_SEEK_END)
                return FAILED;
            try
            {
                file.stream.Seek(offset, (System.IO.SeekOrigin)origin);
                // A seek that throws, such as one before the start, returns FAILED and leaves the
                // flag as it was.
                file.isEOF = false;
                return 0;
            }
            catch (Exception)
            {
                return FAILED;
            }
        }

        public bool FileEOF(Handle fileName)
        {
            IFileServer server = ServerOf(fileName);
            if (server != null)
                return server.FileEOF(fileName);

            // Any handle that is not a local file reports false.
            return fileName is LocalFile file && file.isEOF;
        }

        /// <summary>
        /// 0 while no operation on the file failed; 1 otherwise, as for a handle that is no file.
        /// </summary>
        public short FileError(Handle fileName)
        {
            IFileServer server = ServerOf(fileName);
            if (server != null)
                return server.FileError(fileName);

            return fileName is LocalFile file ? file.error : (short)1;
        }
        #endregion
    }
}
