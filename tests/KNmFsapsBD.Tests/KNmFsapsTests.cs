using System;
using System.ServiceModel;
using Xunit;

namespace KNmFsapsBD.Tests
{
    /// <summary>Hosts the stand-in application server for one test class.</summary>
    public class ServerHost : IDisposable
    {
        public const string Address = "net.tcp://localhost:8531/";
        readonly ServiceHost host = KNmFsapsServer.Program.Open(Address);

        public void Dispose()
        {
            host.Close();
        }

        /// <summary>A KNmFsaps as the COM client sets it up: Set_Appserver, then ProgramLogin.</summary>
        public static KNmFsaps Connect(string address, string password, out int login, out object dataOut, out string error)
        {
            var server = new KNmFsaps();
            server.Set_Appserver(address, "KNmFsapsWCF");
            login = server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
            return server;
        }

        public static KNmFsaps Connect(string address, string password = "secreto")
        {
            int login;
            object dataOut;
            string error;
            return Connect(address, password, out login, out dataOut, out error);
        }
    }

    public class KNmFsapsTests : IClassFixture<ServerHost>
    {
        [Fact]
        public void ProgramLoginKeepsTheUserAndRefusesAnEmptyPassword()
        {
            int login;
            object dataOut;
            string error;
            using (ServerHost.Connect(ServerHost.Address, "secreto", out login, out dataOut, out error))
            {
                Assert.Equal(0, login);
                Assert.Equal("", error);
                Assert.Equal("ana", ((object[])dataOut)[0]);
            }
            using (ServerHost.Connect(ServerHost.Address, "", out login, out dataOut, out error))
            {
                Assert.Equal(1, login);
                Assert.NotEmpty(error);
            }
        }
    }
}
