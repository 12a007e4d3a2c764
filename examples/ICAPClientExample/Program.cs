/*
 * A console check of the ICAP client. The arguments fill a settings object made by Factory, and
 * the same file is scanned by CheckFile, Reqmod and Respmod with those settings. Last, Reqmod runs
 * through a profile saved under the name "example", which must be set before it is asked for by
 * name.
 */
using System;
using TELSALIA.ICAP.Client;

namespace ICAPClientExample
{
    /// <summary>
    /// Scans one file with each of the ICAP client's methods and prints the verdicts.
    /// Usage: ICAPClientExample.exe file host port path
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] pArgs)
        {
            if (pArgs.Length != 4)
            {
                Console.Error.WriteLine("usage: ICAPClientExample.exe <file> <host> <port> <service path, e.g. /echo>");
                return 2;
            }
            var factory = new Factory();
            IICAPSettings settings = factory.CreateSettings();
            settings.Server = pArgs[1];
            // A port that is not a number throws FormatException and ends the program.
            settings.Port = int.Parse(pArgs[2]);
            settings.Path = pArgs[3];
            IICAPClient client = factory.CreateClient();

            Print("CheckFile (" + settings.Method + ")", client.CheckFile(pArgs[0], settings));
            Print("Reqmod", client.Reqmod(pArgs[0], settings));
            Print("Respmod", client.Respmod(pArgs[0], settings));
            client.SetConfigurationProfile("example", settings);
            Print("Reqmod (profile \"example\")", client.Reqmod(pArgs[0], "example"));
            return 0;
        }

        private static void Print(string pCall, IICAPResponse pResponse)
        {
            Console.WriteLine("{0}: {1}; {2}; ISTag {3}", pCall, pResponse.IsViolation ? "violation" : "clean",
                pResponse.ICAPResponseLine, pResponse.ISTag);
        }
    }
}
