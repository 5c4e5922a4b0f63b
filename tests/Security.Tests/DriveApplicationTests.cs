using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DriveApplication;
using DriveApplication.DASObjects;
using ModbusServices;
using StandIn;
using Xunit;
using static DriveTransportServices.DriveTransportTypes;

namespace Security.Tests
{
    /// <summary>
    /// 021 (DriveApplication): ApplicationFunctions and MSMonitorUserControl against the drive
    /// stand-in, through 017's ComModule on a TCP link to 127.0.0.1. The drive services go through
    /// the static client of the last Modbus manager built, so these tests share the
    /// "ModbusPolling" collection and each starts with a fresh ComModule.
    /// </summary>
    [Collection("ModbusPolling")]
    public sealed class DriveApplicationTests : IDisposable
    {
        private readonly DriveStandIn drive = new DriveStandIn();
        private readonly ApplicationFunctions app;
        /// <summary>
        /// Passed by ref to OpenSession and CloseSession, which fill it in and clear it.
        /// </summary>
        private byte sessionId;

        public DriveApplicationTests()
        {
            drive.Start();
            ComModule.ComComponent = null;
            ModbusServicesTests.Link(drive.Port);
            app = new ApplicationFunctions();
        }

        public void Dispose()
        {
            app.Kill();
            drive.Stop();
        }

        /// <summary>Runs a call that shows a message box when the drive refuses, failing instead of hanging.</summary>
        private static T Run<T>(Func<T> call)
        {
            // The call runs on a pool thread, so a blocked call shows up as a failed 30-second
            // Wait. In that case the task is left running.
            Task<T> task = Task.Run(call);
            Assert.True(task.Wait(30000), "no result (a message box is open?)");
            return task.Result;
        }

        private void Open(ushort timeout = 60000)
        {
            // The lambda captures timeout and this instance, so the ref arguments update the
            // captured local and the sessionId field.
            Assert.True(Run(() => app.OpenSession(ref sessionId, ref timeout)));
        }

        [Fact]
        public void Session_OpensReportsAndCloses()
        {
            ushort timeout = 60000;
            Assert.True(Run(() => app.OpenSession(ref sessionId, ref timeout)));
            Assert.Equal(60000, timeout);
            Assert.True(drive.Sessions.ContainsKey(sessionId));

            byte count = 0;
            Assert.True(app.GetSessionInfo(sessionId, ref count));
            Assert.Equal(1, count);

            Assert.True(app.CloseSession(ref sessionId));
            Assert.Equal(0, sessionId);
            Assert.Empty(drive.Sessions);
        }

        [Fact]
        public void HeartBeat_KeepsTheSessionPastItsTimeout()
        {
            // a heartbeat every 750 ms; the drive drops a session silent for 3 s
            Open(3000);
            // Four seconds is past the 3-second timeout, so the session can only still exist if
            // heartbeats kept it alive. The locate call afterwards shows the session is still
            // usable.
            Thread.Sleep(4000);
            Assert.True(drive.Sessions.ContainsKey(sessionId));
            Assert.True(app.DeviceVisualLocalization());
        }

        [Fact]
        public void VisualLocalisation_MakesTheDriveBlink()
        {
            Open();
            Assert.True(app.DeviceVisualLocalization());
            Assert.Equal(1, drive.LocateCount);
        }

        [Fact]
        public void Password_IsChangedThenLocksOnlyWithTheRightOne()
        {
            Open();
            Assert.False(app.PasswordConfiguration("1234567", ""));
            Assert.True(app.PasswordConfiguration("1234", ""));
            Assert.Equal("123400", drive.Password);

            // A wrong password leaves the drive unlocked, and only the right one locks it.
            Assert.False(app.LockUnlock("9999"));
            Assert.False(drive.Locked);
            Assert.True(app.LockUnlock("1234"));
            Assert.True(drive.Locked);
        }

        [Fact]
        public void CommandChannel_TakenCommandsAndReleased()
        {
            Open();
            Assert.True(app.GetCommandStatus());
            Assert.True(app.SetCommandActive());
            Assert.Equal(sessionId, drive.CommandSession);

            Assert.Equal(new byte[] { 0x01, 0xF4, 0, 0x05 }, app.WriteCommandAndTarget(true, false, true, 500));
            Assert.Equal(new byte[] { 0, 0, 0, 0x09 }, app.WritePosCommandAndTarget(CommandEnum.RunOrder | CommandEnum.PowerOn));
            Assert.Equal((short)0, drive.Target);

            Assert.True(app.SetCommandInactive());
            Assert.Equal(0, drive.CommandSession);
            // Once the channel is released, writing a command returns null instead of the frame.
            Assert.Null(app.WriteCommandAndTarget(true, false, false, 1));

            // another session holds the channel
            drive.CommandSession = 99;
            Assert.False(app.GetCommandStatus());
            Assert.False(app.SetCommandActive());
        }

        [Fact]
        public void Parameters_AreDescribedReadAndWrittenInBatchesWithinTheLimits()
        {
            Open();
            ParamDescServiceResult description = app.GetParameterDescription(new ushort[] { 3002, 3010 });
            ParamDesc hsp = description.tParamDesc[0];
            // Parameter 3002 is described as HSP with unit Hz, one decimal and a maximum of 5000.
            // The second parameter lists its allowed values.
            Assert.Equal(("HSP ", eType.Num16, "Hz", (byte)1, 5000u), (hsp.code, hsp.type, hsp.unit, hsp.dot, hsp.max));
            Assert.Equal(new ushort[] { 1, 2, 3 }, description.tParamDesc[1].possibleValue);

            // 60 reads go as 48 + 12, 41 writes as 34 + 7: the drive refuses longer frames.
            ushort[] addresses = Enumerable.Range(100, 60).Select(a => (ushort)a).ToArray();
            foreach (ushort a in addresses)
                drive.Registers[a] = (ushort)(3 * a);
            Dictionary<ushort, ApplicationFunctions.DriveParam> read = Run(() => app.ReadParams(addresses));
            Assert.Equal(addresses.Select(a => (object)(ushort)(3 * a)), addresses.Select(a => read[a].value));

            var writes = Enumerable.Range(200, 40).ToDictionary(a => (ushort)a, a => new ApplicationFunctions.ParamArgs { type = eType.Register16, value = (uint)a + 1 });
            writes[3002] = new ApplicationFunctions.ParamArgs { type = eType.Num16, value = 9000 };
            Dictionary<ushort, ApplicationFunctions.DriveParam> written = Run(() => app.WriteParams(writes));
            Assert.Equal(writes.Keys.Select(a => a == 3002 ? eReadWriteParam.Param_KO : eReadWriteParam.Param_OK).ToList(), writes.Keys.Select(a => written[a].result).ToList());
            // Registers is compared from index 200, so addresses 200 to 239 must hold 201 to 240.
            Assert.Equal(Enumerable.Range(201, 40).Select(v => (ushort)v), drive.Registers.Skip(200).Take(40));
            Assert.Equal(500, drive.Registers[3002]);
        }

        [Fact]
        public void Objects_AreReadAndWrittenWithOneResultPerKey()
        {
            // No session is opened in this test, so object reads and writes are expected to work
            // without one.
            Dictionary<string, ApplicationFunctions.DriveObject> read = Run(() => app.ReadObjects(new[] { "0x0301", "0x2300" }));
            Assert.Equal(drive.Objects[0x0301], read["0x0301"].objectValue);
            Assert.Equal(drive.Objects[0x2300], read["0x2300"].objectValue);

            foreach (ushort id in new ushort[] { 0x2401, 0x2402, 0x2403, 0x2404, 0x2405 })
                drive.Objects[id] = new byte[2];
            // six objects go as 5 + 1; 0x2498 is not an object of the drive
            var writes = new[] { "0x2401", "0x2402", "0x2498", "0x2403", "0x2404", "0x2405" }.ToDictionary(k => k, k => new byte[] { 0xA5, 0x5A });
            Dictionary<string, ApplicationFunctions.DriveObject> written = Run(() => app.WriteObjects(writes));
            // Results come back one per key, in the dictionary's order. The unknown 0x2498 gets
            // InvObj, while the others, including 0x2405 in the second batch, are written.
            Assert.Equal(writes.Keys.Select(k => k == "0x2498" ? eReadWriteObj.InvObj : eReadWriteObj.Obj_OK).ToList(), writes.Keys.Select(k => written[k].result).ToList());
            Assert.Equal(new byte[] { 0xA5, 0x5A }, drive.Objects[0x2405]);
        }

        [Fact]
        public void D2DStatus_IsDecodedFromObject2300()
        {
            drive.SetD2DStatus(3, 2, 1, 4, 0x0C, 0x0E, 0x0A);
            D2DStatusObj d2d = app.D2DStatusObject();
            Assert.Equal((3, D2DRole.Slave, 1, D2DState.Fault, false, true, true, false),
                (d2d.m_deviceID, d2d.m_role, d2d.m_masterID, d2d.m_state, d2d.m_masterSet, d2d.m_dupID, d2d.m_dupMasterRole, d2d.m_outRangeID));
            // Registered and available devices are 32-entry flag arrays, and only the listed
            // indexes may be set.
            Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 32).Where(i => d2d.m_registeredDevices[i]));
            Assert.Equal(new[] { 1, 3 }, Enumerable.Range(0, 32).Where(i => d2d.m_availableDevices[i]));
        }

        [Fact]
        public void MSMonitor_GivesTheMonitoredValuesOfTheDrive()
        {
            drive.SetParameterValue(3201, 0x1234);
            drive.SetParameterValue(3202, 1234);
            drive.SetParameterValue(3204, 70000);
            IList<MSMonitorDataObj> data = app.MSMonitorService(1);
            // Register 3201 is Reg16 and unsigned, so 0x1234 shows as 4660.
            Assert.Equal(new[] { "3201 OK Reg16 False 4660 0", "3202 OK Num16 True 1234 1", "3204 OK Num32 True 70000 0" },
                data.Select(d => $"{d.m_adl} {d.m_result} {d.m_type} {d.m_signed} {d.m_value} {d.m_valueDot}"));
            // signed values keep their sign
            drive.SetParameterValue(3202, 0xFF38);
            drive.SetParameterValue(3204, 0xFFFFFFF6);
            // 0xFF38 read as a signed 16-bit value is 65336 − 65536 = −200, and 0xFFFFFFF6 as a
            // signed 32-bit value is −10.
            Assert.Equal(new[] { "4660", "-200", "-10" }, app.MSMonitorService(1).Select(d => d.m_value));
            // device 5 is not the drive
            Assert.Null(app.MSMonitorService(5));
        }

        [Fact]
        public void MonitorControl_FillsTheGridWhilePollingStopsAndSurvivesClosing()
        {
            drive.SetParameterValue(3202, 1234);
            var monitor = new MSMonitorUserControl { ApplicationnFuncs = app };
            var form = new Form { ClientSize = monitor.Size };
            form.Controls.Add(monitor);
            form.Show();
            // Controls are found by name anywhere below the monitor, and Single fails if a name is
            // missing or repeated.
            Func<string, string> cell = name => monitor.Controls.Find(name, true).Single().Text;
            var start = (Button)monitor.Controls.Find("buttonStart", true).Single();
            var stop = (Button)monitor.Controls.Find("buttonStop", true).Single();
            var counter = (TextBox)monitor.Controls.Find("textBoxRqCount", true).Single();

            start.PerformClick();
            // Waits until the grid shows the running state and the decoded values, and the request
            // counter has text.
            Assert.True(ModbusServicesTests.PumpUntil(() => cell("1-5") == "Running" && cell("1-10") == "1591" && cell("1-11") == "123.4 " && counter.Text.Length > 0));

            stop.PerformClick();
            // The 600 ms pump lets a request already under way finish before the count is taken.
            // The count must then stay the same for a further second.
            ModbusServicesTests.PumpUntil(() => false, 600);
            string count = counter.Text;
            ModbusServicesTests.PumpUntil(() => false, 1000);
            Assert.Equal(count, counter.Text);

            // closing the form while it polls ends the polling instead of the process
            var crashes = new List<object>();
            // An exception escaping a worker thread surfaces only through UnhandledException, so
            // crashes are collected there. The handler is removed in finally so later tests are
            // unaffected.
            UnhandledExceptionEventHandler crashed = (sender, e) => crashes.Add(e.ExceptionObject);
            AppDomain.CurrentDomain.UnhandledException += crashed;
            try
            {
                start.PerformClick();
                // The form is closed only once the counter has moved again, that is, while polling
                // is active.
                Assert.True(ModbusServicesTests.PumpUntil(() => counter.Text != count));
                form.Close();
                ModbusServicesTests.PumpUntil(() => false, 1000);
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= crashed;
            }
            Assert.Empty(crashes);
        }

        [Fact]
        public void DriveVerb_KillEndsTheWorkerSoTheProgramExits()
        {
            var (exitCode, output, _) = ChildProcess.Run("Examples.exe", "drive 127.0.0.1 " + drive.Port + " session");

            Assert.Equal(0, exitCode);
            Assert.Contains("sessions open: 1", output);
            // The child must also have closed its session before it exited.
            Assert.Empty(drive.Sessions);
        }
    }
}
