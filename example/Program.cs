// Does what the COM client does: connects, logs in, then calls the library.
using System;
using System.Linq;
using KNmPaturBD;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Formats a value for the console and recurses into nested object[]. For example, { {1,
        /// "Ana"}, {2, "Luis"} } prints as {{1, Ana}, {2, Luis}}. Any other value, null included,
        /// goes through Convert.ToString.
        /// </summary>
        private static string Show(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "{" + string.Join(", ", items.Select(Show)) + "}";
        }

        /// <summary>
        /// Takes four arguments in this order: server, port, user, password. With fewer, the
        /// program throws IndexOutOfRangeException. It returns 1 when the login is refused and 0
        /// otherwise.
        /// </summary>
        public static int Main(string[] args)
        {
            KNmPatur patur = new KNmPatur();
            patur.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            int login = patur.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: {0} {1} {2}", login, Show(dataOut), error);
            if (login != 0)
            {
                patur.Dispose();
                return 1;
            }

            // The result is printed but not checked, so the run goes on when the table already
            // exists, as it does on a second run against the same server process.
            int ret = patur.EjecutarSQL(new object[] { "CREATE TABLE clientes (id INTEGER, nombre TEXT)" }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: {0} {1}", ret, error);
            int errorCount;
            object ownerData = "";
            // MaxErrors is -1. A DBNull result means no row failed, which is why the output tests
            // for it before formatting.
            object result = patur.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, -1, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: errors {0}, result {1}", errorCount, result is DBNull ? "DBNull" : Show(result));
            Console.WriteLine("AS_GetProviderNames: {0}", Show(patur.AS_GetProviderNames()));
            int recsOut;
            object parameters = DBNull.Value;
            // A Count of -1 and a null CommandText ask for every row of the table.
            object records = patur.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: {0} rows {1}", recsOut, Show(records));
            Console.WriteLine("BuscarFechaServidor: {0:yyyy-MM-dd HH:mm:ss}", patur.BuscarFechaServidor());
            patur.Dispose();
            return 0;
        }
    }
}
