/*
 * Writes messages with a level prefix: verbose ones go to the Trace listeners, and warnings and
 * errors go to the console's standard error.
 */
using System;
using System.Diagnostics;

namespace GBPVR.Public
{
    public class Logger
    {
        public static void Verbose(string message)
        {
            Trace.WriteLine("VERBOSE: " + message);
        }

        public static void Warning(string message)
        {
            Console.Error.WriteLine("WARNING: " + message);
        }

        public static void Error(string message)
        {
            Console.Error.WriteLine("ERROR: " + message);
        }
    }
}
