// Stand-in for the application server: the service behind IKNmFsapsWCF. Each session keeps its
// user and company; all sessions share one in-memory SQLite database under a lock.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmFsapsBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmFsapsServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmFsapsService : IKNmFsapsWCF
    {
        static readonly SqliteConnection Db = OpenDatabase();
        string user, company;

        static SqliteConnection OpenDatabase()
        {
            var db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            using (var cmd = new SqliteCommand("CREATE TABLE salidas(programa, usuario, fecha); " +
                "CREATE TABLE programas(codigo, path); CREATE TABLE rmt(id INTEGER PRIMARY KEY, usuario, datos)", db))
                cmd.ExecuteNonQuery();
            return db;
        }

        /// <summary>Runs sql with values bound to @p0, @p1, ... under the database lock.</summary>
        static T Run<T>(string sql, Func<SqliteCommand, T> use, params object[] values)
        {
            lock (Db)
                using (var cmd = new SqliteCommand(sql, Db))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    return use(cmd);
                }
        }

        /// <summary>Each row of the result as one string, its values joined by '|'.</summary>
        static object[] Rows(SqliteCommand cmd)
        {
            var rows = new List<object>();
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount)
                        .Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
            return rows.ToArray();
        }

        /// <summary>The result as a table named name, cut to count rows when count >= 0.</summary>
        static DataTable Table(string name, string sql, int count, params object[] values)
        {
            return Run(sql, cmd =>
            {
                var table = new DataTable(name);
                using (var reader = cmd.ExecuteReader())
                    table.Load(reader);
                while (count >= 0 && table.Rows.Count > count)
                    table.Rows.RemoveAt(count);
                return table;
            }, values);
        }

        /// <summary>A data packet: the table written as XML with its schema, in UTF-8.</summary>
        static byte[] Packet(DataTable table)
        {
            var writer = new StringWriter();
            table.WriteXml(writer, XmlWriteMode.WriteSchema);
            return Encoding.UTF8.GetBytes(writer.ToString());
        }

        static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        static string SelectAll(string provider)
        {
            return "SELECT * FROM " + Quote(provider);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? pDataIN[0] as string : null;
            string password = pDataIN.Length > 1 ? pDataIN[1] as string : null;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o contraseña vacíos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user, OperationContext.Current.SessionId };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { user, company }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Run("INSERT INTO salidas VALUES(@p0, @p1, @p2)", cmd => cmd.ExecuteNonQuery(), pStCodProg, user, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)Convert.ToString(Run("SELECT path FROM programas WHERE codigo = @p0",
                cmd => cmd.ExecuteScalar(), code), CultureInfo.InvariantCulture)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Run("INSERT INTO rmt(usuario, datos) VALUES(@p0, @p1); SELECT last_insert_rowid()",
                cmd => Convert.ToInt32(cmd.ExecuteScalar()), user, string.Join("|", pDataIN));
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0], CultureInfo.InvariantCulture);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Run((string)pDataIN[0], Rows);
                pStError = "";
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var table = Table(ProviderName, string.IsNullOrEmpty(CommandText) ? SelectAll(ProviderName) : CommandText, Count);
            RecsOut = table.Rows.Count;
            return Packet(table);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var delta = new DataTable();
            delta.ReadXml(new MemoryStream((byte[])Delta));
            var columns = delta.Columns.Cast<DataColumn>().ToList();
            string sql = "INSERT INTO " + Quote(ProviderName) + "(" + string.Join(", ", columns.Select(c => Quote(c.ColumnName))) +
                ") VALUES(" + string.Join(", ", columns.Select(c => "@p" + c.Ordinal)) + ")";
            var errors = new List<string>();
            foreach (DataRow row in delta.Rows)
            {
                try
                {
                    Run(sql, cmd => cmd.ExecuteNonQuery(), row.ItemArray);
                }
                catch (SqliteException e)
                {
                    errors.Add(e.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : string.Join("\n", errors);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Run(CommandText, cmd => cmd.ExecuteNonQuery());
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Run("SELECT name FROM sqlite_master WHERE type = 'table'", Rows));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Table(ProviderName, SelectAll(ProviderName), 0).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Packet(Table(ProviderName, SelectAll(ProviderName) + " WHERE rowid = @p0", -1, Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return string.IsNullOrEmpty(Data[0] as string) ? null : Run((string)Data[0], cmd => cmd.ExecuteScalar());
        }
    }
}
