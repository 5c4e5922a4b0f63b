namespace FileManager.ProvidedObjects
{
    /// <summary>
    /// Opaque handle on an open entry. Each file system hands out its own kind; null means the
    /// open failed.
    /// </summary>
    public abstract class Handle
    {
    }

    /// <summary>
    /// File opened through the file manager protocol: the file id the server gave, and the index
    /// and error word of its latest reply.
    /// </summary>
    public class HandleFID : Handle
    {
        public ushort FID;
        public uint index;
        public ushort error;
    }

    /// <summary>
    /// Directory opened through the file manager protocol: the directory id the server gave, and
    /// the index and error word of its latest reply.
    /// </summary>
    public class HandleDID : Handle
    {
        public ushort DID;
        public uint index;
        public ushort error;
    }
}
