// Stand-in for the application server: opens the host of KNmPlanoWCF, the service that answers
// IKNmPlanoWCF. Arguments: port, path and data folder (8733, KNmPlanoWCF, the current folder).
using System;
using System.ServiceModel;
using System.Threading;
using KNmPlanoBD.ServiceReference;

namespace KNmPlanoWCF
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? int.Parse(args[0]) : 8733, args.Length > 1 ? args[1] : "KNmPlanoWCF", args.Length > 2 ? args[2] : ".");
            Console.WriteLine("Listening on port " + (args.Length > 0 ? args[0] : "8733"));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the service at net.tcp://localhost:{port}/{path}; close the host to stop it.</summary>
        public static ServiceHost Start(int port, string path, string folder)
        {
            Service.Folder = folder;
            var host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmPlanoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/" + path);
            host.Open();
            return host;
        }
    }
}
