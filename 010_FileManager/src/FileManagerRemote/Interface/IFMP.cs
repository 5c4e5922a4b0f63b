/*
 * Declares the remote protocol contracts: one maps a raw request buffer to a raw response buffer;
 * the other has one bool-returning service per request kind, each taking the message by ref, plus
 * a maximum buffer size query.
 */
using FileManagerProtocol;

namespace FileManager.FileManagerRemote.Interface
{
    public interface IFMPServices
    {
        byte[] ProcessRequest(byte[] FMBuffer);
    }

    public interface IFMP
    {
        /* ____________________ Service ___________________ */
        bool IFMP_OpenService(ref FMP_Message fmp_Message);

        bool IFMP_CloseService(ref FMP_Message fmp_Message);
        bool IFMP_ReadService(ref FMP_Message fmp_Message);
        bool IFMP_WriteService(ref FMP_Message fmp_Message);
        bool IFMP_EntriesOpeService(ref FMP_Message fmp_Message);
        bool IFMP_StatusService(ref FMP_Message fmp_Message);
        ushort IFMP_GetMaxBufferSize();
    }
}
