/*
 * Drives a ModbusManager against loopback TCP sockets and checks what reaches the other end. Each
 * test builds a manager and registers local services. Activate then connects a TCPPortManager
 * either to a LoopbackPeer listener or to a DriveStandIn. The peer writes and reads Modbus TCP
 * frames: a six-byte header whose last byte is the length, then unit and PDU. Master tests call
 * ExecuteCommunicationMessage and inspect the response. Slave tests push frames in, then read the
 * replies and the remote client's frame counters.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommunicationPorts.TCPPort;
using ModbusProtocol.ModbusManager;
using ModbusProtocol.ModbusServices;
using ModbusProtocol.ModbusServices.Polling;
using ModbusServices.MessageExecutor;
using StandIn;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Modbus frame router (022) over TCP ports on loopback: the master path, the slave path
    /// and its counters, port switching and the polling loop. ModbusPolling sends through a static
    /// client (the last one built), so tests that build a ModbusPolling share this collection.
    /// </summary>
    [Collection("ModbusPolling")]
    public class RouterTests
    {
        [Fact]
        public void AMasterReadComesBackAsUnitAndPdu()
        {
            using (var drive = new DriveStandIn())
            {
                // 9001 is 0x2329, the address in bytes 2 and 3 of the request below, so the
                // one-register read returns 0x0237.
                drive.Registers[9001] = 0x0237;
                drive.Start();
                var manager = new ModbusManager(true);
                var port = Activate(manager, drive.Port);
                var message = new ModbusMessage { Request = new byte[] { 0, 3, 0x23, 0x29, 0, 1 } };

                manager.ModbusLocalClient.ExecuteCommunicationMessage(ref message);

                // The response is unit plus PDU with no TCP header: unit 0 from the request comes
                // back as 248, then function 3, byte count 2 and the register value.
                Assert.Equal(new byte[] { 248, 3, 2, 0x02, 0x37 }, message.Response);
                port.ClosePort();
            }
        }

        [Fact]
        public void ThePollingLoopPollsTheDriveAndRunsItsRequestsUntilDisconnected()
        {
            using (var drive = new DriveStandIn())
            {
                // The polling loop is expected to run this request against EchoService, and its
                // answer must show up in PollAnswers as the request plus 0xAA.
                drive.PollRequests.Enqueue(new byte[] { 248, EchoService.Code, 5 });
                drive.Start();
                var manager = new ModbusManager(true);
                var pollingSvc = new ModbusPolling(manager.ModbusLocalClient);
                manager.ModbusLocalServer.RegisterNewLocalService(pollingSvc);
                manager.RegisterAlternateMbuServer(pollingSvc);
                manager.ModbusLocalServer.RegisterNewLocalService(new EchoService());
                var port = Activate(manager, drive.Port);
                var executor = new MessageExecutorMgr(manager);

                executor.OnConnected(248);
                var watch = Stopwatch.StartNew();
                // Waits up to 5 s for one answer and at least five polls; if they never come, the
                // assertions below fail instead of the loop hanging.
                while ((Answers(drive).Length == 0 || Polls(drive) < 5) && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                }
                executor.OnDisconnected();
                // The first pause lets a poll already under way finish. The count taken after it
                // must stay unchanged through the second pause, which shows polling stopped on
                // disconnect.
                Thread.Sleep(500);
                int polls = Polls(drive);
                Thread.Sleep(500);

                Assert.Equal(new[] { new byte[] { 248, EchoService.Code, 5, 0xAA } }, Answers(drive));
                Assert.True(polls >= 5, polls + " polls");
                Assert.Equal(polls, Polls(drive));
                port.ClosePort();
            }
        }

        /// <summary>
        /// ToArray inside the lock returns a snapshot that later additions to PollAnswers do not
        /// change.
        /// </summary>
        private static byte[][] Answers(DriveStandIn drive)
        {
            lock (drive.Sync)
            {
                return drive.PollAnswers.ToArray();
            }
        }

        /// <summary>
        /// Reads the count under the same lock as Answers.
        /// </summary>
        private static int Polls(DriveStandIn drive)
        {
            lock (drive.Sync)
            {
                return drive.PollCount;
            }
        }

        /// <summary>
        /// Makes the port active before opening it, and fails the test at once if opening does not
        /// succeed.
        /// </summary>
        private static TCPPortManager Activate(ModbusManager manager, int port)
        {
            var comPort = new TCPPortManager { IPAddress = "127.0.0.1", Port = port.ToString() };
            manager.SetComPortAsActive(comPort);
            Assert.True(comPort.OpenPort());
            return comPort;
        }

        [Fact]
        public void AReplyThatNeverComesIsTriedThreeTimesThenLeftEmpty()
        {
            using (var peer = new LoopbackPeer())
            {
                var manager = new ModbusManager(true);
                var port = peer.Connect(manager);
                var message = new ModbusMessage { Request = new byte[] { 1, 3, 0, 0, 0, 1 } };

                var watch = Stopwatch.StartNew();
                manager.ModbusLocalClient.ExecuteCommunicationMessage(ref message);

                // Nothing answers, so the response stays null.
                Assert.Null(message.Response);
                // The bounds cover the whole wait across all three tries: at least 11 s and at
                // most 20 s.
                Assert.InRange(watch.ElapsedMilliseconds, 11000, 20000);
                for (int i = 0; i < 3; i++)
                {
                    // Each try sends the same frame, with unit 1 replaced by 248.
                    Assert.Equal(new byte[] { 248, 3, 0, 0, 0, 1 }, peer.ReadFrame());
                }
                port.ClosePort();
            }
        }

        [Fact]
        public void AReplySplitOverTwoReadsComesBackWhole()
        {
            using (var peer = new LoopbackPeer())
            {
                var manager = new ModbusManager(true);
                var port = peer.Connect(manager);
                var message = new ModbusMessage { Request = new byte[] { 0, 3, 0, 9, 0, 1 } };
                var device = new Thread(() =>
                {
                    // Waits for the request before replying, so the reply cannot arrive ahead of
                    // it.
                    peer.ReadFrame();
                    // The reply comes as the first five header bytes, then after 200 ms the length
                    // byte 5 and five PDU bytes, so the router must join two reads into one frame.
                    peer.Write(new byte[] { 0, 1, 0, 0, 0 });
                    Thread.Sleep(200);
                    peer.Write(new byte[] { 5, 248, 3, 2, 0x12, 0x34 });
                });
                device.Start();

                manager.ModbusLocalClient.ExecuteCommunicationMessage(ref message);
                // Join makes sure the writer thread has finished before the port closes.
                device.Join();

                Assert.Equal(new byte[] { 248, 3, 2, 0x12, 0x34 }, message.Response);
                port.ClosePort();
            }
        }

        [Fact]
        public void TheSlavePathAnswersRegisteredCodesAndCountsEveryFrame()
        {
            using (var peer = new LoopbackPeer())
            {
                // With false, incoming frames go to the registered local services, as the echo
                // reply below shows.
                var manager = new ModbusManager(false);
                manager.ModbusLocalServer.RegisterNewLocalService(new EchoService());
                var port = peer.Connect(manager);

                // A frame holding only a unit byte and one with the unregistered code 0x42 get no
                // reply, yet all three are counted in InFrameCount.
                peer.WriteFrame(new byte[] { 248 });
                peer.WriteFrame(new byte[] { 248, 0x42, 1 });
                peer.WriteFrame(new byte[] { 248, EchoService.Code, 7 });

                Assert.Equal(new byte[] { 248, EchoService.Code, 7, 0xAA }, peer.ReadFrame());
                Assert.Equal(3, manager.ModbusRemoteClient.InFrameCount);
                // The echo reply sent back is not counted in OutFrameCount.
                Assert.Equal(0, manager.ModbusRemoteClient.OutFrameCount);
                // A read that times out after 500 ms throws IOException, which shows no second
                // reply was sent.
                Assert.Throws<IOException>(() => peer.ReadFrame(500));
                port.ClosePort();
            }
        }

        [Fact]
        public void SwitchingPortsClosesTheOldOneAndReactivatingDeliversOnce()
        {
            using (var first = new LoopbackPeer())
            using (var second = new LoopbackPeer())
            {
                var manager = new ModbusManager(false);
                manager.ModbusLocalServer.RegisterNewLocalService(new EchoService());
                ComPortEventArgs raised = null;
                manager.onUpdateActiveComPort += (sender, e) => raised = e;
                var firstPort = first.Connect(manager);
                // Activating the second port closes the first port's connection and raises
                // onUpdateActiveComPort with the new port.
                var secondPort = second.Connect(manager);

                Assert.Same(secondPort, raised.CommunicationPort);
                // A read of 0 bytes means the other end closed the connection.
                Assert.Equal(0, first.Read(new byte[1]));

                manager.SetComPortAsActive(firstPort);
                Assert.True(firstPort.OpenPort());
                // Reopening makes a new connection, which must be accepted before frames can be
                // written.
                first.Accept();
                first.WriteFrame(new byte[] { 248, EchoService.Code, 1 });

                Assert.Equal(new byte[] { 248, EchoService.Code, 1, 0xAA }, first.ReadFrame());
                // No second reply within 500 ms, so the frame is handled once after reactivation.
                Assert.Throws<IOException>(() => first.ReadFrame(500));
                Assert.Equal(1, manager.ModbusRemoteClient.InFrameCount);
                Assert.Same(firstPort, raised.CommunicationPort);
                // Reactivating the first port also closes the second port's connection.
                Assert.Equal(0, second.Read(new byte[1]));
                firstPort.ClosePort();
            }
        }

        /// <summary>
        /// Answers request code 0x41 with the request followed by 0xAA.
        /// </summary>
        private sealed class EchoService : IModbusLocalService
        {
            public const byte Code = 0x41;

            public byte GetRequestCode()
            {
                return Code;
            }

            public void ExecuteLocalService(ref ModbusMessage modbusMessage)
            {
                // The response is one byte longer than the request; for example {248, 0x41, 7}
                // becomes {248, 0x41, 7, 0xAA}.
                modbusMessage.Response = new byte[modbusMessage.Request.Length + 1];
                modbusMessage.Request.CopyTo(modbusMessage.Response, 0);
                modbusMessage.Response[modbusMessage.Request.Length] = 0xAA;
            }
        }

        /// <summary>
        /// The other end of a TCP port: a loopback listener that reads and writes Modbus TCP
        /// frames, with a bounded wait on every read.
        /// </summary>
        private sealed class LoopbackPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port; Connect reads the actual one from
            /// LocalEndpoint.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private TcpClient client;
            private NetworkStream stream;

            public LoopbackPeer()
            {
                listener.Start();
            }

            public TCPPortManager Connect(ModbusManager manager)
            {
                var port = Activate(manager, ((IPEndPoint)listener.LocalEndpoint).Port);
                // The port's client connects during Activate, and the listener holds that
                // connection until Accept takes it.
                Accept();
                return port;
            }

            public void Accept()
            {
                var accepting = listener.AcceptTcpClientAsync();
                // Wait(5000) returns false after 5 s, failing the test instead of blocking
                // forever.
                Assert.True(accepting.Wait(5000));
                client = accepting.Result;
                stream = client.GetStream();
            }

            public void Write(byte[] bytes)
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            public void WriteFrame(byte[] frame)
            {
                // Transaction 7, protocol 0, then a two-byte length whose low byte holds the frame
                // length, so frames here must be at most 255 bytes long.
                Write(new byte[] { 0, 7, 0, 0, 0, (byte)frame.Length });
                Write(frame);
            }

            public int Read(byte[] buffer, int timeout = 5000)
            {
                // ReceiveTimeout applies to the following reads: a timed-out read throws
                // IOException, while a closed connection returns 0.
                client.ReceiveTimeout = timeout;
                return stream.Read(buffer, 0, buffer.Length);
            }

            public byte[] ReadFrame(int timeout = 5000)
            {
                var header = ReadExactly(6, timeout);
                // Only header byte 5 is used as the length, so the high length byte is taken to be
                // 0.
                return ReadExactly(header[5], timeout);
            }

            private byte[] ReadExactly(int count, int timeout)
            {
                client.ReceiveTimeout = timeout;
                var buffer = new byte[count];
                for (int done = 0; done < count;)
                {
                    // Read can return fewer bytes than asked for, as with a split reply, so it
                    // loops until count bytes are in.
                    int n = stream.Read(buffer, done, count - done);
                    if (n <= 0)
                    {
                        // Zero bytes means the other end closed before the frame was complete.
                        throw new IOException("closed");
                    }
                    done += n;
                }
                return buffer;
            }

            public void Dispose()
            {
                // client is null if Accept never ran.
                client?.Close();
                listener.Stop();
            }
        }
    }
}
