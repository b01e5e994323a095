// Stand-in for the maker's tracing library Ixvera.Proglibs.Dus, which cannot be had here.
// Trace lines go to standard output and syslog messages to standard error: that is the service's log.
using System;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        private static string applicationName = string.Empty;

        public static void Init(string name)
        {
            applicationName = name;
        }

        public static void Trace1(string message)
        {
            Console.Out.WriteLine($"{applicationName} [1] {message}");
        }

        public static void Trace2(string message)
        {
            Console.Out.WriteLine($"{applicationName} [2] {message}");
        }

        public static void SyslogMessage(string message)
        {
            Console.Error.WriteLine($"{applicationName} {message}");
        }
    }
}
