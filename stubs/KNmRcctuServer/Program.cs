// Stand-in for the application server that KNmRcctu calls: hosts IKNmRcctuWCF over net.tcp.
using System;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmRcctuBD.ServiceReference;

namespace KNmRcctuServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Open(port);
            Console.WriteLine("Listening at net.tcp://localhost:" + port + "/KNmRcctuWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Hosts the service at net.tcp://localhost:{port}/KNmRcctuWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KNmRcctuWCF));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmRcctuWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/KNmRcctuWCF");
            KnownTypesBehavior.ApplyTo(endpoint.Contract);
            host.Open();
            return host;
        }
    }
}
