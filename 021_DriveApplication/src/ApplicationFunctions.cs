/*
 * Builds drive service requests with the DriveTransportServices encoders, sends them through a
 * Transaction (or, for session info and heartbeat, directly through ModbusDriveSvc), and decodes
 * the replies into booleans, result structs or dictionaries. A session comes first: OpenSession or
 * OpenSessionQuiet stores the drive-assigned id in _sessionId, which most later requests embed,
 * and starts the MessageExecutor heartbeat that calls SyncExecuteHeartBeat while sessionOpened is
 * true. Parameter and object reads and writes split their input into frames of fixed size and
 * merge each frame's results into one dictionary keyed like the input. Drive-application data is
 * turned into typed objects by decode callbacks looked up by a string id. The DEBUG define keeps
 * the Debug.Assert in GetParameterDescription compiled into this file whatever the build
 * configuration.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using DriveApplication.DASObjects;
using DriveTransportServices;
using ModbusServices;
using ModbusServices.DriveApplications;

namespace DriveApplication
{
    /// <summary>
    /// One instance holds one drive session: its id, its open flag and its heartbeat executor, so
    /// two sessions need two instances, though all instances share the static requester.
    /// </summary>
    public class ApplicationFunctions
    {
        /// <summary>
        /// Service and sub-service codes passed to the execute and get-status encoders; CommandCode
        /// with LockSubCOde is used both to set or release command ownership and to poll its
        /// status, so changing it affects SetCommandActive, SetCommandInactive and GetCommandStatus
        /// together.
        /// </summary>
        private const byte CommandCode = 0x01;  //Command
        private const byte LockSubCOde = 0x01;  //Set/Release Command order
        private const byte WriteSubCode = 0x02; //Write Command
        private const byte PosCmdSubCode = 0x03;//Write Command From Pos
        /// <summary>
        /// ProtectionCode pairs with ProtConfigSubCode in PasswordConfiguration and with
        /// ProtLockSubCode in LockUnlock.
        /// </summary>
        private const byte ProtectionCode = 0x16;//Protection
        private const byte ProtConfigSubCode = 0x01;//Set/change password
        private const byte ProtLockSubCode = 0x02;//Lock/Unlock

        /// <summary>
        /// Created in the constructor with SyncExecuteHeartBeat as its callback; the session
        /// methods only set HeartBeatTimer and toggle StartHeartBeat, and Kill or
        /// StopMessageExecutor stop it.
        /// </summary>
        private readonly MessageExecutor messageExecutor;

        /// <summary>
        /// Static, so every instance sends the same requester identity; it is the last argument of
        /// every encoder call in this class.
        /// </summary>
        static readonly DriveTransportServices.DriveTransportTypes.Requester requester = new DriveTransportServices.DriveTransportTypes.Requester
        {
            accessLevel = 0,
            deviceType = 0x01,
            familyType = 0x01
        };

        /// <summary>
        /// Session id embedded in most requests and the XOR key for EncryptPsw; it is 0 until a
        /// session opens or a caller sets it, and a successful close through Kill resets it to 0.
        /// </summary>
        byte _sessionId;

        //Session state
        bool sessionOpened;

        /// <summary>
        /// Maps a string id such as "0x2310" to a decoder that takes that id and the raw bytes;
        /// DecodeData looks entries up here, and the first registration for an id is the one kept.
        /// </summary>
        Dictionary<string, Func<string, byte[], object>> m_decodeDataCallbacks = new Dictionary<string, Func<string, byte[], object>>();

        /// <summary>
        /// The heartbeat executor is built before any session exists; SyncExecuteHeartBeat sends
        /// nothing until sessionOpened becomes true.
        /// </summary>
        public ApplicationFunctions()
        {
            messageExecutor = new MessageExecutor(SyncExecuteHeartBeat);
            // These two ids are the keys MSMonitorService and D2DStatusObject later pass to
            // DecodeData, so they must match those literals exactly.
            RegisterDecodeDataCallback("0x2310", DASObjects.MSMonitor.DecodeData);
            RegisterDecodeDataCallback("0x2300", DASObjects.D2DStatus.DecodeData);
        }

        /// <summary>
        /// Presets the id used in requests but leaves sessionOpened false, so CloseSession will not
        /// send anything and no heartbeat runs until a session is opened through this class.
        /// </summary>
        public ApplicationFunctions(byte sessionId)
            : this()
        {
            _sessionId = sessionId;
        }

        /// <summary>
        /// Write-only; setting it changes the id used by subsequent requests and by EncryptPsw
        /// without touching sessionOpened or the heartbeat.
        /// </summary>
        public byte SessionId
        {
            set { _sessionId = value; }
        }

        #region Sessions Methods

        /// <summary>
        /// Sends an open-session request with the caller's timeout; on success writes the
        /// drive-assigned id and timeout back through the ref parameters and into this instance,
        /// then starts the heartbeat. A failure reported by the drive is shown in a message box,
        /// false is returned and the ref values stay unchanged.
        /// </summary>
        public bool OpenSession(ref byte sessionId, ref ushort timeout)
        {
            // Cleared first so a failed attempt, including a null response, leaves the instance
            // marked closed and keeps SyncExecuteHeartBeat from sending.
            sessionOpened = false;

            //Session has no id yet = Open without sessionId
            //Session  has an id on his own = User think it had or opens it with sessionId
            //Ask for the opening of a session, if opened set the Session and the Alive Process Else Show warning message
            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeOpenSessionInNativeFormat(timeout, 0, requester);
            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                // The response code is checked before the session result: a non-zero code is a
                // drive-level rejection of the request, while Error carries the open-session
                // service's own outcome.
                DriveTransportServices.DriveTransportTypes.OpenSessionServiceResult openSessionResult = DriveTransportServices.DriveTransportServices.DecodeOpenSessionFromNativeFormat(response);

                // if ok -> send response contains the response code and the dedicated response data frame
                if ((ushort)openSessionResult.responseCode == 0)
                {
                    // Drive has returned an response code for open session - if ok -> returns response code and if error -> returns the session result error
                    if (openSessionResult.Error == DriveTransportServices.DriveTransportTypes.eSessionResult.RS_OK)
                    {
                        sessionId = openSessionResult.SessionId;
                        _sessionId = openSessionResult.SessionId;
                        timeout = openSessionResult.TimeOut;
                        sessionOpened = true;
                        // The heartbeat period is a quarter of the timeout the drive granted, e.g.
                        // a granted timeout of 2000 gives 500, so several beats fit inside one
                        // timeout window; integer division truncates, so a timeout below 4 gives
                        // 0.
                        messageExecutor.HeartBeatTimer = (ushort)(timeout / 4);
                        messageExecutor.StartHeartBeat = true;
                    }
                    else
                    {
                        MessageBox.Show("Service execution has failed : " + openSessionResult.Error, "Service Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Drive has sent an exception to the last request : " + openSessionResult.responseCode, "Drive Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return sessionOpened;
        }

        /// <summary>
        /// Same exchange as OpenSession but with no message boxes and no null check on the response
        /// before decoding; the decoded result is returned whole so the caller reads responseCode
        /// and Error itself, while the id and timeout are stored only on success.
        /// </summary>
        public DriveTransportTypes.OpenSessionServiceResult OpenSessionQuiet(ref ushort timeout)
        {
            sessionOpened = false;
            //Session has no id yet = Open without sessionId
            //Session  has an id on his own = User think it had or opens it with sessionId
            //Ask for the opening of a session, if opened set the Session and the Alive Process Else Show warning message

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeOpenSessionInNativeFormat(timeout, 0, requester);
            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            DriveTransportServices.DriveTransportTypes.OpenSessionServiceResult openSessionResult = DriveTransportServices.DriveTransportServices.DecodeOpenSessionFromNativeFormat(response);

            // if ok -> send response contains the response code and the dedicated response data frame
            if ((ushort)openSessionResult.responseCode == 0)
            {
                // Drive has returned an response code for open session - if ok -> returns response code and if error -> returns the session result error
                if (openSessionResult.Error == DriveTransportServices.DriveTransportTypes.eSessionResult.RS_OK)
                {
                    _sessionId = openSessionResult.SessionId;
                    timeout = openSessionResult.TimeOut;
                    sessionOpened = true;
                    messageExecutor.HeartBeatTimer = (ushort)(timeout / 4);
                    messageExecutor.StartHeartBeat = true;
                }
            }

            return openSessionResult;
        }

        /// <summary>
        /// Sends the close only when this instance has sessionOpened set; any non-null reply counts
        /// as success, because the decoded response code is not examined. On success the caller's
        /// id is set to 0, which for Kill is the _sessionId field itself.
        /// </summary>
        public bool CloseSession(ref byte sessionId)
        {
            bool ok = false;
            if (sessionOpened)
            {
                Transaction transaction = new Transaction();
                byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeCloseSessionInNativeFormat(sessionId, 0, requester);
                byte[] response = transaction.ExecuteTransaction(encodedRequest);

                if (response != null)
                {
                    DriveTransportServices.DriveTransportTypes.eResponseCode responseCode = DriveTransportServices.DriveTransportServices.DecodeCloseSessionFomNativeFormat(response);
                    ok = true;
                    sessionOpened = false;
                    messageExecutor.StartHeartBeat = true;
                    sessionId = 0x00;
                }
            }

            return ok;
        }

        /// <summary>
        /// Sends a close for the given id whether or not a session is marked open, and marks it
        /// closed regardless of the drive's answer, which is returned for the caller to judge; the
        /// heartbeat setting and the id are left untouched.
        /// </summary>
        public DriveTransportTypes.eResponseCode ForceCloseSession(ref byte sessionId)
        {
            Transaction transaction = new Transaction();
            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeCloseSessionInNativeFormat(sessionId, 0, requester);
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            DriveTransportTypes.eResponseCode responseCode = DriveTransportServices.DriveTransportServices.DecodeCloseSessionFomNativeFormat(response);
            sessionOpened = false;

            return responseCode;
        }

        /// <summary>
        /// Encodes with the stored _sessionId rather than the sessionId argument, and goes straight
        /// to ModbusDriveSvc instead of a Transaction. Returns the decoded oldestSession flag and
        /// fills sessionCount only when both the response code and the session result are OK;
        /// otherwise returns false and leaves sessionCount as passed.
        /// </summary>
        public bool GetSessionInfo(byte sessionId, ref byte sessionCount)
        {
            bool ok = false;

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeGetSessionInfoInNativeFormat(_sessionId, 0, requester);
            byte[] response = ModbusServices.DriveApplications.ModbusDriveSvc.ProcessDriveSvcRequest(encodedRequest);
            DriveTransportTypes.GetSessionInfoServiceResult getSessionInfoServiceResult = DriveTransportServices.DriveTransportServices.DecodeGetSessionInfoFromNativeFormat(response);
            if ((ushort)getSessionInfoServiceResult.responseCode == 0)
            {
                if (getSessionInfoServiceResult.Error == DriveTransportTypes.eSessionResult.RS_OK)
                {
                    ok = getSessionInfoServiceResult.oldestSession;
                    sessionCount = getSessionInfoServiceResult.SessionCount;
                }
            }
            return ok;
        }

        #endregion

        #region Execute Service Methods

        /// <summary>
        /// Runs execute service 4, sub-service 3 with no data under the current session; true means
        /// only that the drive answered ResponseOk, the service status is not checked.
        /// </summary>
        public bool DeviceVisualLocalization()
        {
            bool deviceLocalizationOk = false;

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(4, 3, null, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);
                if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    deviceLocalizationOk = true;
                }
            }

            return deviceLocalizationOk;
        }

        /// <summary>
        /// Generic pass-through to any execute service under the current session; the response is
        /// decoded without a null check and the result is returned unfiltered.
        /// </summary>
        public DriveTransportTypes.ExecuteServiceResult executeService(byte serviceCode, byte serviceSubCode, byte[] specificDataSection)
        {
            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(serviceCode, serviceSubCode, specificDataSection, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);

            return executeServiceResult;
        }

        /// <summary>
        /// Sid goes in the position where GetCommandStatus passes 0x00, and 0 goes where it passes
        /// _sessionId. A default ExecuteServiceResult is returned when no response arrives, so
        /// callers must check its responseCode.
        /// </summary>
        public DriveTransportTypes.ExecuteServiceResult GetServiceStatus(byte serviceCode, byte serviceSubCode, byte Sid)
        {
            DriveTransportTypes.ExecuteServiceResult serviceStatusResult = new DriveTransportTypes.ExecuteServiceResult();

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeGetServiceStatusInNativeFormat(serviceCode, serviceSubCode, Sid, 0, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                serviceStatusResult = DriveTransportServices.DriveTransportServices.DecodeGetServiceStatusFromNativeFormat(response);
            }

            return serviceStatusResult;
        }

        #endregion

        #region Drive Services

        /// <summary>
        /// Both passwords must be at most 6 characters; a longer one skips the request and returns
        /// false. The payload is 12 bytes, the encoded new password followed by the encoded old
        /// one, and true comes back only for ResponseOk with a specific result byte of 0x01.
        /// </summary>
        public bool PasswordConfiguration(string newPsw, string oldPsw)
        {
            // A null password throws here, before any request is built.
            bool ok = ((newPsw.Length > 6) || (oldPsw.Length > 6)) ? false : true;
            byte result = 0x00;

            if (ok)
            {
                List<byte> newPassword = new List<byte>();
                newPassword.AddRange(EncryptPsw(newPsw));
                newPassword.AddRange(EncryptPsw(oldPsw));

                byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(ProtectionCode, ProtConfigSubCode, newPassword.ToArray(), _sessionId, 0, requester);

                Transaction transaction = new Transaction();
                byte[] response = transaction.ExecuteTransaction(encodedRequest);

                if (response != null)
                {
                    DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);

                    if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                    {
                        result = executeServiceResult.specificServiceResult;
                    }
                }
            }

            return (result == (byte)0x01);
        }

        /// <summary>
        /// Sends the 6-byte encoded current password on the lock/unlock sub-service; true only when
        /// the specific result byte is 0x01. There is no length check here, and EncryptPsw reads
        /// only the first 6 characters of a longer string.
        /// </summary>
        public bool LockUnlock(string currentPsw)
        {
            byte result = 0x00;
            List<byte> currentPass = new List<byte>();
            currentPass.AddRange(EncryptPsw(currentPsw));

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(ProtectionCode, ProtLockSubCode, currentPass.ToArray(), _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);

                if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    result = executeServiceResult.specificServiceResult;
                }
            }

            return (result == (byte)0x01);
        }

        /// <summary>
        /// Pads the password with '0' characters to 6, then XORs each character with the session id
        /// at even positions and with its bitwise complement at odd positions, keeping the low
        /// byte. With session id 0x05 and "12": padded "120000", '1' 0x31^0x05=0x34, '2'
        /// 0x32^0xFA=0xC8, then 0x35 and 0xCA alternating. The output depends on _sessionId, so it
        /// must run after the session id is known.
        /// </summary>
        private byte[] EncryptPsw(string psw)
        {
            byte[] encryptedPsw = new byte[6];
            while (psw.Length < 6)
            {
                psw = psw.Insert(psw.Length, "0");
            }

            for (int i = 0; i < 6; i++)
            {
                if ((i % 2 == 0))
                {
                    encryptedPsw[i] = (byte)(psw[i] ^ _sessionId);
                }
                else
                {
                    // ~ promotes the byte to int, e.g. ~0x05 is -6; the cast back to byte keeps
                    // its low byte 0xFA.
                    encryptedPsw[i] = (byte)(psw[i] ^ ~_sessionId);
                }
            }

            return encryptedPsw;
        }

        #endregion

        #region Execute Command Services

        /// <summary>
        /// Polls GetCommandStatus first and sends the set request only if the lock service reports
        /// RS_Done; the payload 0x01 asks to take command. Success needs ResponseOk, status
        /// RS_InProgress and a specific result of 0.
        /// </summary>
        public bool SetCommandActive()
        {
            bool ok = false;
            byte result = 0;

            if (this.GetCommandStatus() == true)
            {
                byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(CommandCode, LockSubCOde, new byte[] { 0x01 }, _sessionId, 0, requester);

                Transaction transaction = new Transaction();
                byte[] response = transaction.ExecuteTransaction(encodedRequest);

                if (response != null)
                {
                    DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);
                    if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                    {
                        if (executeServiceResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.RS_InProgress)
                        {
                            // result is never changed from 0, so this compares the drive's
                            // specific result against 0.
                            if (executeServiceResult.specificServiceResult == result)
                            {
                                ok = true;
                            }
                        }
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Polls the status of the command-lock sub-service for the current session; true only for
        /// ResponseOk with status RS_Done, false for any other status or no reply.
        /// </summary>
        public bool GetCommandStatus()
        {
            bool ok = false;
            byte result = 0;
            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeGetServiceStatusInNativeFormat(CommandCode, LockSubCOde, 0x00, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult getServiceStatusResult = DriveTransportServices.DriveTransportServices.DecodeGetServiceStatusFromNativeFormat(response);
                if (getServiceStatusResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    if (getServiceStatusResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.RS_Done)
                    {
                        ok = true;
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Sends payload 0x00 on the same sub-service as SetCommandActive without polling status
        /// first; success needs the same ResponseOk, RS_InProgress and specific result 0.
        /// </summary>
        public bool SetCommandInactive()
        {
            bool ok = false;
            byte result = 0;

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(CommandCode, LockSubCOde, new byte[] { 0x00 }, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);
                if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    if (executeServiceResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.RS_InProgress)
                    {
                        if (executeServiceResult.specificServiceResult == result)
                        {
                            ok = true;
                        }
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Builds a 4-byte payload: bytes 0 and 1 hold a target fixed at 0, byte 2 is 0, and byte 3
        /// is a bit mask of the flags in m_cmd, RunOrder 1, ResetFault 2, ForwardReverse 4, PowerOn
        /// 8, QuickStop 16, HaltActive 32. For example RunOrder|PowerOn gives byte 3 = 9. The bits
        /// are assigned here, apart from CommandEnum's own numeric values.
        /// </summary>
        public byte[] WritePosCommandAndTarget(CommandEnum m_cmd)
        {
            byte[] cmdData = new byte[4];

            UInt16 target = 0;

            cmdData[0] = Utilities.GetMostSignificantByte(target);
            cmdData[1] = Utilities.GetLeastSignificantByte(target);
            cmdData[2] = 0x00;
            cmdData[3] = 0x00;
            if ((m_cmd & CommandEnum.RunOrder) == CommandEnum.RunOrder)
                cmdData[3] += 1;
            if ((m_cmd & CommandEnum.ResetFault) == CommandEnum.ResetFault)
                cmdData[3] += 2;
            if ((m_cmd & CommandEnum.ForwardReverse) == CommandEnum.ForwardReverse)
                cmdData[3] += 4;
            if ((m_cmd & CommandEnum.PowerOn) == CommandEnum.PowerOn)
                cmdData[3] += 8;
            if ((m_cmd & CommandEnum.QuickStop) == CommandEnum.QuickStop)
                cmdData[3] += 16;
            if ((m_cmd & CommandEnum.HaltActive) == CommandEnum.HaltActive)
                cmdData[3] += 32;

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(CommandCode, PosCmdSubCode, cmdData, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            // getServiceStatus Response
            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);
                if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    if (executeServiceResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.RS_Done)
                    {
                        // Returns the drive's data section only when the service finished with
                        // RS_Done; any other status, an error or a missing reply yields null.
                        return executeServiceResult.specificDataSection;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same framing as WritePosCommandAndTarget on the plain write sub-service, with a
        /// caller-supplied target and only the run, reset and reverse bits, e.g. run plus reverse
        /// gives byte 3 = 5.
        /// </summary>
        public byte[] WriteCommandAndTarget(bool runOrder, bool resetOrder, bool reverseOrder, short target)
        {
            byte[] cmdData = new byte[4];
            // The signed target is reinterpreted as ushort before its bytes are taken, so -100 is
            // split as 0xFF9C.
            cmdData[0] = Utilities.GetMostSignificantByte((ushort)target);
            cmdData[1] = Utilities.GetLeastSignificantByte((ushort)target);
            cmdData[2] = 0x00;
            cmdData[3] = 0x00;
            if (runOrder)
                cmdData[3] += 1;
            if (resetOrder)
                cmdData[3] += 2;
            if (reverseOrder)
                cmdData[3] += 4;

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(CommandCode, WriteSubCode, cmdData, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            // getServiceStatus Response
            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);
                if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    if (executeServiceResult.serviceStatus == DriveTransportTypes.eServiceStatusResult.RS_Done)
                    {
                        return executeServiceResult.specificDataSection;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Parameter Services

        public DriveTransportTypes.ParamDescServiceResult GetParameterDescription(ushort[] paramAdl)
        {
            // The assert checks the limit of 8 addresses per request; nothing else in this method
            // enforces it. A default result is returned when no reply arrives.
            Debug.Assert(paramAdl.Length <= 0x08);

            DriveTransportTypes.ParamDescServiceResult paramDescService = new DriveTransportTypes.ParamDescServiceResult();

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeGetParamDescInNativeFormat(paramAdl, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                paramDescService = DriveTransportServices.DriveTransportServices.DecodeGetParamDescFromNativeFormat(response);
            }

            return paramDescService;
        }

        /// <summary>
        /// Read ParamList
        /// </summary>
        /// <param name="paramsAdl">ParamList</param>
        public Dictionary<UInt16, DriveParam> ReadParams(UInt16[] paramsAdl)
        {
            // Results are keyed by parameter id, so a duplicate id in paramsAdl makes
            // Dictionary.Add throw when its batch succeeds.
            Dictionary<UInt16, DriveParam> paramValues = new Dictionary<UInt16, DriveParam>();

            // Counts down the ids not yet queued so the final, partial batch is flushed when it
            // reaches 0; an empty array sends nothing and returns an empty dictionary.
            UInt16 readParameterCount = (UInt16)paramsAdl.Length;

            List<UInt16> paramList = new List<UInt16>();

            // One Transaction is reused for every batch in this call.
            Transaction transaction = new Transaction();
            // The Read parameters service is available from 1 to 48 paramID per frame.
            // If more, the HMI sends multiple requests.
            foreach (UInt16 paramId in paramsAdl)
            {
                paramList.Add(paramId);
                readParameterCount--;

                // Flushes at 48 ids or at the end, e.g. 100 ids go out as 48, 48 and 4.
                if (paramList.Count == 48 || readParameterCount == 0)
                {
                    byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeReadParamsnNativeFormat(paramList.ToArray(), _sessionId, 0, requester);

                    byte[] response = transaction.ExecuteTransaction(encodedRequest);

                    if (response != null)
                    {
                        DriveTransportServices.DriveTransportTypes.ReadParamsServiceResult readParamsServiceResult = DriveTransportServices.DriveTransportServices.DecodeReadParamsFormNativeFormat(response);

                        if ((ushort)readParamsServiceResult.responseCode == 0)
                        {
                            if (readParamsServiceResult.serviceResult == DriveTransportTypes.eServiceResult.RS_OK)
                            {
                                for (int i = 0; i < paramList.Count; i++)
                                {
                                    // Results are matched to ids by position, relying on the drive
                                    // answering in request order.
                                    paramValues.Add(paramList[i], new DriveParam { result = readParamsServiceResult.paramsResult[i].result, value = readParamsServiceResult.paramsResult[i].value, type = readParamsServiceResult.paramsResult[i].type });
                                }
                            }
                            else
                            {
                                // A failed batch shows a message and adds nothing, but later
                                // batches are still sent, so the dictionary may hold only some of
                                // the ids.
                                MessageBox.Show("Service execution has failed : " + readParamsServiceResult.serviceResult, "Service Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Drive has sent an exception to the last request : " + readParamsServiceResult.responseCode, "Drive Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // Cleared whether or not the batch succeeded, so the next batch starts empty.
                    paramList.Clear();
                }
            }

            return paramValues;
        }

        /// <summary>
        /// Write ParamList
        /// </summary>
        /// <param name="paramArgses">ParamList</param>
        public Dictionary<UInt16, DriveParam> WriteParams(Dictionary<UInt16, ParamArgs> paramArgses)
        {
            // Same batching as ReadParams with 34 entries per frame, e.g. 70 entries go out as 34,
            // 34 and 2. Failures are silent here: a batch whose encoding returns null, gets no
            // reply or is rejected is simply missing from the result. Entries record the
            // per-parameter result and type, not the written value.
            Dictionary<UInt16, DriveParam> writtenParams = new Dictionary<UInt16, DriveParam>();
            int writtenParameterCount = paramArgses.Count;

            Dictionary<UInt16, DriveTransportTypes.WriteParamArgs> paramList = new Dictionary<UInt16, DriveTransportTypes.WriteParamArgs>();


            // The Write parameters service is available from 1 to 34 paramID per frame.
            // If more , the HMI sends multiple requests.

            foreach (KeyValuePair<UInt16, ParamArgs> pair in paramArgses)
            {
                paramList.Add(pair.Key, new DriveTransportTypes.WriteParamArgs { type = pair.Value.type, value = pair.Value.value });

                writtenParameterCount--;

                // writtenParameterCount counts down as in ReadParams, so the last partial batch is
                // flushed; an empty dictionary sends nothing.
                if (paramList.Count == 34 || writtenParameterCount == 0)
                {
                    // Index into paramsResult, restarting at 0 for each batch and following
                    // paramList's enumeration order.
                    UInt16 i = 0;
                    byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeWriteParamsInNativeFormat(paramList, _sessionId, 0, requester);
                    if (encodedRequest != null)
                    {
                        Transaction transaction = new Transaction();
                        byte[] response = transaction.ExecuteTransaction(encodedRequest);

                        if (response != null)
                        {
                            DriveTransportServices.DriveTransportTypes.WriteParamsServiceResult writeParamsServiceResult = DriveTransportServices.DriveTransportServices.DecodeWriteParamsFromNativeFormat(response);
                            if ((ushort)writeParamsServiceResult.responseCode == 0)
                            {
                                if (writeParamsServiceResult.serviceResult == DriveTransportTypes.eServiceResult.RS_OK)
                                {
                                    foreach (KeyValuePair<UInt16, DriveTransportTypes.WriteParamArgs> param in paramList)
                                    {
                                        writtenParams.Add(param.Key, new DriveParam { result = writeParamsServiceResult.paramsResult[i++], type = param.Value.type });
                                    }
                                }
                            }
                        }
                    }

                    paramList.Clear();
                }
            }

            return writtenParams;
        }

        #endregion

        #region Objects Services

        /// <summary>
        /// Per-object outcome returned by ReadObjects and WriteObjects; WriteObjects fills only
        /// result.
        /// </summary>
        public struct DriveObject
        {
            public ushort objectId;
            public byte[] objectValue;
            public DriveTransportTypes.eReadWriteObj result;
        }

        /// <param name="objectList">ObjectList</param>
        public Dictionary<string, DriveObject> ReadObjects(string[] objectList)
        {
            // Each string has its first two characters dropped when it contains "id" or "0x"
            // anywhere, case-insensitive, and the rest is parsed as hex, so "0x2300" becomes
            // 0x2300 (8960). Results are keyed by the caller's original strings.
            Dictionary<String, DriveObject> objectValues = new Dictionary<String, DriveObject>();
            ushort readObjectCount = (ushort)objectList.Length;
            // Position in objectList of the next result to store, advanced with each stored
            // result, so entries are keyed by the caller's string rather than the parsed id.
            ushort j = 0;
            List<ushort> objList = new List<ushort>();

            // A frame can handle 255 bytes in the Data field - so only 1 object can be sent at a time
            Transaction transaction = new Transaction();
            foreach (string obj in objectList)
            {
                string objRadix;
                if (obj.ToLower().Contains("id") || obj.ToLower().Contains("0x")) objRadix = obj.Remove(0, 2);
                else objRadix = obj;
                // A non-hex remainder makes ushort.Parse throw before anything is sent for that
                // object.
                objList.Add(ushort.Parse(objRadix, System.Globalization.NumberStyles.HexNumber));

                readObjectCount--;

                // Count == 1 is true after every Add, so each object is sent in its own request.
                if (objList.Count == 1 || readObjectCount == 0)
                {
                    byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeReadObjectsInNativeFormat(objList.ToArray(), _sessionId, 0, requester);
                    if (encodedRequest != null)
                    {

                        byte[] response = transaction.ExecuteTransaction(encodedRequest);

                        if (response != null)
                        {
                            DriveTransportServices.DriveTransportTypes.ReadObjectServiceResult readObjectsServiceResult = DriveTransportServices.DriveTransportServices.DecodeReadObjectsFromNativeFormat(response);

                            if ((ushort)readObjectsServiceResult.responseCode == 0)
                            {
                                if (readObjectsServiceResult.serviceResult == DriveTransportTypes.eServiceResult.RS_OK)
                                {
                                    for (ushort i = 0; i < objList.Count; i++)
                                    {
                                        // With one object per batch, objRadix still holds the
                                        // current object's text, so objectId equals the id just
                                        // sent.
                                        objectValues.Add(objectList[j], new DriveObject { objectValue = readObjectsServiceResult.objectResults[i].value, result = readObjectsServiceResult.objectResults[i].result , objectId = ushort.Parse(objRadix, System.Globalization.NumberStyles.HexNumber) });
                                        j++;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Service execution has failed : " + readObjectsServiceResult.serviceResult, "Service Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Drive has sent an exception to the last request : " + readObjectsServiceResult.responseCode, "Drive Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }

                    objList.Clear();
                }
            }

            return objectValues;
        }

        /// <param name="objectList">ObjectList</param>
        public Dictionary<string, DriveObject> WriteObjects(Dictionary<string, byte[]> objectList)
        {
            // Every key has its first two characters removed unconditionally, so keys must carry a
            // two-character prefix such as "0x". Objects go out five per frame, e.g. 12 objects as
            // 5, 5 and 2, and objKeys keeps the caller's keys in the same order so results,
            // matched by index, come back under the original strings.
            Dictionary<String, DriveObject> objectValues = new Dictionary<String, DriveObject>();
            ushort writeObjectCount = (ushort)objectList.Count;

            Dictionary<ushort, byte[]> objList = new Dictionary<ushort, byte[]>();
            List<string> objKeys = new List<string>();

            // The Write object service is available for 1 to 5 objectID per frame
            Transaction transaction = new Transaction();
            foreach (KeyValuePair<string, byte[]> pair in objectList)
            {
                string obj = pair.Key.Remove(0, 2);
                ushort objectValue = ushort.Parse(obj, System.Globalization.NumberStyles.HexNumber);
                // Two keys parsing to the same id within one batch make Add throw.
                objList.Add(objectValue, pair.Value);
                objKeys.Add(pair.Key);

                writeObjectCount--;

                if (objList.Count == 5 || writeObjectCount == 0)
                {
                    byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeWriteObjectsInNativeFormat(objList, _sessionId, 0, requester);

                    if (encodedRequest != null)
                    {
                        byte[] response = transaction.ExecuteTransaction(encodedRequest);

                        if (response != null)
                        {
                            DriveTransportServices.DriveTransportTypes.WriteObjectServiceResult writeObjectsServiceResult = DriveTransportServices.DriveTransportServices.DecodeWriteObjectsFromNativeFormat(response);

                            if ((ushort)writeObjectsServiceResult.responseCode == 0)
                            {
                                if (writeObjectsServiceResult.serviceResult == DriveTransportTypes.eServiceResult.RS_OK)
                                {
                                    for (int k = 0; k < objKeys.Count; k++)
                                        objectValues.Add(objKeys[k], new DriveObject { result = writeObjectsServiceResult.objectResults[k].result });
                                }
                                else
                                {
                                    MessageBox.Show("Service execution has failed : " + writeObjectsServiceResult.serviceResult, "Service Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Drive has sent an exception to the last request : " + writeObjectsServiceResult.responseCode, "Drive Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }

                    // Both collections are cleared together so their positions stay aligned for
                    // the next batch.
                    objList.Clear();
                    objKeys.Clear();
                }
            }

            return objectValues;
        }

        #endregion

        #region heart Beat Feature

        /// <summary>
        /// Heartbeat callback invoked by messageExecutor; it sends only while sessionOpened is true
        /// and goes straight to ModbusDriveSvc. A non-zero response code stops further beats and
        /// shows a connection-lost message, while sessionOpened stays as it is.
        /// </summary>
        private void SyncExecuteHeartBeat()
        {
            if (sessionOpened)
            {
                byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeHeatBeatInNativeFormat(_sessionId, 0, requester);
                byte[] response = ModbusDriveSvc.ProcessDriveSvcRequest(encodedRequest);
                DriveTransportTypes.eResponseCode eResponseCode = DriveTransportServices.DriveTransportServices.DecodeHeartBeatFromNativeFormat(response);
                if (eResponseCode != 0x00)
                {
                    messageExecutor.StartHeartBeat = false;
                    MessageBox.Show("Connection Lost", "Session access failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

        /// <summary>
        /// Caller-supplied type and raw 32-bit value for one parameter, copied into WriteParamArgs
        /// by WriteParams.
        /// </summary>
        public struct ParamArgs
        {
            public DriveTransportTypes.eType type;
            public UInt32 value;
        }

        /// <summary>
        /// Per-parameter outcome; ReadParams fills all three fields, WriteParams leaves value null.
        /// </summary>
        public struct DriveParam
        {
            public DriveTransportTypes.eReadWriteParam result;
            public DriveTransportTypes.eType type;
            public object value;
        }

        /// <summary>
        /// Closes the session passing the field by reference, so _sessionId becomes 0 on a
        /// successful close, then stops the executor. The close is skipped when sessionOpened is
        /// false.
        /// </summary>
        public void Kill()
        {
            CloseSession(ref _sessionId);
            messageExecutor.StopMessageExecutor();
        }

        /// <summary>
        /// With an id of 0 it goes through Kill, which tries CloseSession before stopping; with a
        /// non-zero id it only stops the executor and sends no close to the drive.
        /// </summary>
        public void StopMessageExecutor()
        {
            if (_sessionId == 0x00)
                this.Kill();
            else messageExecutor.StopMessageExecutor();
        }

        #region Drive  App Services
        /// <summary>
        /// Runs execute service 0x23/0x10 with the device id as the single data byte and hands the
        /// data section to the decoder registered under "0x2310". Returns null when there is no
        /// reply, the response is not ResponseOk, no decoder is registered, or the decoder returns
        /// something other than IList&lt;MSMonitorDataObj&gt;.
        /// </summary>
        public IList<MSMonitorDataObj> MSMonitorService(byte deviceID)
        {
            IList<MSMonitorDataObj> list = null;
            byte[] deviceInterlace = new byte[] { deviceID };

            byte[] encodedRequest = DriveTransportServices.DriveTransportServices.EncodeExecuteServiceInNativeFormat(0x23, 0x10, deviceInterlace, _sessionId, 0, requester);

            Transaction transaction = new Transaction();
            byte[] response = transaction.ExecuteTransaction(encodedRequest);

            if (response != null)
            {
                DriveTransportServices.DriveTransportTypes.ExecuteServiceResult executeServiceResult = DriveTransportServices.DriveTransportServices.DecodeExecuteServiceFromNativeFormat(response);
                if (executeServiceResult.responseCode == DriveTransportTypes.eResponseCode.ResponseOk)
                {
                    list = DecodeData("0x2310", executeServiceResult.specificDataSection) as IList<MSMonitorDataObj>;
                }
            }
            return list;
        }
        //Status Monitoring D2D
        public D2DStatusObj D2DStatusObject()
        {
            D2DStatusObj Stat = null;
            // Reads object 0x2300 through ReadObjects, which may show message boxes on failure,
            // and decodes its bytes with the "0x2300" decoder only when the object's own result is
            // RS_OK; otherwise returns null.
            Dictionary<String, ApplicationFunctions.DriveObject> driveStat = ReadObjects(new String[] { "0x2300" });
            // The key is the exact string passed to ReadObjects, so this lookup must use the same
            // spelling.
            if (driveStat.ContainsKey("0x2300"))
            {
                ApplicationFunctions.DriveObject flag = driveStat["0x2300"];
                if (flag.result == DriveTransportTypes.eReadWriteObj.RS_OK)
                {
                    Stat = DecodeData("0x2300", flag.objectValue) as D2DStatusObj;
                }
            }
            return Stat;
        }
        #endregion

        #region Drive  App Services callbacks
        /// <summary>
        /// Adds a decoder only if the id is new and returns whether it was added, so the ids
        /// registered by the constructor cannot be replaced this way; ids compare as exact strings,
        /// so "0x2310" and "0X2310" are different keys.
        /// </summary>
        public bool RegisterDecodeDataCallback(string id, Func<string, byte[], object> callback)
        {
            bool ok = false;
            if (m_decodeDataCallbacks != null)
            {
                if (!m_decodeDataCallbacks.ContainsKey(id))
                {
                    m_decodeDataCallbacks.Add(id, callback);
                    ok = true;
                }
            }
            return ok;
        }

        /// <summary>
        /// Returns whatever the decoder for sid produces, or null if none is registered; callers
        /// cast with as, so a result of the wrong type also ends up as null.
        /// </summary>
        private object DecodeData(string sid, byte[] data)
        {
            object objOut = null;
            if (m_decodeDataCallbacks != null)
            {
                if (m_decodeDataCallbacks.ContainsKey(sid))
                {
                    objOut = m_decodeDataCallbacks[sid].Invoke(sid, data);
                }
            }
            return objOut;
        }
        #endregion
    }
}
