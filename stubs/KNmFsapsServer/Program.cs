// Stand-in for the application server: hosts KNmFsapsService, the contract's implementation over
// an in-memory SQLite database, at baseAddress + "KNmFsapsWCF" until the process is stopped.
using System;
using System.ServiceModel;
using System.Threading;
using KNmFsapsBD.ServiceReference;

namespace KNmFsapsServer
{
    public static class Program
    {
        public static ServiceHost Open(string baseAddress)
        {
            var host = new ServiceHost(typeof(KNmFsapsService), new Uri(baseAddress));
            host.AddServiceEndpoint(typeof(IKNmFsapsWCF), new NetTcpBinding(SecurityMode.None), "KNmFsapsWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var host = Open(args.Length > 0 ? args[0] : "net.tcp://localhost:8523/");
            Console.WriteLine(host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
