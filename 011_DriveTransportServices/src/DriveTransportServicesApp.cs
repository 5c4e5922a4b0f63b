/*
 * Builds and parses the byte frames exchanged with a drive for sessions, heartbeats, parameter and
 * object access, and long-running services. Each public Encode method in DriveTransportServices
 * packs the Requester fields into a 16-bit id and puts it, the session id and the R data into a
 * BasicDriveService. It then hands that to a per-service class, which sets the service id, lays
 * out the service-specific bytes and calls DriveServices_Definition.EncodeBasicFrame to prepend
 * the 8-byte header. Decoding runs the other way: DecodeBasicFrame splits the header from the
 * data, and the per-service Decode checks the echoed service id before reading its own fields. The
 * session, heartbeat and service decoders preset a failure code, so a null, short or mismatched
 * reply still yields a result instead of an exception.
 */
using System.Diagnostics;
namespace DriveTransportServices
{
    /// <summary>
    /// Groups the public structs and enums that callers pass in and get back. Several enums are
    /// cast straight from frame bytes, so their members must keep their numeric values for replies
    /// to map to the right member.
    /// </summary>
    public class DriveTransportTypes
    {
        #region Structures
        // Defines the requester used to access the drive service
        public struct Requester
        {
            /// <summary>
            /// Lands in bits 0 to 2 of the id built by ComputeRequesterId, so only 0 to 7 stay
            /// clear of the deviceType bits.
            /// </summary>
            public byte accessLevel;
            /// <summary>
            /// Shifted left by 3, which puts it in bits 3 to 10 of the requester id.
            /// </summary>
            public byte deviceType;
            /// <summary>
            /// Shifted left by 11; values up to 31 fit, and the ushort cast drops any higher bits.
            /// </summary>
            public byte familyType;
        }
        // Defines specific fields used in the Drive Transport Services
        public struct OpenSessionServiceResult
        {
            /// <summary>
            /// Read from byte 0 of the reply data; it stays SESSION_OK (zero) when the data section
            /// is not exactly four bytes.
            /// </summary>
            public eSessionResult Error;
            public eResponseCode responseCode;
            /// <summary>
            /// First copied from the header session byte, then replaced by data byte 1 when a
            /// four-byte data section is present.
            /// </summary>
            public byte SessionId;
            /// <summary>
            /// Read big-endian from data bytes 2 and 3.
            /// </summary>
            public ushort TimeOut;
        }

        /// <summary>
        /// Filled by GetSessionInfo.Decode; SessionCount and oldestSession are set only when Error
        /// is SESSION_OK and the data section is exactly three bytes.
        /// </summary>
        public struct GetSessionInfoServiceResult
        {
            public eResponseCode responseCode;
            public eSessionResult Error;
            public byte SessionCount;
            /// <summary>
            /// True only when the third data byte equals 1; any other value reads as false.
            /// </summary>
            public bool oldestSession;
        }

        // Defines specific fields used in the Transport Function Services
        public struct ParamDesc
        {
            // ADL of the parameter
            public ushort address;
            // Well know code assigned to the parameter. It corresponds to the Shortname (olgly Piccolo name)
            public string code;
            // Value of the parameter after loading factory parameters in the device
            public uint defaultValue;
            // Number of decimal digits of the value of the parameter (signed and number type only)
            public byte dot;
            // Maximum value of the parameter (signed and number type only)
            public uint max;
            // Minimum value of the parameter (signed and number type only)
            public uint min;
            // Writability of the parameter (Never, GatingOff or Always)
            public eMutable mutable;
            // Possible values for list type parameters
            public ushort[] possibleValue;
            // Result of the description request (Desc_OK, Desc_KO, Desc_InvPrm)
            public eGetParamDesc result;
            // true if the value of the parameter can be negative (signed and number type only)
            public bool signed;
            // Format of the parameter : List16, Num16, Num32, Register16 and MulList
            public eType type;
            // Unit of the parameter if eAngular, eSignal, eFluxEncoder, eFrequency or eTime
            public string unit;
            // Value of the parameter (listm number or register type parameters only)
            public object value;
            // true if parameter is visible in the current development phase
            public bool visible;
        }

        // Defines specific fields used in the Transport Services
        public struct ParamDescServiceResult
        {
            public eResponseCode responseCode;
            public eServiceResult serviceResult;
            public ParamDesc[] tParamDesc;
        }

        public struct ReadObjectResult
        {
            public ushort length;
            public eReadWriteObj result;
            public byte[] value;
        }

        public struct ReadObjectServiceResult
        {
            public ReadObjectResult[] objectResults;
            public eResponseCode responseCode;
            public eServiceResult serviceResult;
        }

        public struct ReadParamResult
        {
            public eReadWriteParam result;
            public eType type;
            public object value;
        }

        public struct ReadParamsServiceResult
        {
            public ReadParamResult[] paramsResult;
            public eResponseCode responseCode;
            public eServiceResult serviceResult;
        }


        public struct WriteObjectServiceResult
        {
            public Object_Access.WriteObjects.WriteObjectResult[] objectResults;
            public eResponseCode responseCode;
            public eServiceResult serviceResult;
        }

        public struct WriteParamArgs
        {
            public eType type;
            public uint value;
        }

        public struct WriteParamsServiceResult
        {
            public eReadWriteParam[] paramsResult;
            public eResponseCode responseCode;
            public eServiceResult serviceResult;
        }

        /// <summary>
        /// Shared by ExecuteService.Decode and GetServiceStatus.Decode; which fields get filled
        /// depends on serviceStatus and on the decoder.
        /// </summary>
        public struct ExecuteServiceResult
        {
            /// <summary>
            /// Data byte 1 of the reply, the result code reported by the service itself.
            /// </summary>
            public byte specificServiceResult;
            /// <summary>
            /// Read big-endian from data bytes 2 and 3; ExecuteService.Decode sets it to zero for
            /// in-progress and KO replies.
            /// </summary>
            public ushort specifcDataLength;
            /// <summary>
            /// Copy of the bytes that follow the 4-byte service header; null when nothing was
            /// copied.
            /// </summary>
            public byte[] specificDataSection;
            public eResponseCode responseCode;
            public eServiceStatusResult serviceStatus;
        }
        #endregion
        #region Enumerations
        /// <summary>
        /// Values start at ReadParam = 1 and count up to GetServiceStatus = 12. They are written as
        /// byte 0 of each request and compared with byte 0 of each reply. A zero byte matches no
        /// member, and zero is also what a reply shorter than the header leaves in ServiceId.
        /// </summary>
        public enum eServiceId 
        {
            ReadParam = 1,
            WriteParam,
            ParamDesc,
            ReadObjects,
            WriteObjects,
            FastFileRead,
            OpenSession,
            CloseSession,
            HeartBeat,
            GetSessionInfo,
            ExecuteService,
            GetServiceStatus
        }
        public enum eResponseCode
        {
            /// <summary>
            /// Cast directly from reply byte 1: Resp_OK to Resp_Unknown are 0 to 4, and ResponseOk
            /// is an alias of Resp_OK.
            /// </summary>
            Resp_OK = 0, Resp_InvLng, Resp_InvSessId, Resp_InvSvcId, Resp_Unknown, ResponseOk = Resp_OK,
            /// <summary>
            /// Svc_DecryptErr is 0x81 and Svc_DecryptIncst is 0x82. The decoders here also set them
            /// locally, for a reply too short for the header or with lengths that disagree.
            /// </summary>
            Svc_DecryptErr = 0x81, Svc_DecryptIncst
        }
        public enum eSessionResult 
        {
            /// <summary>
            /// SESSION_OK is 0, the value an unset Error field already holds, and RS_OK is an alias
            /// of it.
            /// </summary>
            SESSION_OK = 0, SESSION_FAIL, SESSION_REQID, RS_OK = SESSION_OK
        }
        public enum eGetParamDesc
        {
            Desc_OK, Desc_KO, Desc_InvPrm
        }
        public enum eMutable
        {
            Never, GatingOff, Always
        }
        public enum eReadWriteObj
        {
            Obj_OK, Obj_KO, Obj_AccFail, InvObj, RS_OK = Obj_OK
        }
        public enum eReadWriteParam
        {
            Param_OK, Param_KO, InvParam
        }
        public enum eServiceResult
        {
            Svc_OK, Svc_InvObjCnt, Svc_InvLng, RS_OK = Svc_OK
        }
        public enum eType
        {
            List16, Num16, Num32, Register16, MulList
        }
        public enum eServiceStatusResult
        {
            /// <summary>
            /// Read from data byte 0 of execute and status replies: STS_RDY 0, STS_OK 1, STS_KO 2,
            /// STS_ERROR 3, STS_InProgress 4, STS_Busy 5, STS_NOTEXIST 6. RS_Done and RS_InProgress
            /// alias STS_OK and STS_InProgress.
            /// </summary>
            STS_RDY, STS_OK, STS_KO, STS_ERROR, STS_InProgress, STS_Busy, STS_NOTEXIST, RS_Done = STS_OK, RS_InProgress = STS_InProgress
        }
        #endregion
    }
    /// <summary>
    /// Public entry points, one Encode and one Decode per service. Every Encode builds the
    /// requester id and the shared header fields the same way before delegating to the per-service
    /// class. Every Decode passes the reply straight to the matching per-service decoder.
    /// </summary>
    public static class DriveTransportServices
    {
        #region Constants
        /// <summary>
        /// Upper bound on ADLs per GetParamDesc request; only a Debug.Assert in
        /// EncodeGetParamDescInNativeFormat checks it.
        /// </summary>
        public const byte MAX_DESC_COUNT = 8;
        public const byte MAX_READ_OBJS = 1; // Max number of objects to read in a single request
        public const byte MAX_READ_PARAMS = 48; // Max number of params to read in a single request
        public const byte MAX_WRITE_OBJS = 5;//Max number of objects to write in a single request
        public const byte MAX_WRITE_PARAMS = 34; // Max number of params to write in a single request
        public const byte MIN_DESC_LNG = 4;
        /// <summary>
        /// Lower bound for every list checked in the encoders below, so an empty list or dictionary
        /// trips their assertions.
        /// </summary>
        public const byte MIN_OBJ_COUNT = 1; // Min number of objects read / write in a single request
        public const byte MIN_READ_OBJS_LNG = 3;
        public const byte MIN_READ_PARAM_LNG = 3;
        public const byte MIN_WRITE_OBJS_LNG = 3 + 2; // At least one object in the frame
        public const byte MIN_WRITE_PARAM_LNG = 3 + 2; // At least one param in the frame
        #endregion
        #region Session
        /// <summary>
        /// Always writes session id 0 in the header, unlike the other encoders, which take a
        /// sessionId. The timeout travels big-endian in two data bytes.
        /// </summary>
        public static byte[] EncodeOpenSessionInNativeFormat(ushort sessionTimeOut, byte rData, DriveTransportTypes.Requester requester)
        {
            ushort requesterID = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef = Utilities.BuildBasicServiceDefinition(
                0, rData, requesterID);
            
            return Session_Access.OpenSession.Encode(sessionTimeOut, basicDataServiceDef);
        }

        public static DriveTransportTypes.OpenSessionServiceResult DecodeOpenSessionFromNativeFormat(byte[] driveSvcResponse)
        {
            // Returns responseCode Resp_InvLng and SessionId 0 for a null reply or a reply for
            // another service.
            return Session_Access.OpenSession.Decode(driveSvcResponse);
        }

        public static byte[] EncodeCloseSessionInNativeFormat(byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            ushort requesterID = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef = Utilities.BuildBasicServiceDefinition(
                sessionId, rData, requesterID);

            return Session_Access.CloseSession.Encode(basicDataServiceDef);
        }

        /// <summary>
        /// Returns Resp_InvLng for a null reply or one whose service id is not CloseSession.
        /// Otherwise it returns the reply's response code, which becomes Svc_DecryptIncst when the
        /// declared and actual data sizes disagree.
        /// </summary>
        public static DriveTransportTypes.eResponseCode DecodeCloseSessionFomNativeFormat(byte[] driveSvcResponse)
        {
            return Session_Access.CloseSession.Decode(driveSvcResponse);
        }

        public static byte[] EncodeGetSessionInfoInNativeFormat(byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            ushort requesterID = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef = Utilities.BuildBasicServiceDefinition(
                sessionId, rData, requesterID);

            return Session_Access.GetSessionInfo.Encode(basicDataServiceDef);
        }

        public static DriveTransportTypes.GetSessionInfoServiceResult DecodeGetSessionInfoFromNativeFormat(byte[] driveSvcResponse)
        {
            return Session_Access.GetSessionInfo.Decode(driveSvcResponse);
        }
        #endregion
        #region Parameters
        public static byte[] EncodeGetParamDescInNativeFormat(ushort[] paramAdlList, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            // Debug.Assert calls are compiled out of non-DEBUG builds, so in release builds the
            // caller alone must keep the list between 1 and MAX_DESC_COUNT entries.
            Debug.Assert(paramAdlList != null);
            Debug.Assert(paramAdlList.Length >= MIN_OBJ_COUNT && paramAdlList.Length <= MAX_DESC_COUNT);
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef =
                Utilities.BuildBasicServiceDefinition(sessionId, rData, requesterId);
            return Params_Access.GetParamDesc.Encode(paramAdlList, basicDataServiceDef);
        }

        public static DriveTransportTypes.ParamDescServiceResult DecodeGetParamDescFromNativeFormat(byte[] response)
        {
            return Params_Access.GetParamDesc.Decode(response);
        }

        public static byte[] EncodeReadObjectsInNativeFormat(ushort[] objectIdList, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            Debug.Assert(objectIdList != null);
            // MAX_READ_OBJS is 1, so each request reads exactly one object.
            Debug.Assert(objectIdList.Length >= MIN_OBJ_COUNT && objectIdList.Length <= MAX_READ_OBJS);
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef =
                Utilities.BuildBasicServiceDefinition(sessionId, rData, requesterId);
            return Object_Access.ReadObjects.Encode(objectIdList, basicDataServiceDef);
        }

        public static byte[] EncodeReadParamsnNativeFormat(ushort[] paramsAdlList, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            Debug.Assert(paramsAdlList != null);
            // Allows 1 to 48 ADLs per request.
            Debug.Assert(paramsAdlList.Length >= MIN_OBJ_COUNT && paramsAdlList.Length <= MAX_READ_PARAMS);
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef =
                Utilities.BuildBasicServiceDefinition(sessionId, rData, requesterId);
            return Params_Access.ReadParamsNonCons.Encode(paramsAdlList, basicDataServiceDef);
        }

        public static DriveTransportTypes.ReadParamsServiceResult DecodeReadParamsFormNativeFormat(byte[] driveSvcResponse)
        {
            return Params_Access.ReadParamsNonCons.Decode(driveSvcResponse);
        }

        public static byte[] EncodeWriteParamsInNativeFormat(System.Collections.Generic.Dictionary<ushort, DriveTransportTypes.WriteParamArgs> paramsDico, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            Debug.Assert(paramsDico != null);
            // Keyed by parameter ADL; a Dictionary cannot hold the same key twice, so each
            // parameter appears at most once in the frame.
            Debug.Assert(paramsDico.Count >= MIN_OBJ_COUNT && paramsDico.Count <= MAX_WRITE_PARAMS);
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef =
                Utilities.BuildBasicServiceDefinition(sessionId, rData, requesterId);

            return Params_Access.WriteParamsNonCons.Encode(paramsDico, basicDataServiceDef);
        }

        public static DriveTransportTypes.WriteParamsServiceResult DecodeWriteParamsFromNativeFormat(byte[] driveSvcResponse)
        {
            return Params_Access.WriteParamsNonCons.Decode(driveSvcResponse);
        }

        public static DriveTransportTypes.ReadObjectServiceResult DecodeReadObjectsFromNativeFormat(byte[] driveSvcResponse)
        {
            return Object_Access.ReadObjects.Decode(driveSvcResponse);
        }
        #endregion
        #region Objects
        public static byte[] EncodeWriteObjectsInNativeFormat(System.Collections.Generic.Dictionary<ushort, byte[]> objectList, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            Debug.Assert(objectList != null);
            // Keyed by object id with the raw bytes to write, and limited to 1 to 5 entries.
            Debug.Assert(objectList.Count >= MIN_OBJ_COUNT && objectList.Count <= MAX_WRITE_OBJS);
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef =
                Utilities.BuildBasicServiceDefinition(sessionId, rData, requesterId);

            return Object_Access.WriteObjects.Encode(objectList, basicDataServiceDef);
        }

        public static DriveTransportTypes.WriteObjectServiceResult DecodeWriteObjectsFromNativeFormat(byte[] driveSvcResponse)
        {
            return Object_Access.WriteObjects.Decode(driveSvcResponse);
        }
        #endregion
        #region Services
        /// <summary>
        /// Unlike the list encoders, this one asserts nothing about size. specificDataSection may
        /// be null and is then sent with a zero length.
        /// </summary>
        public static byte[] EncodeExecuteServiceInNativeFormat(byte serviceCode, byte serviceSubCode, byte[] specificDataSection, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef = Utilities.BuildBasicServiceDefinition(
                sessionId, rData, requesterId);
            
            return Service_Access.ExecuteService.Encode(serviceCode, serviceSubCode, specificDataSection, basicDataServiceDef);
        }

        public static DriveTransportTypes.ExecuteServiceResult DecodeExecuteServiceFromNativeFormat(byte[] driveSvcResponse)
        {
            return Service_Access.ExecuteService.Decode(driveSvcResponse);
        }

        /// <summary>
        /// serviceId is sent as the third data byte, after code and subCode.
        /// </summary>
        public static byte[] EncodeGetServiceStatusInNativeFormat(byte serviceCode, byte serviceSubCode, byte serviceId, byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef = Utilities.BuildBasicServiceDefinition(
                sessionId, rData, requesterId);

            return Service_Access.GetServiceStatus.Encode(serviceCode, serviceSubCode, serviceId, basicDataServiceDef);
        }

        /// <summary>
        /// Also returns ExecuteServiceResult. Unlike the execute decoder, GetServiceStatus.Decode
        /// reads a result and data for in-progress replies too.
        /// </summary>
        public static DriveTransportTypes.ExecuteServiceResult DecodeGetServiceStatusFromNativeFormat(byte[] driveSvcResponse)
        {
            return Service_Access.GetServiceStatus.Decode(driveSvcResponse);
        }

        /// <summary>
        /// Heartbeat requests carry no data, so the frame is just the 8-byte header.
        /// </summary>
        public static byte[] EncodeHeatBeatInNativeFormat(byte sessionId, byte rData, DriveTransportTypes.Requester requester)
        {
            ushort requesterId = DriveServices_Definition.ComputeRequesterId(requester);
            DriveServices_Definition.BasicDriveService basicDataServiceDef = Utilities.BuildBasicServiceDefinition(
                sessionId, rData, requesterId);

            return HeartBeat.Encode(basicDataServiceDef);
        }

        /// <summary>
        /// Returns Svc_DecryptErr, not Resp_InvLng, for a null reply or a reply for another
        /// service.
        /// </summary>
        public static DriveTransportTypes.eResponseCode DecodeHeartBeatFromNativeFormat(byte[] heartBeatResponse)
        {
            return HeartBeat.Decode(heartBeatResponse);
        }
        #endregion
    }

    /// <summary>
    /// Defines the 8-byte header shared by every request and reply and converts between that header
    /// and DriveService.
    /// </summary>
    public class DriveServices_Definition
    {
        #region Constants
        /// <summary>
        /// Data starts at offset 8 in both directions, right after the header.
        /// </summary>
        private const byte DATA_ID = 8; // Position in the resp / rq frame of data
        private const byte HEADER_SIZE = 8; // Size of the frame header
        /// <summary>
        /// Reply header: byte 0 service id, 1 response code, 2 session id, 3 R data, 4 to 5 data
        /// size big-endian, 6 reserved.
        /// </summary>
        private const byte RP_DATASIZE_ID = 4; // Response  data size
        private const byte RP_RESERVED_ID = 6; // Response reserved
        private const byte RP_RESPONSECODE_ID = 1; // Response code
        private const byte RP_RRDATA_ID = 3; // Response R data
        private const byte RP_SERVICE_ID = 0;	// Service Id code
        private const byte RP_SESSION_ID = 2; // Response Session ID
        /// <summary>
        /// Request header: byte 0 service id, 1 to 2 requester id big-endian, 3 session id, 4 R
        /// data, 5 to 6 data size big-endian, 7 reserved.
        /// </summary>
        private const byte RQ_DATASIZE_ID = 5; // Request data size
        private const byte RQ_REQUESTER_ID = 1; // Request requester
        private const byte RQ_RESERVED_ID = 7; // Request reserved
        private const byte RQ_RRDATA_ID = 4; // Request R data
        private const byte RQ_SERVICE_ID = 0;	// Service Id code
        private const byte RQ_SESSION_ID = 3; // Request Session ID

        #endregion
        #region Structures
        // This structure holds the values used by all the drive services
        internal struct BasicDriveService
        {
            internal byte Rdata;
            internal ushort RequesterId;
            /// <summary>
            /// Only its low byte is written into requests, and only one byte is read back from
            /// replies.
            /// </summary>
            internal ushort Reserved;
            internal DriveTransportTypes.eResponseCode ResponseCode;
            internal DriveTransportTypes.eServiceId ServiceId;
            internal byte SessionsId;
        }

        // This structure holds the elements of a drive service
        internal struct DriveService
        {
            internal BasicDriveService basicDataService; // Basic Data services
            /// <summary>
            /// When encoding, must not exceed the length of SpecificDataService, or Array.Copy
            /// throws.
            /// </summary>
            internal ushort DataSize; // Size of the specific data section
            internal byte[] SpecificDataService; // Data section dependant on specific service
        }
        #endregion
        #region Methods
        // Decodes the incoming frame into a drive service
        internal static DriveService DecodeBasicFrame(byte[] driveServiceFrame)
        {
            // Starts from a zeroed struct, so every field not set below reads as 0. The session,
            // heartbeat and service decoders check for null before calling, because .Length on a
            // null frame throws.
            DriveService driveService = new DriveService();
            if (driveServiceFrame.Length >= HEADER_SIZE)
            {
                driveService.basicDataService.ServiceId = (DriveTransportTypes.eServiceId)driveServiceFrame[RP_SERVICE_ID];
                driveService.basicDataService.ResponseCode = (DriveTransportTypes.eResponseCode)driveServiceFrame[RP_RESPONSECODE_ID];
                driveService.basicDataService.SessionsId = driveServiceFrame[RP_SESSION_ID];
                driveService.basicDataService.Rdata = driveServiceFrame[RP_RRDATA_ID];
                // Declared length, high byte first: bytes 0x00, 0x04 mean a 4-byte data section.
                ushort incomingSize = Utilities.FromByteTo16(driveServiceFrame[RP_DATASIZE_ID], driveServiceFrame[RP_DATASIZE_ID + 1]);
                driveService.basicDataService.Reserved = (ushort)driveServiceFrame[RP_RESERVED_ID];
                // Example: a 12-byte frame that declares 4 gives a computedSize of 4, so the sizes
                // match and 4 bytes are copied from offset 8.
                ushort computedSize = (ushort)(driveServiceFrame.Length - HEADER_SIZE);
                // If the declared size disagrees with the bytes actually received, DataSize stays
                // 0. No data is copied, and the caller sees Svc_DecryptIncst with an empty
                // SpecificDataService.
                if (incomingSize == computedSize)
                {
                    driveService.DataSize = incomingSize;
                }
                else 
                {
                    driveService.basicDataService.ResponseCode = DriveTransportTypes.eResponseCode.Svc_DecryptIncst;
                }
                // Allocated even when DataSize is 0, so any frame with a full header yields an
                // empty array rather than null.
                driveService.SpecificDataService = new byte[driveService.DataSize];
                System.Array.Copy(driveServiceFrame, HEADER_SIZE, driveService.SpecificDataService, 0, driveService.DataSize);
            }
            else 
            {
                // Too short for a header: nothing else is parsed, ServiceId stays 0 and
                // SpecificDataService stays null.
                driveService.basicDataService.ResponseCode = DriveTransportTypes.eResponseCode.Svc_DecryptErr;
            }
            return driveService;
        }

        // Encodes the drive service into bytes frame
        internal static byte[] EncodeBasicFrame(DriveService driveService)
        {
            // Frame size is the header plus DataSize; for example, OpenSession with DataSize 2
            // gives a 10-byte frame.
            byte[] nativeFrame = new byte[HEADER_SIZE + driveService.DataSize];
            nativeFrame[RQ_SERVICE_ID] = (byte)driveService.basicDataService.ServiceId;
            // Requester id goes out big-endian, high byte first.
            nativeFrame[RQ_REQUESTER_ID] = Utilities.GetMostSignificantByte(driveService.basicDataService.RequesterId);
            nativeFrame[RQ_REQUESTER_ID + 1] = Utilities.GetLeastSignificantByte(driveService.basicDataService.RequesterId);
            nativeFrame[RQ_SESSION_ID] = driveService.basicDataService.SessionsId;
            nativeFrame[RQ_RRDATA_ID] = driveService.basicDataService.Rdata;
            nativeFrame[RQ_DATASIZE_ID] = Utilities.GetMostSignificantByte(driveService.DataSize);
            nativeFrame[RQ_DATASIZE_ID + 1] = Utilities.GetLeastSignificantByte(driveService.DataSize);
            // Only the low byte of Reserved fits here, and BuildBasicServiceDefinition leaves
            // Reserved at 0.
            nativeFrame[RQ_RESERVED_ID] = (byte)driveService.basicDataService.Reserved;
            // A null section with DataSize 0, as heartbeat and several session requests send,
            // produces a header-only frame. A non-null section must hold at least DataSize bytes.
            if (driveService.SpecificDataService != null)
                System.Array.Copy(driveService.SpecificDataService, 0, nativeFrame, DATA_ID, driveService.DataSize);
            return nativeFrame;
        }

        internal static ushort ComputeRequesterId(DriveTransportTypes.Requester requester)
        {
            // Packs familyType into bits 11 to 15, deviceType into bits 3 to 10 and accessLevel
            // into bits 0 to 2 by addition, so each field must stay within its bits for the parts
            // to remain separable. Example: familyType 2, deviceType 5, accessLevel 1 give 4096 +
            // 40 + 1 = 4137 = 0x1029, sent as 0x10, 0x29.
            return (ushort)((requester.familyType << 11) + (requester.deviceType << 3) + requester.accessLevel);
        }
        #endregion
    }
    /// <summary>
    /// Heartbeat exchange: no data in either direction, so only the header and its response code
    /// matter.
    /// </summary>
    internal static class HeartBeat
    {
        internal static byte[] Encode(DriveServices_Definition.BasicDriveService heatBeatServiceDef)
        {
            // The definition is a struct passed by value, so setting ServiceId here, as every
            // per-service Encode does, leaves the caller's copy unchanged.
            heatBeatServiceDef.ServiceId = DriveTransportTypes.eServiceId.HeartBeat;
            DriveServices_Definition.DriveService encodeHeartBeatService = new DriveServices_Definition.DriveService()
            {
                basicDataService = heatBeatServiceDef,
                DataSize = 0,
                SpecificDataService = null
            };
            return DriveServices_Definition.EncodeBasicFrame(encodeHeartBeatService);
        }

        internal static DriveTransportTypes.eResponseCode Decode(byte[] response)
        {
            if (response != null)
            {
                DriveServices_Definition.DriveService heartBeatService = DriveServices_Definition.DecodeBasicFrame(response);
                // A reply for any other service, or a short frame whose ServiceId stayed 0, falls
                // through to Svc_DecryptErr.
                if (heartBeatService.basicDataService.ServiceId == DriveTransportTypes.eServiceId.HeartBeat)
                {
                    return heartBeatService.basicDataService.ResponseCode;
                }
            }
            return DriveTransportTypes.eResponseCode.Svc_DecryptErr;
        }
    }
    /// <summary>
    /// Big-endian byte helpers shared by the header and service codecs, plus the builder for the
    /// shared header fields.
    /// </summary>
    internal class Utilities
    {
        /// <summary>
        /// byte0 is the high byte: (0x13, 0x88) gives 0x1388 = 5000.
        /// </summary>
        internal static ushort FromByteTo16(byte byte0, byte byte1)
        {
            ushort bytes16 = byte0;
            bytes16 = (ushort)(bytes16 * 0x100);
            bytes16 += byte1;
            return bytes16;
        }

        /// <summary>
        /// Also big-endian: (0x00, 0x01, 0x00, 0x02) gives 0x00010002 = 65538.
        /// </summary>
        internal static uint FromByteTo32(byte byte0, byte byte1, byte byte2, byte byte3)
        {
            uint bytes32 = byte0;
            bytes32 = bytes32 * 0x100;
            bytes32 += byte1;
            bytes32 = bytes32 * 0x100;
            bytes32 += byte2;
            bytes32 = bytes32 * 0x100;
            bytes32 += byte3;
            return bytes32;
        }

        internal static byte GetLeastSignificantByte(ushort code)
        {
            byte lsb = (byte)(code & 0xFF);
            return lsb;
        }

        internal static byte GetMostSignificantByte(ushort code)
        {
            // Example: 0x1388 shifted right by 8 gives 0x13.
            byte msw = (byte)(code >> 8);
            byte msb = (byte)(msw & 0xFF);
            return msb;
        }

        /// <summary>
        /// ServiceId, Reserved and ResponseCode stay at 0; each per-service Encode sets ServiceId
        /// before framing.
        /// </summary>
        internal static DriveServices_Definition.BasicDriveService BuildBasicServiceDefinition(byte sessionId, byte rData, ushort requesterId)
        {
            return new DriveServices_Definition.BasicDriveService()
            {
                Rdata = rData,
                SessionsId = sessionId,
                RequesterId = requesterId
            };
        }
    }
}
namespace DriveTransportServices.Session_Access
{
    /// <summary>
    /// Session info request carries no data. The reply data is either [error] or [error, session
    /// count, oldest-session flag].
    /// </summary>
    public static class GetSessionInfo
    {
        internal static byte[] Encode(DriveServices_Definition.BasicDriveService getSessionInfoServiceDef)
        {
            getSessionInfoServiceDef.ServiceId = DriveTransportTypes.eServiceId.GetSessionInfo;
            DriveServices_Definition.DriveService encodeOpenSessionInfoService = new DriveServices_Definition.DriveService()
            {
                basicDataService = getSessionInfoServiceDef,
                SpecificDataService = null,
                DataSize = 0
            };
            return DriveServices_Definition.EncodeBasicFrame(encodeOpenSessionInfoService);
        }

        internal static DriveTransportTypes.GetSessionInfoServiceResult Decode(byte[] response)
        {
            // Resp_InvLng is what the caller gets for a null reply or a reply for another service.
            DriveTransportTypes.GetSessionInfoServiceResult decodedResult = new DriveTransportTypes.GetSessionInfoServiceResult()
            {
                responseCode = DriveTransportTypes.eResponseCode.Resp_InvLng
            };
            if (response != null)
            {
                DriveServices_Definition.DriveService decodedGetSessionService = DriveServices_Definition.DecodeBasicFrame(response);
                if (decodedGetSessionService.basicDataService.ServiceId == DriveTransportTypes.eServiceId.GetSessionInfo)
                {
                    decodedResult.responseCode = decodedGetSessionService.basicDataService.ResponseCode;
                    byte[] specificDataSection = decodedGetSessionService.SpecificDataService;
                    // When the sizes disagreed, the section is empty, so Error stays SESSION_OK
                    // and only responseCode, now Svc_DecryptIncst, signals the problem.
                    if ((specificDataSection != null) && (specificDataSection.Length >= 1))
                    {
                        decodedResult.Error = (DriveTransportTypes.eSessionResult)specificDataSection[0];
                        // Example: data 00 03 01 gives SESSION_OK, SessionCount 3 and
                        // oldestSession true. Data 01 alone sets only Error, to SESSION_FAIL. A
                        // SESSION_OK reply of any other length leaves the count at 0.
                        if ((decodedResult.Error == DriveTransportTypes.eSessionResult.SESSION_OK) && (specificDataSection.Length == 3))
                        {
                            decodedResult.SessionCount = specificDataSection[1];
                            decodedResult.oldestSession = (specificDataSection[2] == 1);
                        }
                    }
                }
            }
            return decodedResult;
        }
    }
    /// <summary>
    /// Open session request carries the timeout. The reply data must be exactly [error, session id,
    /// timeout high, timeout low].
    /// </summary>
    internal class OpenSession
    {
        internal static byte[] Encode(ushort timeOut, DriveServices_Definition.BasicDriveService openSessionServiceDef)
        {
            openSessionServiceDef.ServiceId = DriveTransportTypes.eServiceId.OpenSession;
            DriveServices_Definition.DriveService encodeOpenSessionService = new DriveServices_Definition.DriveService()
            {
                basicDataService = openSessionServiceDef,
                SpecificDataService = new byte[]{ Utilities.GetMostSignificantByte(timeOut), Utilities.GetLeastSignificantByte(timeOut) },
                DataSize = 2
            };
            return DriveServices_Definition.EncodeBasicFrame(encodeOpenSessionService);
        }

        internal static DriveTransportTypes.OpenSessionServiceResult Decode(byte[] response)
        {
            DriveTransportTypes.OpenSessionServiceResult decodedResult = new DriveTransportTypes.OpenSessionServiceResult()
            {
                responseCode = DriveTransportTypes.eResponseCode.Resp_InvLng
            };
            if (response != null)
            {
                DriveServices_Definition.DriveService decodedOpenSessionService = DriveServices_Definition.DecodeBasicFrame(response);
                if (decodedOpenSessionService.basicDataService.ServiceId == DriveTransportTypes.eServiceId.OpenSession)
                {
                    decodedResult.responseCode = decodedOpenSessionService.basicDataService.ResponseCode;
                    // The header session byte is what remains if the data section is not exactly
                    // four bytes.
                    decodedResult.SessionId = decodedOpenSessionService.basicDataService.SessionsId;
                    byte[] specificDataSection = decodedOpenSessionService.SpecificDataService;
                    // A length other than 4, including the empty section left by a size mismatch,
                    // leaves Error, TimeOut and the data-byte session id unset.
                    if ((specificDataSection != null) && (specificDataSection.Length == 4))
                    {
                        decodedResult.Error = (DriveTransportTypes.eSessionResult)specificDataSection[0];
                        decodedResult.SessionId = specificDataSection[1];
                        decodedResult.TimeOut = Utilities.FromByteTo16(specificDataSection[2], specificDataSection[3]);
                    }
                }
            }
            return decodedResult;
        }
    }

    /// <summary>
    /// Close session request is header-only, and the reply is judged only by its response code.
    /// </summary>
    internal class CloseSession
    {
        internal static byte[] Encode(DriveServices_Definition.BasicDriveService closeSessionServiceDef)
        {
            closeSessionServiceDef.ServiceId = DriveTransportTypes.eServiceId.CloseSession;
            DriveServices_Definition.DriveService encodeOpenSessionService = new DriveServices_Definition.DriveService()
            {
                basicDataService = closeSessionServiceDef,
                SpecificDataService = null,
                DataSize = 0
            };
            return DriveServices_Definition.EncodeBasicFrame(encodeOpenSessionService);
        }
        internal static DriveTransportTypes.eResponseCode Decode(byte[] response)
        {
            // Returned unchanged for null replies and replies for another service.
            DriveTransportTypes.eResponseCode responseCode = DriveTransportTypes.eResponseCode.Resp_InvLng;
            if (response != null)
            {
                DriveServices_Definition.DriveService decodedOpenSessionService = DriveServices_Definition.DecodeBasicFrame(response);
                if (decodedOpenSessionService.basicDataService.ServiceId == DriveTransportTypes.eServiceId.CloseSession)
                {
                    responseCode = decodedOpenSessionService.basicDataService.ResponseCode;
                }
            }
            return responseCode;
        }
    }
}
namespace DriveTransportServices.Service_Access
{
    /// <summary>
    /// Sends a service request named by code and subCode with an optional payload. The reply
    /// reports a status byte and, depending on that status, a result and data.
    /// </summary>
    public static class ExecuteService
    {
        internal static byte[] Encode(byte code, byte subCode, byte[] section, DriveServices_Definition.BasicDriveService def)
        {
            // Request data layout is [code, subCode, length high, length low, payload]. Example: a
            // 3-byte payload gives DataSize 7 and a 15-byte frame; a null payload gives DataSize
            // 4.
            ushort sectionSize = 0;
            def.ServiceId = DriveTransportTypes.eServiceId.ExecuteService;
            System.Collections.Generic.List<byte> specificDataSection = new System.Collections.Generic.List<byte> { code, subCode };
            if (section != null)
                sectionSize = (ushort)section.Length;
            specificDataSection.Add(Utilities.GetMostSignificantByte(sectionSize));
            specificDataSection.Add(Utilities.GetLeastSignificantByte(sectionSize));
            if (section != null)
                specificDataSection.AddRange(section);

            DriveServices_Definition.DriveService executeService = new DriveServices_Definition.DriveService()
            {
                basicDataService = def,
                SpecificDataService = specificDataSection.ToArray(),
                DataSize = (ushort)specificDataSection.Count
            };
            return DriveServices_Definition.EncodeBasicFrame(executeService);
        }

        public static DriveTransportTypes.ExecuteServiceResult Decode(byte[] response)
        {
            DriveTransportTypes.ExecuteServiceResult decodedResult = new DriveTransportTypes.ExecuteServiceResult()
            {
                responseCode = DriveTransportTypes.eResponseCode.Resp_InvLng
            };
            if (response != null)
            {
                DriveServices_Definition.DriveService decodedExecuteService = DriveServices_Definition.DecodeBasicFrame(response);
                if (decodedExecuteService.basicDataService.ServiceId == DriveTransportTypes.eServiceId.ExecuteService)
                {
                    decodedResult.responseCode = decodedExecuteService.basicDataService.ResponseCode;
                    byte[] specificDataSection = decodedExecuteService.SpecificDataService;
                    if ((specificDataSection != null) && (specificDataSection.Length > 0))
                    {
                        decodedResult.serviceStatus = (DriveTransportTypes.eServiceStatusResult)specificDataSection[0];
                        // Any status other than OK, InProgress and KO, such as STS_Busy or
                        // STS_ERROR, sets only serviceStatus and responseCode.
                        switch (decodedResult.serviceStatus)
                        {
                            case DriveTransportTypes.eServiceStatusResult.STS_OK:
                                // STS_OK replies must carry the 4-byte service header and the
                                // declared data. Otherwise the reply is marked Svc_DecryptIncst,
                                // while serviceStatus stays STS_OK.
                                if (!DecodeServiceData(specificDataSection, ref decodedResult))
                                {
                                    decodedResult.responseCode = DriveTransportTypes.eResponseCode.Svc_DecryptIncst;
                                }
                                break;
                            case DriveTransportTypes.eServiceStatusResult.STS_InProgress:
                                // In-progress replies may carry just the status byte. The result
                                // byte is optional, and no data is kept.
                                if (specificDataSection.Length >= 2)
                                {
                                    decodedResult.specificServiceResult = specificDataSection[1];
                                }
                                decodedResult.specifcDataLength = 0;
                                decodedResult.specificDataSection = null;
                                break;
                            case DriveTransportTypes.eServiceStatusResult.STS_KO:
                                if (specificDataSection.Length >= 2)
                                {
                                    decodedResult.specificServiceResult = specificDataSection[1];
                                }
                                // KO leaves specificDataSection as it was, which is null for this
                                // freshly built struct.
                                decodedResult.specifcDataLength = 0;
                                break;
                        }
                    }
                }
            }
            return decodedResult;
        }

        /// <summary>
        /// Also used by GetServiceStatus.Decode; expects [status, result, length high, length low,
        /// data...].
        /// </summary>
        internal static bool DecodeServiceData(byte[] specificDataSection, ref DriveTransportTypes.ExecuteServiceResult decodedResult)
        {
            // Fewer than 4 bytes cannot hold the service header. Returning false before any write
            // leaves decodedResult untouched.
            if (specificDataSection.Length < 4)
                return false;
            ushort dataLength = Utilities.FromByteTo16(specificDataSection[2], specificDataSection[3]);
            // A declared length larger than what remains fails, while trailing bytes beyond it are
            // ignored. Example: [01, 05, 00, 02, AA, BB] gives result 5, length 2 and data AA BB;
            // [01, 05, 00, 03, AA, BB] fails.
            if (dataLength > specificDataSection.Length - 4)
                return false;
            decodedResult.specificServiceResult = specificDataSection[1];
            decodedResult.specifcDataLength = dataLength;
            decodedResult.specificDataSection = new byte[dataLength];
            System.Array.Copy(specificDataSection, 4, decodedResult.specificDataSection, 0, dataLength);
            return true;
        }
    }

    /// <summary>
    /// Asks for the status of the service identified by code, subCode and serviceId; the request
    /// data is exactly those three bytes.
    /// </summary>
    public static class GetServiceStatus
    {
        internal static byte[] Encode(byte code, byte subCode, byte serviceId, DriveServices_Definition.BasicDriveService def)
        {
            def.ServiceId = DriveTransportTypes.eServiceId.GetServiceStatus;
            System.Collections.Generic.List<byte> specificDataSection = new System.Collections.Generic.List<byte> { code, subCode, serviceId };

            DriveServices_Definition.DriveService executeService = new DriveServices_Definition.DriveService()
            {
                basicDataService = def,
                SpecificDataService = specificDataSection.ToArray(),
                DataSize = (ushort)specificDataSection.Count
            };
            return DriveServices_Definition.EncodeBasicFrame(executeService);
        }

        public static DriveTransportTypes.ExecuteServiceResult Decode(byte[] response)
        {
            DriveTransportTypes.ExecuteServiceResult decodedResult = new DriveTransportTypes.ExecuteServiceResult()
            {
                responseCode = DriveTransportTypes.eResponseCode.Resp_InvLng
            };
            if (response != null)
            {
                DriveServices_Definition.DriveService decodedExecuteService = DriveServices_Definition.DecodeBasicFrame(response);
                if (decodedExecuteService.basicDataService.ServiceId == DriveTransportTypes.eServiceId.GetServiceStatus)
                {
                    decodedResult.responseCode = decodedExecuteService.basicDataService.ResponseCode;
                    byte[] specificDataSection = decodedExecuteService.SpecificDataService;
                    if ((specificDataSection != null) && (specificDataSection.Length > 0))
                    {
                        decodedResult.serviceStatus = (DriveTransportTypes.eServiceStatusResult)specificDataSection[0];
                        // Unlike ExecuteService.Decode, an in-progress status here must also carry
                        // the full 4-byte service header, or the reply is marked Svc_DecryptIncst.
                        // KO and other statuses read nothing beyond byte 0.
                        if ((decodedResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.STS_OK) ||
                            (decodedResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.STS_InProgress))
                        {
                            if (!ExecuteService.DecodeServiceData(specificDataSection, ref decodedResult))
                            {
                                decodedResult.responseCode = DriveTransportTypes.eResponseCode.Svc_DecryptIncst;
                            }
                        }
                    }
                }
            }
            return decodedResult;
        }
    }
}
