using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// One short example per library or hosted part, chosen by the verb in args[0]. Each does the
    /// caller's or the host's part: it creates the real classes, feeds them its arguments and
    /// prints the result.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string verb = args.Length > 0 ? args[0] : string.Empty;
            string[] rest = args.Skip(1).ToArray();
            switch (verb)
            {
                // verbs, one line each
                case "router": return RouterExamples.Router(rest);
                case "fmp-decode": return FileManagerExamples.Decode(rest);
                case "files": return FileManagerExamples.Files(rest);
                case "fmp-monitor": return FileManagerExamples.Monitor(rest);
                case "license-package": return LicensingWrapperExamples.LicensePackage(rest);
                case "modbus-ui": return ModbusServicesExamples.Ui(rest);
                case "identify": return ModbusServicesExamples.Identify(rest);
                case "param": return ModbusServicesExamples.Param(rest);
                case "mb": return ModbusHelperExamples.Run(rest);
                case "proxy": return ModbusProxyExamples.Run(rest);
                case "fwcheck": return SignatureExamples.FwCheck(rest);
                case "fwcerts": return SignatureExamples.FwCerts(rest);
                case "fwsig": return SignatureExamples.FwSig(rest);
                case "psx-sign": return SignatureExamples.PsxSign(rest);
                case "psx-verify": return SignatureExamples.PsxVerify(rest);
                case "companion": return CompanionExamples.Companion(rest);
                case "decode": return DecoderExamples.Decode(rest);
                case "excel": return DecoderExamples.Excel(rest);
                case "device-menu": return DeviceMenuExamples.DeviceMenu(rest);
                case "drive": return DriveApplicationExamples.Drive(rest);
                case "msmonitor-ui": return DriveApplicationExamples.MSMonitorUi(rest);
                default:
                    Console.Error.WriteLine("usage: Examples.exe <verb> [args]; see README.md for the verbs");
                    return 2;
            }
        }

        /// <summary>The bytes of a hex string, two digits a byte.</summary>
        internal static byte[] Hex(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
    }
}
