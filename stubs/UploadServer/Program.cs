// Stand-in for the upload server that the add-in's MailExpressService (/svc/mailexpress/8.0) and
// VersionCompatibilityService (/svc/version) clients talk to. See README.md, "Stand-ins".
//   mono UploadServer.exe <port> <user> <password> <folder> [accepted client version ...]
// It listens on https://+:<port>/ until it is killed; the accepted versions default to 8.0.
namespace UploadServer
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;

    internal static class Program
    {
        private const string POLICY_FILE_NAME = "policy.xml";

        private static int Main(string[] pArgs)
        {
            int port;

            if (pArgs.Length < 4 || !int.TryParse(pArgs[0], out port))
            {
                Console.Error.WriteLine("usage: UploadServer.exe <port> <user> <password> <folder> [accepted client version ...]");
                return 2;
            }

            string[] acceptedVersions = pArgs.Length > 4 ? pArgs.Skip(4).ToArray() : new[] { "8.0" };
            string policyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, POLICY_FILE_NAME);
            var service = new UploadService(pArgs[3], policyPath, acceptedVersions);

            using (var host = new SoapHost(port, pArgs[1], pArgs[2], service))
            {
                host.Start();
                Console.WriteLine("listening on https://localhost:{0}/", port);
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
