// Stand-in for the application server: each session works on one company's SQLite file,
// <company>.db in the data folder (knmplano.db until AsignaEmpresa), and every answer is computed
// from the call's input and that file. Values cross the wire flat: rows are flattened row by row,
// and data packets are UTF-8 text, a line a row and a tab between values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using KNmPlanoBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPlanoWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKNmPlanoWCF, IDisposable
    {
        public static string Folder = ".";
        private SqliteConnection db = Open("knmplano");

        /// <summary>Mono's ServiceHost leaves its sessions open when it closes: this one ends with its host.</summary>
        public Service()
        {
            var session = OperationContext.Current.Channel;
            OperationContext.Current.Host.Closing += delegate { session.Abort(); };
        }

        private static SqliteConnection Open(string company)
        {
            var connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, company + ".db"));
            connection.Open();
            return connection;
        }

        public void Dispose()
        {
            db.Dispose();
        }

        /// <summary>Runs sql with values bound to @p1, @p2…: the rows read (at most max when max > 0), or [rows changed] when it reads none.</summary>
        private List<object[]> Rows(string sql, object[] values, int max = 0)
        {
            using (var command = new SqliteCommand(sql, db))
            {
                for (int i = 0; values != null && i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + (i + 1), values[i]);
                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<object[]>();
                    if (reader.FieldCount == 0)
                        rows.Add(new object[] { reader.RecordsAffected });
                    while ((max <= 0 || rows.Count < max) && reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return rows;
                }
            }
        }

        private int Flat(string sql, object[] values, out object[] data, out string error)
        {
            try
            {
                data = Rows(sql, values).SelectMany(r => r).ToArray();
                error = "";
                return 0;
            }
            catch (SqliteException e)
            {
                data = new object[0];
                error = e.Message;
                return 1;
            }
        }

        private static byte[] Packet(IEnumerable<object[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(r => string.Join("\t", r))));
        }

        private object[] Tables()
        {
            return Rows("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null).Select(r => r[0]).ToArray();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            bool valid = pDataIN.Length > 1 && !string.IsNullOrEmpty(pDataIN[0] as string) && !string.IsNullOrEmpty(pDataIN[1] as string);
            pDataOUT = valid ? new[] { pDataIN[0] } : new object[0];
            pStError = valid ? "" : "Usuario o clave vacíos";
            return valid ? 0 : 1;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            db.Dispose();
            db = Open((string)pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Rows("CREATE TABLE IF NOT EXISTS SALIDAS (codigo TEXT, fecha TEXT)", null);
            Rows("INSERT INTO SALIDAS VALUES (@p1, @p2)", new object[] { pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Path.Combine(Folder, pArrPrograma[0] + ".app"), pStParams };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Flat((string)pDataIN[0], pDataIN.Skip(1).ToArray(), out pDataOUT, out pStError);
        }

        public int ListarTablasDB(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            pDataOut = Tables();
            pStError = "";
            return 0;
        }

        public int ListarCampos(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            string condition = pDataIn.Length > 2 ? pDataIn[2] as string : null;
            string sql = "SELECT " + pDataIn[0] + " FROM " + pDataIn[1] + (string.IsNullOrEmpty(condition) ? "" : " WHERE " + condition);
            return Flat(sql, null, out pDataOut, out pStError);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Tables());
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            var rows = Rows(string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText, Params, Count);
            RecsOut = rows.Count;
            return Packet(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string firstError = null;
            ErrorCount = 0;
            foreach (var line in Encoding.UTF8.GetString((byte[])Delta).Split('\n').Where(l => l != ""))
            {
                string[] values = line.Split('\t');
                try
                {
                    Rows("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + (i + 1))) + ")", values);
                }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    firstError = firstError ?? e.Message;
                }
            }
            return firstError;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            using (var reader = new SqliteCommand("SELECT * FROM " + ProviderName + " LIMIT 0", db).ExecuteReader())
                return string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Packet(Rows("SELECT * FROM " + ProviderName + " WHERE rowid = @p1", new[] { Row }));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return string.Join(",", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Rows(CommandText, Params == null ? null : new[] { Params });
        }
    }
}
