/*
 * Runs each program as a child process and checks only what a host can see: exit code, standard
 * output and standard error. The licensing service must stop with the same error whatever its
 * arguments. The service executor's exit code depends on its arguments and on a table file whose
 * path the test passes in.
 */
using System.IO;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The two console programs, run as the host runs them: a child process, read through its
    /// exit code and output.
    /// </summary>
    public class LicensingServiceTests
    {
        [Theory]
        [InlineData("CheckoutStartup")]
        [InlineData("")]
        public void EveryStartStopsAtTheLibraryFileCheck(string arguments)
        {
            var (exitCode, output, error) = ChildProcess.Run("Licensing.Service.exe", arguments);

            Assert.Equal(1, exitCode);
            Assert.Equal(string.Empty, output);
            // Trim drops the line ending after the JSON error array, so only its text is compared.
            Assert.Equal("[{\"Caption\":\"Load Error\",\"Message\":\"The licensing library could not be loaded: its file does not match the expected one.\"}]", error.Trim());
        }
    }

    public class ServiceExecutorTests
    {
        [Theory]
        [InlineData("", 3)]
        [InlineData("\"\" 2", 3)]
        [InlineData("Missing 2", 2)]
        [InlineData("Blocked 2", 1)]
        [InlineData("Ipv6Service 3", 0)]
        public void StartsAServiceFromTheTable(string arguments, int expectedExitCode)
        {
            string table = Path.GetTempFileName();
            // Each row is a service name and a word. With the name Missing absent from the table,
            // the cases cover no arguments, an empty name, an unknown name, a denied name and an
            // allowed one.
            File.WriteAllLines(table, new[] { "Ipv6Service allowed", "Blocked denied" });

            var (exitCode, _, _) = ChildProcess.Run("SoMoveIPV6ServiceExecutor.exe", arguments, ("SECURITY_SERVICE_TABLE", table));

            Assert.Equal(expectedExitCode, exitCode);
            if (expectedExitCode == 0)
            {
                // An allowed start rewrites its row with the given number appended: Ipv6Service 3
                // turns the row into Ipv6Service allowed 3.
                Assert.Contains("Ipv6Service allowed 3", File.ReadAllLines(table));
            }
            File.Delete(table);
        }
    }
}
