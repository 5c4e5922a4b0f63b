// Stand-in for the maker's TeSys Tera DTM logger used by 015. One shared instance; each message
// is written to standard error as one line, prefixed with its log type.
using System;

namespace TeSysTeraDTMLogger
{
    public enum LogType
    {
        Error
    }

    public class Logger
    {
        private static readonly Logger instance = new Logger();

        public static Logger GetInstance
        {
            get { return instance; }
        }

        public void Error(string message, LogType type)
        {
            Console.Error.WriteLine(type + ": " + message);
        }
    }
}
