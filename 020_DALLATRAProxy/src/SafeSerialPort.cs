using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Reflection;

// ReSharper disable once CheckNamespace
namespace DALLATRA.Proxy
{
    /// <summary>
    /// .Net SerialPort wrapper providing safeClose for shut down for all threads.
    /// </summary>
    public class SafeSerialPort : SerialPort
    {
        /// <summary>
        /// Set at the end of SafeClose so later calls return at once.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// Names of private fields inside the framework's serial stream, read by reflection. If a
        /// runtime names them differently, the event loop is left running and the close still goes
        /// ahead.
        /// </summary>
        private const string EventRunnerFieldName = "eventRunner";
        private const string EndEventLoopFieldName = "endEventLoop";

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeSerialPort"/> class.
        /// </summary>
        public SafeSerialPort() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeSerialPort"/> class using the specified port name.
        /// </summary>
        /// <param name="portName"> The port to use (for example, COM1).</param>
        public SafeSerialPort(string portName)
            : this(portName, 9600, System.IO.Ports.Parity.None, 8, StopBits.One)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeSerialPort"/> class using the specified port name, baud rate and parity.
        /// </summary>
        /// <param name="portName">The port to use (for example, COM1).</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="parity">The parity.</param>
        public SafeSerialPort(string portName, int baudRate, System.IO.Ports.Parity parity)
            : this(portName, baudRate, parity, 8, StopBits.One)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeSerialPort"/> class using the specified port name,
        /// baud rate, parity and data bits.
        /// </summary>
        /// <param name="portName">The port to use (for example, COM1).</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="parity">The parity.</param>
        /// <param name="dataBits">The data bits.</param>
        public SafeSerialPort(string portName, int baudRate, System.IO.Ports.Parity parity, int dataBits)
            : this(portName, baudRate, parity, dataBits, StopBits.One)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeSerialPort"/> class using the specified port name,
        /// baud rate, parity, data bits and stop bits.
        /// </summary>
        /// <param name="portName">The port to use (for example, COM1).</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="parity">The parity.</param>
        /// <param name="dataBits">The data bits.</param>
        /// <param name="stopBits">The stop bits.</param>
        public SafeSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }

        #endregion

        #region IDisposable Overrides

        /// <summary>
        /// Close the port in a way that it can't block and the native serialport and all internal resources are cleanup
        /// </summary>
        public void SafeClose()
        {
            if (_closed)
            {
                return;
            }

            // Finalizers of the port and its stream are suppressed, so their cleanup depends on
            // this method running to the end.
            GC.SuppressFinalize(this);

            // BaseStream throws InvalidOperationException when the port is not open, before
            // _closed is set, so SafeClose expects an open port.
            Stream stream = BaseStream;
            if (stream != null)
            {
                GC.SuppressFinalize(stream);
                // The event loop is stopped before the stream closes. A failed stream close is
                // logged and SerialPort.Close is still attempted.
                StopWaitForCommEventloop(stream);
                try
                {
                    stream.Close();
                }
                catch (Exception e)
                {
                    LogError("Failed to close internal SerialStream of SerialPort.", e);
                }
            }

            try
            {
                Close();
            }
            catch (Exception e)
            {
                LogError("Failed to close SerialPort.", e);
            }

            // Set even if both closes failed, so no later call retries.
            _closed = true;
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Each missing field is logged and the method returns without stopping the loop. Any
        /// exception, including one from a null runner object, is logged and swallowed.
        /// </summary>
        private static void StopWaitForCommEventloop(Stream serialStream)
        {
            if (serialStream == null)
            {
                return;
            }

            try
            {
                Type streamType = serialStream.GetType();
                FieldInfo eventProcessorFieldInfo = streamType.GetField(EventRunnerFieldName,
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (eventProcessorFieldInfo == null)
                {
                    LogDebug("Failed to get eventRunner field from SerialStream instance via reflection, " +
                        "so the EventLoopRunner.WaitForCommEvent loop can't the stopped.");
                    return;
                }
                object eventProcessorO = eventProcessorFieldInfo.GetValue(serialStream);
                Type eventLoopRunnerType = eventProcessorO.GetType();

                // get the values necessary to stop waiting for comm and wait for the end signal
                FieldInfo endEventLoopFieldInfo = eventLoopRunnerType.GetField(
                    EndEventLoopFieldName,
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (endEventLoopFieldInfo == null)
                {
                    LogDebug("Failed to get endEventLoop fields of EventLoopRunner, " +
                        "so the EventLoopRunner.WaitForCommEvent loop can't the stopped.");
                    return;
                }
                FieldInfo endEventLoopSignalFieldInfo = eventLoopRunnerType.GetField(
                    "eventLoopEndedSignal",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (endEventLoopSignalFieldInfo == null)
                {
                    LogDebug("Failed to get eventLoopEndedSignal fields of EventLoopRunner, " +
                        "so the EventLoopRunner.WaitForCommEvent loop can't the stopped.");
                    return;
                }
                FieldInfo waitCommEventWaitHandleFieldInfo = eventLoopRunnerType.GetField(
                    "waitCommEventWaitHandle",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                if (waitCommEventWaitHandleFieldInfo == null)
                {
                    LogDebug("Failed to get waitCommEventWaitHandle fields of EventLoopRunner, " +
                        "so the EventLoopRunner.WaitForCommEvent loop can't the stopped.");
                    return;
                }
                // Stop waiting for communication event
                endEventLoopFieldInfo.SetValue(eventProcessorO, true);

                WaitHandle eventLoopEndedSignal =
                    (WaitHandle)endEventLoopSignalFieldInfo.GetValue(eventProcessorO);

                // until it ends, get out of WaitCommEvents
                // If Native operations would exist that can be canceled safely this could be removed
                ManualResetEvent waitCommEventWaitHandle =
                    (ManualResetEvent)waitCommEventWaitHandleFieldInfo.GetValue(eventProcessorO);

                // The end flag was set first, so the loop exits once woken. Each pass wakes the
                // pending wait and then waits 2000 ms for the end signal, for at most 60 passes,
                // so this can block for up to 120 s.
                for (int i = 1; i <= 60; i++)
                {
                    waitCommEventWaitHandle.Set();
                    // Cleanup and end loop
                    if (eventLoopEndedSignal.WaitOne(2000))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to stop WaitForCommEvent loop, Exception occurred.", ex);
            }
        }

        /// <summary>
        /// Writes to Trace, not to the Modbus logger.
        /// </summary>
        private static void LogDebug(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            Trace.WriteLine(message);
        }

        private static void LogError(string errorMessage, Exception exception)
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Trace.WriteLine(errorMessage);
            }

            if (exception != null)
            {
                string exceptionMessage = string.Empty;
                if (!string.IsNullOrEmpty(exception.Message))
                {
                    exceptionMessage = exception.Message;
                }
                if (exception.StackTrace != null)
                {
                    exceptionMessage = exceptionMessage + Environment.NewLine + exception.StackTrace.ToString();
                }
                Trace.WriteLine(exceptionMessage);
            }

        }
        #endregion
    }
}
