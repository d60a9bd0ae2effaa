using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KNmFsapsBD.Tests
{
    /// <summary>Hosts the stand-in application server for one test class.</summary>
    public class ServerHost : IDisposable
    {
        /// <summary>
        /// ReconnectTests closes and reopens its own host on port 8532, and xUnit may run the two
        /// classes at the same time, so sharing one port would drop these sessions.
        /// </summary>
        public const string Address = "net.tcp://localhost:8531/";
        /// <summary>
        /// The host opens when xUnit builds the fixture, before the class's first test runs.
        /// </summary>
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
            // The user is always "ana", and tests compare the user the server returns against that
            // name.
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

        /// <summary>Runs sql through EjecutarSQL and returns its rows; the call must succeed.</summary>
        public static object[] Sql(KNmFsaps server, string sql)
        {
            object rows;
            string error;
            // A failing statement fails the test right at this call instead of yielding an empty
            // array.
            Assert.Equal(0, server.EjecutarSQL(new object[] { sql }, out rows, out error));
            return (object[])rows;
        }
    }

    public class KNmFsapsTests : IClassFixture<ServerHost>, IDisposable
    {
        /// <summary>
        /// Runs once per test, because xUnit builds a new instance for each test.
        /// </summary>
        readonly KNmFsaps server = ServerHost.Connect(ServerHost.Address);

        /// <summary>Ends the session: Mono's host serves ten at a time.</summary>
        public void Dispose()
        {
            server.Dispose();
        }

        static DataTable Read(object packet)
        {
            var table = new DataTable();
            table.ReadXml(new MemoryStream((byte[])packet));
            return table;
        }

        /// <summary>
        /// Builds a delta for AS_ApplyUpdates with column a as long and b as string. It is internal
        /// so ReconnectTests can reuse it.
        /// </summary>
        internal static byte[] Packet(string name, params object[][] rows)
        {
            var table = new DataTable(name);
            table.Columns.Add("a", typeof(long));
            table.Columns.Add("b", typeof(string));
            foreach (object[] row in rows)
                table.Rows.Add(row);
            var writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return System.Text.Encoding.UTF8.GetBytes(writer.ToString());
        }

        [Fact]
        public void ProgramLoginKeepsTheUserAndRefusesAnEmptyPassword()
        {
            int login;
            object dataOut;
            string error;
            // Each Connect opens a session beside the fixture's one; using ends it before the next
            // Connect.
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

        [Fact]
        public void EjecutarSQLReturnsRowsOrTheSQLiteError()
        {
            ServerHost.Sql(server, "CREATE TABLE t_sql(a, b)");
            ServerHost.Sql(server, "INSERT INTO t_sql VALUES (1, 'x')");
            ServerHost.Sql(server, "INSERT INTO t_sql VALUES (2, 'y')");
            object rows;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT a, b FROM t_sql ORDER BY a" }, out rows, out error));
            Assert.Equal("", error);
            // Each row comes back as one string with its values joined by '|', so the row (1, 'x')
            // gives "1|x".
            Assert.Equal(new object[] { "1|x", "2|y" }, rows);
            // The SqliteException message comes back as the error, with code 1 and an empty rows
            // array.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT nada FROM t_sql" }, out rows, out error));
            Assert.Contains("no such column: nada", error);
            Assert.Empty((object[])rows);
        }

        [Fact]
        public void GenericAnswersWithUserCompanyAndItems()
        {
            // The company is kept per session. Generic puts user and company ahead of the items
            // and returns the number of items.
            server.AsignaEmpresa(new object[] { "EMP1" });
            object dataOut;
            Assert.Equal(2, server.Generic(new object[] { "x", 5 }, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP1", "x", 5 }, dataOut);
            // Only one item comes back, and it is "". So the test expects KNmFsaps to send
            // DBNull.Value as one empty string.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "ana", "EMP1", "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheProgramWithTheUser()
        {
            server.ActualizarSalidas("PRG_SAL");
            Assert.Equal(new object[] { "ana" }, ServerHost.Sql(server, "SELECT usuario FROM salidas WHERE programa = 'PRG_SAL'"));
        }

        [Fact]
        public void BuscarPathProgramaArregloFindsKnownPaths()
        {
            ServerHost.Sql(server, "INSERT INTO programas VALUES ('PRG_PATH', 'bin/prg.exe')");
            object paths;
            server.BuscarPathProgramaArreglo(new object[] { "PRG_PATH", "PRG_NONE" }, "", "", "ana", out paths);
            Assert.Equal(new object[] { "bin/prg.exe", "" }, paths);
        }

        [Fact]
        public void GenerarRMTGivesGrowingIds()
        {
            // rmt.id is INTEGER PRIMARY KEY and is read back with last_insert_rowid, so each
            // insert from any session gets a higher id.
            int first = server.GenerarRMT(new object[] { "a", 1 });
            Assert.True(server.GenerarRMT(new object[] { "b" }) > first);
        }

        [Fact]
        public void AS_ExecuteThenAS_GetRecords()
        {
            object parameters = null, owner = null;
            server.AS_Execute("t_rec", "CREATE TABLE t_rec(a, b)", ref parameters, ref owner);
            server.AS_Execute("t_rec", "INSERT INTO t_rec VALUES (1, 'x'), (2, 'y')", ref parameters, ref owner);
            // OwnerData takes the ExecuteNonQuery count, which is 2 for the two-row insert.
            Assert.Equal(2, owner);
            int recs;
            parameters = DBNull.Value;
            DataTable table = Read(server.AS_GetRecords("t_rec", -1, out recs, 0, null, ref parameters, ref owner));
            Assert.Equal(2, recs);
            Assert.Equal("", parameters);
            Assert.Equal("y", table.Rows[1]["b"]);
            // Count 1 removes rows from index 1 onward, which leaves only the first row.
            Assert.Single(Read(server.AS_GetRecords("t_rec", 1, out recs, 0, "SELECT * FROM t_rec", ref parameters, ref owner)).Rows);
            Assert.Equal(1, recs);
        }

        [Fact]
        public void AS_ApplyUpdatesInsertsTheRowsAndCountsFailures()
        {
            object parameters = null, owner = null;
            server.AS_Execute("t_upd", "CREATE TABLE t_upd(a PRIMARY KEY, b)", ref parameters, ref owner);
            int errors;
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("t_upd", Packet("t_upd", new object[] { 1L, "x" }, new object[] { 2L, "y" }), 0, out errors, ref owner));
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { "1|x", "2|y" }, ServerHost.Sql(server, "SELECT a, b FROM t_upd ORDER BY a"));
            // Here a = 1 breaks the primary key, but each row runs as its own insert, so row 3
            // still goes in and ErrorCount is 1.
            Assert.Contains("constraint", (string)server.AS_ApplyUpdates("t_upd", Packet("t_upd", new object[] { 1L, "z" }, new object[] { 3L, "w" }), 0, out errors, ref owner));
            Assert.Equal(1, errors);
        }

        [Fact]
        public void AS_GetProviderNamesAndAS_GetParamsNameTheTableAndColumns()
        {
            ServerHost.Sql(server, "CREATE TABLE t_par(codigo, nombre)");
            object owner = null;
            Assert.Contains("t_par", ((string)server.AS_GetProviderNames()).Split(','));
            // AS_GetParams loads the table cut to 0 rows and joins only its column names with
            // commas.
            Assert.Equal("codigo,nombre", server.AS_GetParams("t_par", ref owner));
        }

        [Fact]
        public void AS_RowRequestAndAS_DataRequest()
        {
            ServerHost.Sql(server, "CREATE TABLE t_row(nombre)");
            ServerHost.Sql(server, "INSERT INTO t_row VALUES ('uno'), ('dos')");
            object owner = null;
            // On a fresh table, 'uno' gets rowid 1 and 'dos' gets rowid 2, so rowid 2L selects
            // "dos".
            DataTable row = Read(server.AS_RowRequest("t_row", 2L, 0, ref owner));
            Assert.Equal("dos", ((DataRow)Assert.Single(row.Rows))["nombre"]);
            // SQLite returns count(*) as an integer, which Mono.Data.Sqlite gives as a long, hence
            // 2L.
            Assert.Equal(2L, server.AS_DataRequest("t_row", new object[] { "SELECT count(*) FROM t_row" }));
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // The class's Dispose runs again after this test, so a second Dispose on the same
            // object must not throw.
            server.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => server.Generic(new object[] { "x" }, out dataOut));
        }

        [Fact]
        public void ServerFaultsKeepTheirTextAndLocalFailuresTheirType()
        {
            object parameters = null, owner = null;
            // The service sets IncludeExceptionDetailInFaults, so the SqliteException text travels
            // in the fault. The test expects it inside a COMException.
            var fault = Assert.Throws<COMException>(() => server.AS_Execute("t_none", "DELETE FROM t_none", ref parameters, ref owner));
            Assert.StartsWith("SQLite error", fault.Message);
            Assert.Contains("no such table: t_none", fault.Message);
            // A string goes where an array is expected. The test expects that local failure as a
            // COMException whose message starts with the .NET exception type.
            var local = Assert.Throws<COMException>(() => server.GenerarRMT("no array"));
            Assert.StartsWith("System.InvalidCastException", local.Message);
        }
    }
}
