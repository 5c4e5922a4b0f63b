// Stand-in for the maker's firmware update toolkit (ATV.ATVFirmwareUpdate_Interface) together with
// the drive it talks to. It is a plain drive with firmware, not a Modbus link:
// - the drive has a name and a version per update item, given to the constructor as
//   "Product=2.10;Keypad=1.2" ("2.10" alone is the Product version);
// - a package is a plain text .fwp file of this stand-in's own making, one "Key=Value" a line:
//   "Signature=OK|DEVELOPER|Missing|Invalid" and one line per item it holds, e.g. "Product=2.9";
//   item ids are Product, Keypad, EthOpt, Profinet, Bacnet;
// - the rules offer Transfer and TransferAndApply for each item the drive and the package both
//   hold at different versions, NO_ACTION for equal ones; a package sharing no item with the
//   drive is not supported;
// - DTM_StartLoader returns at once and runs a worker that, for each selected item the package
//   holds, calls status, command progress, script progress and complete, sets the drive's
//   version to the package's on Apply or TransferAndApply, and ends with processingComplete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ATV
{
    public class ATVFirmwareUpdate_Interface
    {
        public enum E_StatusCode
        {
            OK = 0,
            Success = OK,
            E_SUCCESS = OK,
            InvalidParameter,
            PackageNotSupported,
            PackageSignatureMissing,
            PackageSignatureInvalid,
            PackageSignatureDEVELOPER,
            LoaderNotSupported,
            CompatibilityError,
            DeviceCommunicationFailed,
            NotInitialized,
            TransferAlreadyRunning,
            InternalError,
            E_FAIL__Internal = InternalError,
            DeviceNotReady,
            DeviceInvalidReply,
            FileTransferError,
            NoPingReply,
            SecurityUnknownStatus,
            SecurityDisabled,
            AuthenticationFailed,
            TimedOut,
            ScriptFileNotFoundFailure
        }

        [Flags]
        public enum E_Command
        {
            NO_ACTION = 0,
            Transfer = 1,
            Apply = 2,
            TransferAndApply = 4,
            RunBackup = 8,
            STARTAPPLI = 16
        }

        [Flags]
        public enum E_UpdateItem
        {
            NONE = 0,
            ATV340_2_ALL_PRODUCT = 1,
            Product = ATV340_2_ALL_PRODUCT,
            DRIVE = ATV340_2_ALL_PRODUCT,
            HMI_OPTION = 2,
            KEYPAD = HMI_OPTION,
            ETHETHER_IP_OPTION = 4,
            ETHERNET_MODULE = ETHETHER_IP_OPTION,
            PROFINET_OPTION = 8,
            PROFINET = PROFINET_OPTION,
            BACNET_OPTION = 16,
            BACNET = BACNET_OPTION
        }

        public enum E_HMIS
        {
            RDY,
            FWUP
        }

        public enum E_SerialParity
        {
            None,
            Odd,
            Even
        }

        public enum E_TCPMode
        {
            IPv4,
            IPv6
        }

        public class VersionInfo
        {
            public string Id { get; set; }

            public string Version { get; set; }

            public IEnumerable<VersionInfo> Children { get; set; } = new List<VersionInfo>();
        }

        public delegate void TransferProgress(int currentStep, int totalSteps);

        public delegate void TransferComplete(bool isSucceeded);

        public delegate void TransferStatus(E_Command scheduledCommand, E_UpdateItem scheduledItem);

        public delegate void TransferMessage(string message);

        public delegate void ProcessingComplete();

        private static readonly string[] ItemIds = { "Product", "Keypad", "EthOpt", "Profinet", "Bacnet" };
        private static readonly E_UpdateItem[] Items = { E_UpdateItem.ATV340_2_ALL_PRODUCT, E_UpdateItem.HMI_OPTION, E_UpdateItem.ETHETHER_IP_OPTION, E_UpdateItem.PROFINET_OPTION, E_UpdateItem.BACNET_OPTION };

        private readonly object _lock = new object();
        private readonly string _deviceName;
        private readonly List<KeyValuePair<string, string>> _driveVersions = new List<KeyValuePair<string, string>>();
        private Dictionary<string, string> _packageVersions;
        private E_StatusCode _packageSignature;
        private Thread _worker;
        private volatile bool _isScriptRunning;
        private volatile bool _cancelRequested;

        public ATVFirmwareUpdate_Interface(string deviceName, string deviceVersions)
        {
            _deviceName = deviceName;
            foreach (string entry in (deviceVersions ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('=');
                _driveVersions.Add(parts.Length > 1
                    ? new KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim())
                    : new KeyValuePair<string, string>("Product", parts[0].Trim()));
            }
        }

        public bool IsScriptRunning => _isScriptRunning;

        public E_StatusCode SelectFirmwarePackage(string fwpPath)
        {
            if (!File.Exists(fwpPath))
            {
                return E_StatusCode.InvalidParameter;
            }

            var values = File.ReadAllLines(fwpPath)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0].Trim(), parts => parts[1].Trim(), StringComparer.OrdinalIgnoreCase);
            values.TryGetValue("Signature", out string signature);
            values.Remove("Signature");

            lock (_lock)
            {
                _packageVersions = values;
                switch ((signature ?? string.Empty).ToUpperInvariant())
                {
                    case "OK": _packageSignature = E_StatusCode.OK; break;
                    case "DEVELOPER": _packageSignature = E_StatusCode.PackageSignatureDEVELOPER; break;
                    case "INVALID": _packageSignature = E_StatusCode.PackageSignatureInvalid; break;
                    default: _packageSignature = E_StatusCode.PackageSignatureMissing; break;
                }
                return _packageSignature;
            }
        }

        public E_StatusCode CheckActionRules(out List<KeyValuePair<E_UpdateItem, E_Command>> actionRules)
        {
            actionRules = new List<KeyValuePair<E_UpdateItem, E_Command>>();
            lock (_lock)
            {
                if (_packageVersions == null)
                {
                    return E_StatusCode.NotInitialized;
                }

                foreach (var drive in _driveVersions)
                {
                    int index = Array.IndexOf(ItemIds, drive.Key);
                    if (index >= 0 && _packageVersions.TryGetValue(drive.Key, out string packageVersion))
                    {
                        if (packageVersion == drive.Value)
                        {
                            actionRules.Add(new KeyValuePair<E_UpdateItem, E_Command>(Items[index], E_Command.NO_ACTION));
                        }
                        else
                        {
                            actionRules.Add(new KeyValuePair<E_UpdateItem, E_Command>(Items[index], E_Command.Transfer));
                            actionRules.Add(new KeyValuePair<E_UpdateItem, E_Command>(Items[index], E_Command.TransferAndApply));
                        }
                    }
                }
            }
            return actionRules.Count > 0 ? E_StatusCode.OK : E_StatusCode.PackageNotSupported;
        }

        public E_StatusCode ReadVersions(out List<VersionInfo> deviceVersions, out List<VersionInfo> packageVersions)
        {
            deviceVersions = new List<VersionInfo>();
            packageVersions = new List<VersionInfo>();
            lock (_lock)
            {
                if (_packageVersions == null)
                {
                    return E_StatusCode.NotInitialized;
                }

                // Paired by index: the package list holds null where the package lacks the item.
                foreach (var drive in _driveVersions)
                {
                    deviceVersions.Add(new VersionInfo { Id = drive.Key, Version = drive.Value });
                    packageVersions.Add(_packageVersions.TryGetValue(drive.Key, out string version) ? new VersionInfo { Id = drive.Key, Version = version } : null);
                }
            }
            return E_StatusCode.E_SUCCESS;
        }

        public E_StatusCode ReadDriveFirmwareVersion(out string driveVersion)
        {
            lock (_lock)
            {
                driveVersion = _driveVersions.FirstOrDefault(entry => entry.Key == "Product").Value;
            }
            return driveVersion != null ? E_StatusCode.OK : E_StatusCode.DeviceInvalidReply;
        }

        public E_StatusCode ReadDeviceName(out string deviceName)
        {
            deviceName = _deviceName;
            return E_StatusCode.OK;
        }

        /// <summary>
        /// The stand-in drive has no motor, so its velocity is never reachable.
        /// </summary>
        public E_StatusCode CheckUpdateStatusAndVelocity(out bool isMotorVelocityReachable)
        {
            isMotorVelocityReachable = false;
            return E_StatusCode.Success;
        }

        /// <summary>
        /// The drive is in firmware update state (FWUP) while the loader runs, ready otherwise.
        /// </summary>
        public E_StatusCode CheckHMIS(ref E_HMIS hmis)
        {
            hmis = _isScriptRunning ? E_HMIS.FWUP : E_HMIS.RDY;
            return E_StatusCode.Success;
        }

        public E_StatusCode RestoreSerialBaudRate()
        {
            return E_StatusCode.Success;
        }

        public E_StatusCode CancelTransfer()
        {
            Thread worker = _worker;
            if (!_isScriptRunning || worker == null)
            {
                return E_StatusCode.NotInitialized;
            }

            _cancelRequested = true;
            worker.Join(10000);
            return E_StatusCode.E_SUCCESS;
        }

        public E_StatusCode DTM_StartLoader(E_Command command, E_UpdateItem updateItems, TransferProgress commandProgress, TransferProgress scriptProgress,
            TransferComplete complete, TransferStatus status, TransferMessage message, ProcessingComplete processingComplete)
        {
            List<int> selected;
            lock (_lock)
            {
                if (_isScriptRunning)
                {
                    return E_StatusCode.TransferAlreadyRunning;
                }
                if (_packageVersions == null)
                {
                    return E_StatusCode.NotInitialized;
                }
                if (_packageSignature != E_StatusCode.OK && _packageSignature != E_StatusCode.PackageSignatureDEVELOPER)
                {
                    return _packageSignature;
                }

                selected = Enumerable.Range(0, Items.Length)
                    .Where(index => (updateItems & Items[index]) != 0 && _packageVersions.ContainsKey(ItemIds[index]) && _driveVersions.Any(entry => entry.Key == ItemIds[index]))
                    .ToList();
                _isScriptRunning = true;
                _cancelRequested = false;
            }

            _worker = new Thread(() =>
            {
                for (int step = 0; step < selected.Count && !_cancelRequested; step++)
                {
                    int index = selected[step];
                    status?.Invoke(command, Items[index]);
                    message?.Invoke(ItemIds[index]);
                    Thread.Sleep(100);
                    commandProgress?.Invoke(step + 1, selected.Count);
                    scriptProgress?.Invoke(step + 1, selected.Count);
                    if (command == E_Command.Apply || command == E_Command.TransferAndApply)
                    {
                        lock (_lock)
                        {
                            int drive = _driveVersions.FindIndex(entry => entry.Key == ItemIds[index]);
                            _driveVersions[drive] = new KeyValuePair<string, string>(ItemIds[index], _packageVersions[ItemIds[index]]);
                        }
                    }
                    complete?.Invoke(true);
                }

                _isScriptRunning = false;
                processingComplete?.Invoke();
            }) { IsBackground = true };
            _worker.Start();
            return E_StatusCode.Success;
        }
    }
}
