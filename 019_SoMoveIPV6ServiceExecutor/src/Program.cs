/*
 * Console entry point that takes a service name and a numeric start mode, asks a service
 * controller to start that service, and turns the result into the process exit code. A static
 * constructor creates and initializes a VerifyAssemblyAuthenticity instance before Main runs.
 */
using SoMoveCyberSecurityVerifier;

namespace SoMoveIPV6ServiceExecutor
{
    /// <summary>
    /// Values are set explicitly, so the declaration order does not matter; Main never assigns
    /// Error (-1).
    /// </summary>
    public enum ExitCode
    {
        Unavailable = 2,
        InvalidArguments = 3,
        Success = 0,
        Failed = 1,
        Error = -1,
    }

    class Program
    {
        private static VerifyAssemblyAuthenticity _verifyAssembly;

        /// <summary>
        /// The runtime runs this once, before Main executes.
        /// </summary>
        static Program()
        {
            _verifyAssembly = new VerifyAssemblyAuthenticity();
            _verifyAssembly.InitializeAuthenticity();
        }
        static int Main(string[] args)
        {
            string serviceName = string.Empty;
            int serviceStartMode = 0;
            ExitCode exitCode;

            // Only the first two arguments are read and any extra ones are ignored; a single
            // argument returns InvalidArguments (3).
            if (args != null && args.Length > 1)
            {
                if (!string.IsNullOrEmpty(args[0]) && !string.IsNullOrEmpty(args[1]))
                {
                    serviceName = args[0].ToString();
                    // The parse result is not checked: a value like "abc" leaves serviceStartMode
                    // at 0, and 0 is passed to StartService.
                    int.TryParse(args[1].ToString(), out serviceStartMode);
                    // The using block disposes the controller on every path after the checks.
                    using (ServiceController.IServiceController controller = new ServiceController.ServiceController(serviceName))
                    {
                        if (controller != null)
                        {
                            if (controller.IsServiceAvailable())
                            {
                                if (controller.StartService(serviceStartMode))
                                {
                                    exitCode = ExitCode.Success;
                                }
                                else
                                {
                                    exitCode = ExitCode.Failed;
                                }
                            }
                            else
                            {
                                exitCode = ExitCode.Unavailable;
                            }
                        }
                        else
                        {
                            exitCode = ExitCode.Unavailable;
                        }
                    }
                }
                else
                {
                    exitCode = ExitCode.InvalidArguments;
                }
            }
            else
            {
                exitCode = ExitCode.InvalidArguments;
            }

            // The enum is cast to its numeric value, so Unavailable exits with 2.
            return (int)exitCode;
        }
    }
}
