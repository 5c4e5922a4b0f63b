using System;
using System.IO;
using ExternalApplicationModel.Handlers;

namespace Examples
{
    /// <summary>
    /// The host's side of 002's companion tools: start a companion executable, or start it and
    /// kill it, which also deletes the executable file. Use a copy in a temporary folder only.
    /// </summary>
    internal static class CompanionExamples
    {
        public static int Companion(string[] args)
        {
            if (args.Length < 2 || (args[0] != "start" && args[0] != "kill"))
            {
                Console.Error.WriteLine("usage: companion start|kill <exe>   (kill deletes the file: use a copy)");
                return 2;
            }

            string executable = Path.GetFullPath(args[1]);
            ProcessHandler.StartProcess(executable);
            Console.WriteLine("started " + executable);
            if (args[0] == "kill")
            {
                // The handler kills only the processes it started itself, so kill starts first.
                ProcessHandler.FindAndKillIfProcessOrFileAlreadyExists(executable);
                Console.WriteLine("killed; file exists: " + File.Exists(executable));
            }
            return 0;
        }
    }
}
