// Stand-in for the OS service manager helper used by 019 (System.ServiceProcess does not work
// under Mono). It keeps a service table in a plain text file whose path the environment variable
// SECURITY_SERVICE_TABLE gives, one service a line: "<name> <allowed|denied> [<start mode>]".
// A service is available when the table lists it; StartService records the start mode on its
// line and returns whether the table allows the service to start.
using System;
using System.IO;
using System.Linq;

namespace ServiceController
{
    public interface IServiceController : IDisposable
    {
        bool IsServiceAvailable();

        bool StartService(int startMode);
    }

    public class ServiceController : IServiceController
    {
        public const string TableVariable = "SECURITY_SERVICE_TABLE";

        private readonly string serviceName;
        private readonly string tablePath = Environment.GetEnvironmentVariable(TableVariable);

        public ServiceController(string serviceName)
        {
            this.serviceName = serviceName;
        }

        public bool IsServiceAvailable() => FindLine(ReadTable()) >= 0;

        public bool StartService(int startMode)
        {
            string[] lines = ReadTable();
            int index = FindLine(lines);
            if (index < 0)
            {
                return false;
            }
            string[] fields = lines[index].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            bool allowed = fields.Length > 1 && fields[1] == "allowed";
            lines[index] = string.Join(" ", fields[0], fields.Length > 1 ? fields[1] : "denied", startMode);
            File.WriteAllLines(tablePath, lines);
            return allowed;
        }

        public void Dispose()
        {
        }

        private string[] ReadTable() =>
            !string.IsNullOrEmpty(tablePath) && File.Exists(tablePath) ? File.ReadAllLines(tablePath) : new string[0];

        private int FindLine(string[] lines) =>
            Array.FindIndex(lines, l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() == serviceName);
    }
}
