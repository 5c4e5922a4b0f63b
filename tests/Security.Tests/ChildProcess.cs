using System;
using System.Diagnostics;
using System.IO;

namespace Security.Tests
{
    /// <summary>
    /// Runs a built exe of the solution as a child process under mono and collects its output. A
    /// child still running after a minute is killed, so a hang fails the test.
    /// </summary>
    internal static class ChildProcess
    {
        public static (int ExitCode, string Out, string Err) Run(string exe, string arguments, params (string Name, string Value)[] environment)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var (name, value) in environment)
            {
                info.EnvironmentVariables[name] = value;
            }
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    process.WaitForExit();
                }
                return (process.ExitCode, output.Result, error.Result);
            }
        }
    }
}
