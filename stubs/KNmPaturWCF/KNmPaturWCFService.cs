// Stand-in for the application server behind IKNmPaturWCF, which can't be had here. It answers
// from what it receives and from one in-memory SQLite database for the process: the providers
// are the database's tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmPaturBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmPaturWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmPaturWCFService : IKNmPaturWCF
    {
        private static readonly SqliteConnection db = OpenDatabase();
        private static string user, password;
        private bool loggedIn;

        /// <summary>
        /// Hosts the service at net.tcp://127.0.0.1:{port}/IKNmPaturWCF; ProgramLogin accepts user
        /// and password.
        /// </summary>
        public static ServiceHost Start(int port, string serviceUser, string servicePassword)
        {
            user = serviceUser;
            password = servicePassword;
            ServiceHost host = new ServiceHost(typeof(KNmPaturWCFService));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmPaturWCF), new NetTcpBinding(SecurityMode.None),
                string.Format("net.tcp://127.0.0.1:{0}/IKNmPaturWCF", port));
            KnownTypesOperationBehavior.ApplyTo(endpoint);
            host.Open();
            return host;
        }

        private static SqliteConnection OpenDatabase()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        private void CheckLogin()
        {
            if (!loggedIn)
            {
                throw new FaultException("ProgramLogin has not been called on this session");
            }
        }

        private static string Table(string name)
        {
            return "\"" + (name ?? "").Replace("\"", "\"\"") + "\"";
        }

        private static object[] Values(object value)
        {
            if (value == null)
            {
                return new object[0];
            }
            return value as object[] ?? new object[] { value };
        }

        /// <summary>
        /// Runs sql with values bound in order to its parameters and returns the rows it reads,
        /// each an object[], SQL NULL as null. names receives the column names.
        /// </summary>
        private static object[] Query(string sql, IEnumerable<object> values, List<string> names = null)
        {
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                    }
                    List<object> rows = new List<object>();
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        for (int i = 0; names != null && i < reader.FieldCount; i++)
                        {
                            names.Add(reader.GetName(i));
                        }
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                    }
                    return rows.ToArray();
                }
            }
        }

        /// <summary>
        /// Query for the providers' calls: an SQL error becomes a FaultException with SQLite's message.
        /// </summary>
        private static object[] ProviderQuery(string sql, IEnumerable<object> values, List<string> names = null)
        {
            try
            {
                return Query(sql, values, names);
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        private static object[] ColumnNames(string ProviderName)
        {
            List<string> names = new List<string>();
            ProviderQuery("SELECT * FROM " + Table(ProviderName) + " LIMIT 0", new object[0], names);
            return names.ToArray<object>();
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            ErrorCount = 0;
            List<object> failed = new List<object>();
            foreach (object[] row in Values(Delta).Cast<object[]>())
            {
                try
                {
                    Query("INSERT INTO " + Table(ProviderName) + " VALUES (" + string.Join(", ", row.Select(v => "?")) + ")", row);
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                    failed.Add(row);
                }
            }
            return ErrorCount == 0 ? null : failed.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            CheckLogin();
            object[] rows = string.IsNullOrEmpty(CommandText)
                ? ProviderQuery("SELECT * FROM " + Table(ProviderName), new object[0])
                : ProviderQuery(CommandText, Params ?? new object[0]);
            if (Count >= 0)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", new object[0])
                .Select(row => ((object[])row)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            CheckLogin();
            return ColumnNames(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            object[] columns = ColumnNames(ProviderName);
            return ProviderQuery("SELECT * FROM " + Table(ProviderName) + " WHERE " + Table((string)columns[0]) + " = ?", new[] { Row });
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            ProviderQuery(CommandText, Values(Params));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = pDataIN != null && pDataIN.Length == 2 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password);
            pDataOUT = loggedIn ? new object[] { user } : new object[0];
            pStError = loggedIn ? "" : "Usuario o clave incorrectos";
            return loggedIn ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            Console.WriteLine("ActualizarSalidas: {0}", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            Console.WriteLine("AsignaEmpresa: {0}", string.Join(", ", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1));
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

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            CheckLogin();
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }

        public int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Procesar(pDataIn, out pDataOut, out pStError);
        }
    }
}
