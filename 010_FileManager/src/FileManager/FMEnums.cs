namespace FileManager.FileManager
{
    /// <summary>
    /// Function codes of the file manager protocol (FUNCTION_CODE).
    /// </summary>
    public enum FMImplementation : byte
    {
        FMP_OPEN_NEG = 1,
        FMP_OPEN_OW = 2,
        FMP_CLOSE_OW = 3,
        FMP_READ_OW = 4,
        FMP_WRITE_OW = 5,
        FMP_ENTRISE_OPE_OW = 6,
        FMP_STATUS_OW = 7
    }

    public enum OpenReqSubCode : byte
    {
        OPEN_OW_SUB_CODE_FILE = 1,
        OPEN_OW_SUB_CODE_DIRECTORY = 2
    }

    public enum CloseReqSubCode : byte
    {
        CLOSE_REQUEST_ENTRY_TYPE_FILE = 1,
        CLOSE_REQUEST_ENTRY_TYPE_DIRECTORY = 2
    }

    public enum ReadReqSubCode : byte
    {
        READ_REQ_SUB_CODE_FILE = 1,
        READ_REQ_SUB_CODE_DIRECTORY = 2,
        READ_REQ_SUB_CODE_GET_POSITION = 3
    }

    public enum WriteReqSubCode : byte
    {
        WRITE_REQ_SUB_CODE_FILE = 1,
        WRITE_REQ_SUB_CODE_SEEK = 2
    }

    public enum EntrysOPeSubCode : byte
    {
        SUB_CODE_REMOVE = 1,
        SUB_CODE_REMOVE_DIR = 2,
        SUB_CODE_MAKE_DIR = 3,
        SUB_CODE_RENAME = 4
    }

    public enum StatutsSubCode : byte
    {
        SUB_CODE_EOF = 1,
        SUB_CODE_ERROR = 2
    }

    /// <summary>
    /// Result words of the server. 0 is success; EOF_REACH_OUT_OF_RANGE is the end of a file or of
    /// a listing, which the client reads as 1; the others follow ERROR_CODES.
    /// </summary>
    public enum CmdResultCode : ushort
    {
        CMD_NO_ERR = 0,
        EOF_REACH_OUT_OF_RANGE = 1,
        CMD_BAD_PARAMETER = 0x8083,
        CMD_FM_IMPLEMENTATION_ERR = 0x8180,
        CMD_ILLEGAL_CMD = 0x8181,
        CMD_VERSION_NOT_SUPPORTED = 0x8182,
        CMD_FM_BAD_CLIENT_ID = 0x8280,
        CMD_ENTRY_INVALID = 0x8281,
        CMD_ENTRY_TYPE_MISSMATCH = 0x8282
    }
}
