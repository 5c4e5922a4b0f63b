/*
 * Gives the file manager its own names for the function codes, subcodes and error words of the
 * FileManagerProtocol library. Each member takes the value of the protocol constant it names, so a
 * code read from a message can be cast to these enums, and a member cast back gives the protocol's
 * exact number. The names differ from the protocol's own, but the values are shared.
 */
using FileManagerProtocol;

namespace FileManager.FileManager
{
    /// <summary>
    /// Function codes of the file manager protocol (FUNCTION_CODE).
    /// </summary>
    public enum FMImplementation : byte
    {
        FMP_OPEN_NEG = FUNCTION_CODE.NEGOTIATE,
        FMP_OPEN_OW = FUNCTION_CODE.OPEN,
        FMP_CLOSE_OW = FUNCTION_CODE.CLOSE,
        FMP_READ_OW = FUNCTION_CODE.READ,
        FMP_WRITE_OW = FUNCTION_CODE.WRITE,
        FMP_ENTRISE_OPE_OW = FUNCTION_CODE.ENTOPE,
        FMP_STATUS_OW = FUNCTION_CODE.STATUS
    }

    /// <summary>
    /// The subcode enums split the protocol's single FUNCTION_SUBCODE list by function code: open,
    /// close, read, write, entry operations and status each get the subcodes named for them.
    /// </summary>
    public enum OpenReqSubCode : byte
    {
        OPEN_OW_SUB_CODE_FILE = FUNCTION_SUBCODE.OPENFILE,
        OPEN_OW_SUB_CODE_DIRECTORY = FUNCTION_SUBCODE.OPENDIR
    }

    public enum CloseReqSubCode : byte
    {
        CLOSE_REQUEST_ENTRY_TYPE_FILE = FUNCTION_SUBCODE.CLOSEFILE,
        CLOSE_REQUEST_ENTRY_TYPE_DIRECTORY = FUNCTION_SUBCODE.CLOSEDIR
    }

    public enum ReadReqSubCode : byte
    {
        READ_REQ_SUB_CODE_FILE = FUNCTION_SUBCODE.READFILE,
        READ_REQ_SUB_CODE_DIRECTORY = FUNCTION_SUBCODE.READDIR,
        READ_REQ_SUB_CODE_GET_POSITION = FUNCTION_SUBCODE.READTELL
    }

    public enum WriteReqSubCode : byte
    {
        WRITE_REQ_SUB_CODE_FILE = FUNCTION_SUBCODE.WRITEFILE,
        WRITE_REQ_SUB_CODE_SEEK = FUNCTION_SUBCODE.WRITESEEK
    }

    public enum EntrysOPeSubCode : byte
    {
        SUB_CODE_REMOVE = FUNCTION_SUBCODE.OPE_SUB_CODE_REMOVE,
        SUB_CODE_REMOVE_DIR = FUNCTION_SUBCODE.OPE_SUB_CODE_REMDIR,
        SUB_CODE_MAKE_DIR = FUNCTION_SUBCODE.OPE_SUB_CODE_MAKE,
        SUB_CODE_RENAME = FUNCTION_SUBCODE.OPE_SUB_CODE_RENAME
    }

    public enum StatutsSubCode : byte
    {
        SUB_CODE_EOF = FUNCTION_SUBCODE.STATUS_EOF,
        SUB_CODE_ERROR = FUNCTION_SUBCODE.STATUS_ERROR
    }

    /// <summary>
    /// Result words of the server. 0 is success; EOF_REACH_OUT_OF_RANGE is the end of a file or of
    /// a listing, which the client reads as 1; the others are ERROR_CODES.
    /// </summary>
    public enum CmdResultCode : ushort
    {
        CMD_NO_ERR = 0,
        EOF_REACH_OUT_OF_RANGE = 1,
        /// <summary>
        /// These members reuse protocol error codes under other names; for example FM_Redirector's
        /// general failure result, CMD_ENTRY_INVALID, has the value of ERROR_CODES.UNKWOWN_FID.
        /// </summary>
        CMD_BAD_PARAMETER = ERROR_CODES.MESSAGE_INV_LGTH,
        CMD_FM_IMPLEMENTATION_ERR = ERROR_CODES.UNKNOWN_CODE,
        CMD_ILLEGAL_CMD = ERROR_CODES.UNKNOWN_SUBCODE,
        CMD_VERSION_NOT_SUPPORTED = ERROR_CODES.SEQUENCEMENT_ERROR,
        CMD_FM_BAD_CLIENT_ID = ERROR_CODES.UNKWOWN_CLIENTID,
        CMD_ENTRY_INVALID = ERROR_CODES.UNKWOWN_FID,
        CMD_ENTRY_TYPE_MISSMATCH = ERROR_CODES.UNKNOWN_DID
    }
}
