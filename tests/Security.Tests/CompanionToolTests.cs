/*
 * Two independent facts check the companion contract. The first copies a built executable into a
 * fresh temporary folder, starts the copy through ProcessHandler and then asks the same handler to
 * find and kill it, expecting the file to be gone afterwards. The second writes a fully filled
 * CommonCommunicationModel with DataContractSerializer and reads it back, comparing every field
 * that was set.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using ExternalApplicationModel;
using ExternalApplicationModel.Handlers;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The contract between the host and its companion tools (002): the communication model and
    /// the companion process handling.
    /// </summary>
    public class CompanionToolTests
    {
        [Fact]
        public void Killing_a_started_companion_deletes_its_executable()
        {
            // A GUID-named folder keeps repeated or parallel runs from colliding, and the copy,
            // not the build output, is what gets started and deleted.
            string folder = Path.Combine(Path.GetTempPath(), "companion-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The finally block removes the folder recursively even when the assertion fails.
            try
            {
                string copy = Path.Combine(folder, "SoMoveIPV6ServiceExecutor.exe");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoMoveIPV6ServiceExecutor.exe"), copy);

                // StartProcess runs first so that FindAndKillIfProcessOrFileAlreadyExists has a
                // running process to match. The assertion then requires the kill path to remove
                // the executable as well.
                ProcessHandler.StartProcess(copy);
                ProcessHandler.FindAndKillIfProcessOrFileAlreadyExists(copy);

                Assert.False(File.Exists(copy));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Communication_model_round_trips_as_data_contract_xml()
        {
            // Every section of the model gets non-default values, including enum members and a
            // byte array, so a member dropped from the data contract shows up as a mismatch after
            // the round trip.
            var model = new CommonCommunicationModel
            {
                CurrentProtocol = "Serial",
                DeviceInformation = new DeviceInformation { DeviceName = "ATV340", DeviceReference = "ATV340U07N4", DeviceFirmwareVersion = "2.9", DeviceImage = new byte[] { 1, 2, 3 } },
                TcpProtocol = new TcpCommunicationProtocol { CurrentTcpMode = TcpCommunicationProtocol.TcpMode.IPv6, IpAddress = "::1" },
                SerialProtocol = new SerialCommunicationProtocol { ComPort = "COM1", BaudRate = 19200, DataBits = SerialCommunicationProtocol.DataBit.ASCII, StopBits = SerialCommunicationProtocol.StopBit.TwoStopBits, ModbusAddress = 248, CurrentSerialParity = SerialCommunicationProtocol.SerialParity.Odd }
            };
            var serializer = new DataContractSerializer(typeof(CommonCommunicationModel));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, model);
            // WriteObject leaves the stream positioned at its end, so it is rewound before
            // ReadObject.
            stream.Position = 0;

            var read = (CommonCommunicationModel)serializer.ReadObject(stream);

            // Fields are grouped into tuples so that one Assert.Equal compares a whole section at
            // once. The Modbus address is cast to byte so the tuple types match exactly.
            Assert.Equal(("Serial", "ATV340", "ATV340U07N4", "2.9"), (read.CurrentProtocol, read.DeviceInformation.DeviceName, read.DeviceInformation.DeviceReference, read.DeviceInformation.DeviceFirmwareVersion));
            Assert.Equal(new byte[] { 1, 2, 3 }, read.DeviceInformation.DeviceImage);
            Assert.Equal((TcpCommunicationProtocol.TcpMode.IPv6, "::1"), (read.TcpProtocol.CurrentTcpMode, read.TcpProtocol.IpAddress));
            Assert.Equal(("COM1", 19200, SerialCommunicationProtocol.DataBit.ASCII, SerialCommunicationProtocol.StopBit.TwoStopBits, (byte)248, SerialCommunicationProtocol.SerialParity.Odd),
                (read.SerialProtocol.ComPort, read.SerialProtocol.BaudRate, read.SerialProtocol.DataBits, read.SerialProtocol.StopBits, read.SerialProtocol.ModbusAddress, read.SerialProtocol.CurrentSerialParity));
        }
    }
}
