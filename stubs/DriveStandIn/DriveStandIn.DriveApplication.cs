// Stand-in for a drive: the drive services of function code 51 (0x33) that a drive application
// (021) uses, answered from the drive's state in the layouts 011 decodes.
// Sessions: OpenSession (7), CloseSession (8), HeartBeat (9), GetSessionInfo (10). A session
// lapses when it sees no request for its timeout (ms); a request naming a session that is not
// open gets response code 2 (session id 0 means no session and is always served).
// Parameters, on the Registers table: ReadParams (1, at most 48), WriteParams (2, at most 34),
// ParamDesc (3, at most 8), described by Parameters (type, range, unit, possible values);
// an address without a description is a Register16 register. A Num32 parameter takes two
// registers, high word first.
// ExecuteService (11): command channel 1/1 (take 1 / release 0), command and target 1/2 and 1/3
// (only for the session holding the channel; the reply carries target and command as the drive
// holds them), password 0x16/1 (new, old) and lock/unlock 0x16/2 (both XOR-ed with the session id
// as the application sends them), MSMonitor 0x23/0x10 (the MonitoredParameters of the drive's own
// D2D device id). GetServiceStatus (12) on the command channel: done when it is free or held by
// the asker, busy otherwise. Object 0x2300 is the drive-to-drive status (SetD2DStatus).
// Multi-byte fields of object 0x2300 and of the MSMonitor data are big-endian, as the drive sends
// them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public partial class DriveStandIn
    {
        public const ushort D2DStatusObject = 0x2300;
        public const int MaxSessions = 4;

        /// <summary>One drive parameter's description; its value lives in Registers.</summary>
        public class DriveParameter
        {
            public string Code = "    ";
            /// <summary>0 List16, 1 Num16, 2 Num32, 3 Register16.</summary>
            public byte Type;
            public bool Signed;
            public bool Visible = true;
            /// <summary>0 never, 1 when stopped, 2 always.</summary>
            public byte Mutable = 2;
            public string Unit = "";
            public byte Dot;
            public uint Min;
            public uint Max = ushort.MaxValue;
            public uint Default;
            /// <summary>List16 only: the values it may take (0-511).</summary>
            public int[] PossibleValues = new int[0];
        }

        public class DriveSession
        {
            public byte Id;
            public ushort Timeout;
            public DateTime Opened;
            public DateTime LastSeen;
        }

        /// <summary>Parameter descriptions by address.</summary>
        public Dictionary<ushort, DriveParameter> Parameters { get; } = new Dictionary<ushort, DriveParameter>();
        /// <summary>Open sessions by id.</summary>
        public Dictionary<byte, DriveSession> Sessions { get; } = new Dictionary<byte, DriveSession>();
        /// <summary>The parameters MSMonitor reports: MSS, MSSR, MSTR.</summary>
        public ushort[] MonitoredParameters { get; set; } = { 3201, 3202, 3204 };
        /// <summary>The session holding the command channel, 0 when free.</summary>
        public byte CommandSession { get; set; }
        public byte Command { get; set; }
        public short Target { get; set; }
        public string Password { get; set; } = "000000";
        public bool Locked { get; set; }

        private const byte SvcOk = 0, SvcInvObjCnt = 1;
        private const byte ParamOk = 0, ParamKo = 1, ParamInvalid = 2;
        private const byte StsKo = 2, StsInProgress = 4, StsBusy = 5;
        private const byte RespInvSessId = 2;
        private byte driveSession;
        private byte nextSession = 1;

        private void InitDriveApplication()
        {
            AddParameter(3000, new DriveParameter { Code = "ACC ", Type = 1, Unit = "s", Dot = 1, Max = 9999, Default = 30 });
            AddParameter(3001, new DriveParameter { Code = "DEC ", Type = 1, Unit = "s", Dot = 1, Max = 9999, Default = 30 });
            AddParameter(3002, new DriveParameter { Code = "HSP ", Type = 1, Unit = "Hz", Dot = 1, Max = 5000, Default = 500 });
            AddParameter(3004, new DriveParameter { Code = "NSP ", Type = 2, Unit = "rpm", Max = 100000, Default = 1500 });
            AddParameter(3010, new DriveParameter { Code = "CHCF", Type = 0, Default = 1, PossibleValues = new[] { 1, 2, 3 } });
            AddParameter(3201, new DriveParameter { Code = "ETA ", Type = 3, Mutable = 0, Default = 0x0637 });
            AddParameter(3202, new DriveParameter { Code = "RFR ", Type = 1, Signed = true, Unit = "Hz", Dot = 1, Mutable = 0, Default = 500 });
            AddParameter(3204, new DriveParameter { Code = "OTR ", Type = 2, Signed = true, Unit = "%", Mutable = 0, Max = 300, Default = 42 });
            SetD2DStatus(1, 1, 1, 3, 0x02, 0x0E, 0x1E);
        }

        /// <summary>Describes a parameter and sets its register(s) to the default; none past the end of the register table.</summary>
        public void AddParameter(ushort address, DriveParameter parameter)
        {
            if (address + (parameter.Type == 2 ? 1 : 0) >= Registers.Length)
            {
                return;
            }
            Parameters[address] = parameter;
            SetParameterValue(address, parameter.Default);
        }

        /// <summary>Object 0x2300: device id, role, master id, state, state flags, registered and available device masks.</summary>
        public void SetD2DStatus(byte deviceId, byte role, byte masterId, byte state, byte flags, uint registered, uint available)
        {
            var value = new List<byte> { deviceId, role, masterId, state, flags };
            PutLong(value, registered);
            PutLong(value, available);
            Objects[D2DStatusObject] = value.ToArray();
        }

        public uint GetParameterValue(ushort address)
        {
            DriveParameter parameter;
            if (Parameters.TryGetValue(address, out parameter) && parameter.Type == 2)
            {
                return (uint)(Registers[address] << 16 | Registers[address + 1]);
            }
            return Registers[address];
        }

        public void SetParameterValue(ushort address, uint value)
        {
            DriveParameter parameter;
            if (Parameters.TryGetValue(address, out parameter) && parameter.Type == 2)
            {
                Registers[address] = (ushort)(value >> 16);
                Registers[address + 1] = (ushort)value;
            }
            else
            {
                Registers[address] = (ushort)value;
            }
        }

        private static void PutLong(List<byte> data, uint value)
        {
            PutWord(data, (int)(value >> 16));
            PutWord(data, (int)(value & 0xFFFF));
        }

        private static void PutValue(List<byte> data, byte type, uint value)
        {
            if (type == 2)
                PutLong(data, value);
            else
                PutWord(data, (int)(value & 0xFFFF));
        }

        /// <summary>Drops lapsed sessions; true when the request's session (0 = none) is open, and marks it seen.</summary>
        private bool SessionAlive(byte session)
        {
            DateTime now = DateTime.UtcNow;
            foreach (var lapsed in Sessions.Values.Where(s => s.Timeout > 0 && (now - s.LastSeen).TotalMilliseconds > s.Timeout).ToList())
            {
                Sessions.Remove(lapsed.Id);
                if (CommandSession == lapsed.Id)
                    CommandSession = 0;
            }
            driveSession = session;
            DriveSession open;
            if (session == 0)
                return true;
            if (!Sessions.TryGetValue(session, out open))
                return false;
            open.LastSeen = now;
            return true;
        }

        /// <summary>timeout(2) -> result sessionId timeout(2); result 1 when all sessions are taken.</summary>
        private byte[] OpenSession(byte[] pdu, byte[] data)
        {
            if (Sessions.Count >= MaxSessions)
            {
                return new byte[] { 1, 0, data[0], data[1] };
            }
            while (nextSession == 0 || Sessions.ContainsKey(nextSession))
            {
                nextSession++;
            }
            var session = new DriveSession { Id = nextSession++, Timeout = Word(data, 0), Opened = DateTime.UtcNow, LastSeen = DateTime.UtcNow };
            Sessions[session.Id] = session;
            return new byte[] { 0, session.Id, data[0], data[1] };
        }

        private byte[] CloseSession(byte[] pdu)
        {
            if (CommandSession == pdu[4])
                CommandSession = 0;
            Sessions.Remove(pdu[4]);
            return DriveServiceReply(pdu, RespOk, null);
        }

        /// <summary>-> result count oldest (1 when the asking session is the oldest open one).</summary>
        private byte[] SessionInfo(byte session)
        {
            DriveSession oldest = Sessions.Values.OrderBy(s => s.Opened).FirstOrDefault();
            return new byte[] { 0, (byte)Sessions.Count, (byte)(oldest != null && oldest.Id == session ? 1 : 0) };
        }

        /// <summary>count {adr(2)} -> result count {(result &lt;&lt; 4 | type) value}.</summary>
        private byte[] ReadParams(byte[] data)
        {
            if (data[0] < 1 || data[0] > 48)
                return new byte[] { SvcInvObjCnt, 0 };
            var reply = new List<byte> { SvcOk, data[0] };
            for (int i = 0; i < data[0]; i++)
            {
                ushort address = Word(data, 1 + 2 * i);
                byte type = ParameterType(address);
                if (type == 0xFF)
                {
                    reply.Add(ParamInvalid << 4);
                    continue;
                }
                reply.Add(type);
                PutValue(reply, type, GetParameterValue(address));
            }
            return reply.ToArray();
        }

        /// <summary>count {adr(2) type value(2 or 4)} -> result count {status}.</summary>
        private byte[] WriteParams(byte[] data)
        {
            if (data[0] < 1 || data[0] > 34)
                return new byte[] { SvcInvObjCnt, 0 };
            var reply = new List<byte> { SvcOk, data[0] };
            int at = 1;
            for (int i = 0; i < data[0]; i++)
            {
                ushort address = Word(data, at);
                byte type = data[at + 2];
                at += 3;
                uint value = 0;
                if (type == 0 || type == 1 || type == 3)
                {
                    value = Word(data, at);
                    at += 2;
                }
                else if (type == 2)
                {
                    value = (uint)(Word(data, at) << 16 | Word(data, at + 2));
                    at += 4;
                }
                reply.Add(WriteParam(address, type, value));
            }
            return reply.ToArray();
        }

        private byte WriteParam(ushort address, byte type, uint value)
        {
            byte expected = ParameterType(address);
            if (expected == 0xFF)
                return ParamInvalid;
            if (type != expected)
                return ParamKo;
            DriveParameter parameter;
            if (Parameters.TryGetValue(address, out parameter))
            {
                bool inRange = parameter.Signed
                    ? (type == 2 ? (int)value : (short)value) >= (int)parameter.Min && (type == 2 ? (int)value : (short)value) <= (int)parameter.Max
                    : value >= parameter.Min && value <= parameter.Max;
                if (parameter.Mutable == 0 || (type == 0 && !parameter.PossibleValues.Contains((int)value)) || (type != 0 && !inRange))
                    return ParamKo;
            }
            SetParameterValue(address, value);
            return ParamOk;
        }

        /// <summary>The type of the parameter at address, 0xFF when there is none.</summary>
        private byte ParameterType(ushort address)
        {
            DriveParameter parameter;
            if (Parameters.TryGetValue(address, out parameter))
                return parameter.Type;
            return address < Registers.Length ? (byte)3 : (byte)0xFF;
        }

        /// <summary>count format(0) {adr(2)} -> result count {Desc_OK adr(2) code(4) type-byte fields | Desc_InvPrm}.</summary>
        private byte[] ParamDescriptions(byte[] data)
        {
            if (data[0] < 1 || data[0] > 8 || data[1] != 0)
                return new byte[] { SvcInvObjCnt, 0 };
            var reply = new List<byte> { SvcOk, data[0] };
            for (int i = 0; i < data[0]; i++)
            {
                ushort address = Word(data, 2 + 2 * i);
                DriveParameter parameter;
                if (!Parameters.TryGetValue(address, out parameter))
                {
                    reply.Add(2);
                    continue;
                }
                reply.Add(0);
                PutWord(reply, address);
                reply.AddRange(parameter.Code.PadRight(4).Take(4).Select(c => (byte)c));
                reply.Add((byte)(parameter.Type << 4 | (parameter.Signed ? 0x08 : 0) | (parameter.Visible ? 0x04 : 0) | parameter.Mutable));
                uint value = GetParameterValue(address);
                switch (parameter.Type)
                {
                    case 0:
                        PutWord(reply, (int)value);
                        PutWord(reply, (int)parameter.Default);
                        reply.AddRange(Mask(parameter.PossibleValues));
                        break;
                    case 1:
                    case 2:
                        reply.Add((byte)parameter.Unit.Length);
                        reply.AddRange(parameter.Unit.Select(c => (byte)c));
                        reply.Add(parameter.Dot);
                        foreach (uint field in new[] { parameter.Min, parameter.Max, value, parameter.Default })
                            PutValue(reply, parameter.Type, field);
                        break;
                    default:
                        PutWord(reply, (int)value);
                        PutWord(reply, (int)parameter.Default);
                        break;
                }
            }
            return reply.ToArray();
        }

        /// <summary>512-bit mask, least significant bit first in each byte.</summary>
        private static byte[] Mask(IEnumerable<int> values)
        {
            byte[] mask = new byte[64];
            foreach (int value in values)
                mask[value / 8] |= (byte)(1 << (value % 8));
            return mask;
        }

        /// <summary>ExecuteService of the drive application: code sub len(2) section -> status result [len(2) data].</summary>
        private byte[] ApplicationService(byte[] data)
        {
            byte[] section = data.Skip(4).ToArray();
            switch (data[0] << 8 | data[1])
            {
                case 0x0101: return CommandChannel(section);
                case 0x0102: return CommandAndTarget(section);
                case 0x0103: return CommandAndTarget(section);
                case 0x1601: return ChangePassword(section);
                case 0x1602: return LockUnlock(section);
                case 0x2310: return MSMonitor(section);
                default: return null;
            }
        }

        /// <summary>1 takes the command channel, 0 releases it -> in progress, result 0 (result 1 when another session holds it).</summary>
        private byte[] CommandChannel(byte[] section)
        {
            if (CommandSession != 0 && CommandSession != driveSession)
                return new byte[] { StsKo, 1 };
            CommandSession = section.Length > 0 && section[0] == 1 ? driveSession : (byte)0;
            return new byte[] { StsInProgress, 0 };
        }

        /// <summary>target(2) 0 command -> done, result 0, target(2) 0 command as the drive now holds them.</summary>
        private byte[] CommandAndTarget(byte[] section)
        {
            if (CommandSession == 0 || CommandSession != driveSession)
                return new byte[] { StsKo, 1 };
            Target = (short)Word(section, 0);
            Command = section[3];
            var reply = new List<byte> { StsOk, 0, 0, 4 };
            PutWord(reply, (ushort)Target);
            reply.Add(0);
            reply.Add(Command);
            return reply.ToArray();
        }

        /// <summary>GetServiceStatus: code sub serviceId -> status result len(2) [data].</summary>
        private byte[] ServiceStatus(byte[] data)
        {
            if (data[0] != 1 || data[1] != 1)
                return new byte[] { StsNotExist };
            if (CommandSession != 0 && CommandSession != driveSession)
                return new byte[] { StsBusy };
            return new byte[] { StsOk, 0, 0, 1, (byte)(CommandSession == driveSession ? 1 : 0) };
        }

        /// <summary>The password as sent: 6 characters, even ones XOR-ed with the session id, odd ones with its complement.</summary>
        private string DecodePassword(byte[] section, int offset)
        {
            var chars = new char[6];
            for (int i = 0; i < 6; i++)
                chars[i] = (char)(section[offset + i] ^ (byte)(i % 2 == 0 ? driveSession : ~driveSession));
            return new string(chars);
        }

        /// <summary>new(6) old(6) -> done, result 1 when old matched and new is set, 0 otherwise.</summary>
        private byte[] ChangePassword(byte[] section)
        {
            if (section.Length < 12 || DecodePassword(section, 6) != Password)
                return new byte[] { StsOk, 0, 0, 0 };
            Password = DecodePassword(section, 0);
            return new byte[] { StsOk, 1, 0, 0 };
        }

        /// <summary>current(6) -> done, result 1 when it matched (the lock state toggles), 0 otherwise.</summary>
        private byte[] LockUnlock(byte[] section)
        {
            if (section.Length < 6 || DecodePassword(section, 0) != Password)
                return new byte[] { StsOk, 0, 0, 0 };
            Locked = !Locked;
            return new byte[] { StsOk, 1, 0, 0 };
        }

        /// <summary>
        /// deviceId -> done, result 0, data: count {result adl(2) [type-byte value(2 or 4) [dot unitcount]]},
        /// for the drive's own D2D device id; another device is not known (KO).
        /// </summary>
        private byte[] MSMonitor(byte[] section)
        {
            if (section.Length < 1 || section[0] != Objects[D2DStatusObject][0])
                return new byte[] { StsKo, 1 };
            var monitor = new List<byte> { (byte)MonitoredParameters.Length };
            foreach (ushort address in MonitoredParameters)
            {
                byte type = ParameterType(address);
                if (type == 0xFF)
                {
                    monitor.Add(1);
                    PutWord(monitor, address);
                    continue;
                }
                DriveParameter parameter;
                Parameters.TryGetValue(address, out parameter);
                monitor.Add(0);
                PutWord(monitor, address);
                monitor.Add((byte)(type << 4 | (parameter != null && parameter.Signed ? 0x08 : 0)));
                PutValue(monitor, type, GetParameterValue(address));
                if (type == 1 || type == 2)
                {
                    monitor.Add(parameter != null ? parameter.Dot : (byte)0);
                    monitor.Add(0);
                }
            }
            var reply = new List<byte> { StsOk, 0 };
            PutWord(reply, monitor.Count);
            reply.AddRange(monitor);
            return reply.ToArray();
        }
    }
}
