using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmFsapsBD.Tests
{
    /// <summary>
    /// Drops the channel by closing the stand-in's host and opening it again, as an idle timeout
    /// on the application server does.
    /// </summary>
    public class ReconnectTests : IDisposable
    {
        const string Address = "net.tcp://localhost:8532/";
        /// <summary>
        /// xUnit builds a new instance per test and runs one class's tests one after another, so
        /// the port is free again once Dispose closes the previous host.
        /// </summary>
        ServiceHost host = KNmFsapsServer.Program.Open(Address);

        public void Dispose()
        {
            host.Close();
        }

        void Restart()
        {
            host.Close();
            host = KNmFsapsServer.Program.Open(Address);
        }

        /// <summary>A logged-in KNmFsaps whose channel the server has since dropped.</summary>
        KNmFsaps Dropped(string password = "secreto")
        {
            var server = ServerHost.Connect(Address, password);
            Restart();
            return server;
        }

        /// <summary>Gives the current channel of server a timeout shorter than an insert into t_lento.</summary>
        static KNmFsaps Impatient(KNmFsaps server)
        {
            // Reads the private field com by reflection; the channel stored there is cast to
            // IContextChannel to reach its OperationTimeout.
            var channel = typeof(KNmFsaps).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
            return server;
        }

        [Fact]
        public void ChangesThatTimedOutAreNotSentAgain()
        {
            var server = ServerHost.Connect(Address);
            // t_n holds 400 rows, and the trigger joins it three times for each inserted row. That
            // is 64,000,000 combinations, so one insert outlasts the one-second timeout.
            ServerHost.Sql(server, "CREATE TABLE t_lento(a, b); CREATE TABLE t_n AS WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 400) SELECT x FROM c; " +
                "CREATE TRIGGER t_lento_i AFTER INSERT ON t_lento BEGIN SELECT max(a.x + b.x + c.x) FROM t_n a, t_n b, t_n c; END");
            object rows, owner = null;
            string error;
            Assert.Throws<COMException>(() => Impatient(server).EjecutarSQL(new object[] { "INSERT INTO t_lento VALUES (1, 'sql')" }, out rows, out error));
            Assert.Equal(new object[] { "1" }, ServerHost.Sql(server, "SELECT count(*) FROM t_lento"));
            int errors;
            // Impatient runs again because it only changes the channel that KNmFsaps holds at that
            // moment.
            Assert.Throws<COMException>(() => Impatient(server).AS_ApplyUpdates("t_lento", KNmFsapsTests.Packet("t_lento", new object[] { 2L, "delta" }), 0, out errors, ref owner));
            Assert.Equal(new object[] { "2" }, ServerHost.Sql(server, "SELECT count(*) FROM t_lento"));
        }

        [Fact]
        public void EjecutarSQLAndAS_GetRecordsReconnectAndLogInAgain()
        {
            var server = Dropped();
            object rows;
            string error;
            Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error));
            // The first call after the drop fails, but the next one goes through on a new session.
            Assert.Equal(new object[] { "1" }, ServerHost.Sql(server, "SELECT 1"));
            object dataOut;
            server.Generic(new object[] { "x" }, out dataOut);
            Assert.Equal("ana", ((object[])dataOut)[0]);

            // A second restart drops the session that the reconnect just opened.
            Restart();
            int recs;
            object parameters = DBNull.Value, owner = null;
            server.AS_GetRecords("salidas", -1, out recs, 0, "", ref parameters, ref owner);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ExecuteGenericAndProgramLoginDoNotReconnect()
        {
            object parameters = null, owner = null, dataOut;
            // Each Dropped builds a fresh client and restarts the host before the call.
            Assert.Throws<COMException>(() => Dropped().AS_Execute("salidas", "DELETE FROM salidas", ref parameters, ref owner));
            var generic = Assert.Throws<COMException>(() => Dropped().Generic(new object[] { "x" }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", generic.Message);
            string error;
            Assert.Equal(0, Dropped().ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AFailedReplayedLoginReachesTheCaller()
        {
            // The login with an empty password already fails on the first host, so this failing
            // login is the one that gets replayed.
            var server = Dropped("");
            object rows;
            string error;
            var e = Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error));
            // The replayed login's error text becomes the exception message.
            Assert.Equal("Usuario o contraseña vacíos", e.Message);
        }
    }
}
