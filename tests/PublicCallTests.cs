/*
 * Checks each public call of KNmPatur against the class fixture's StandIn server, one test per
 * call. xUnit builds a new instance for every test, so the constructor gives each test its own
 * logged-in client and Dispose closes it. The in-memory database is static in the service and is
 * shared by every server in the process, so each test creates a table with a name of its own.
 * Expected values follow what the service does with its arguments: it echoes them, returns SQLite
 * rows or writes console lines.
 */
using System;
using System.IO;
using System.Linq;
using KNmPaturBD;
using Xunit;

namespace KNmPaturBD.Tests
{
    /// <summary>
    /// One test a public call of KNmPatur, against the stand-in application server.
    /// </summary>
    public class PublicCallTests : IClassFixture<StandIn>, IDisposable
    {
        private readonly StandIn server;
        private readonly KNmPatur patur;
        /// <summary>
        /// A non-empty value lets AS_GetRecords check that OwnerData comes back unchanged.
        /// </summary>
        private object ownerData = "owner";

        public PublicCallTests(StandIn server)
        {
            this.server = server;
            // Connect asserts that ProgramLogin returned 0, so a refused login fails the test
            // before its own body runs.
            patur = server.Connect();
        }

        public void Dispose()
        {
            patur.Dispose();
        }

        /// <summary>
        /// Creates table name holding (1, 'uno'), (2, 'dos'), (3, 'tres').
        /// </summary>
        private void CreateTable(string name)
        {
            object dataOut;
            string error;
            // Calling this twice with one name fails on CREATE with "already exists", because the
            // database outlives each test.
            Assert.Equal(0, patur.EjecutarSQL(new object[] { "CREATE TABLE " + name + " (id INTEGER, nombre TEXT)" }, out dataOut, out error));
            Assert.Equal(0, patur.EjecutarSQL(new object[] { "INSERT INTO " + name + " VALUES (1, 'uno'), (2, 'dos'), (3, 'tres')" }, out dataOut, out error));
        }

        /// <summary>
        /// This works only because the service runs inside the test process and prints with
        /// Console.WriteLine. The finally restores Console.Out even when the call throws, and since
        /// Console.Out is global, tests running one at a time keeps other output out of the
        /// capture.
        /// </summary>
        private static string CaptureConsole(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            Console.SetOut(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return captured.ToString();
        }

        [Fact]
        public void ConnectAndLogIn()
        {
            using (KNmPatur client = server.Open())
            {
                object dataOut;
                string error;
                // Open does not log in, so this is the first login of the session. On success the
                // service returns the user name in dataOut and "" as the error.
                Assert.Equal(0, client.ProgramLogin(new object[] { StandIn.User, StandIn.Password }, out dataOut, out error));
                Assert.Equal(new object[] { StandIn.User }, dataOut);
                Assert.Equal("", error);
            }
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            CreateTable("proveedores");
            // The names come back joined by commas and include the tables of every other test, so
            // only membership is checked.
            Assert.Contains("proveedores", ((string)patur.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecords()
        {
            CreateTable("registros");
            int recsOut;
            object parameters = 1;
            // The query gives ids 2 and 3, and Count 1 keeps the first, so RecsOut is 1 and the
            // row is (2, "dos"). The single value 1 is bound to the one placeholder. The provider
            // name plays no part because CommandText is given.
            object data = patur.AS_GetRecords("registros", 1, out recsOut, 0, "SELECT id, nombre FROM registros WHERE id > ?", ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { new object[] { 2L, "dos" } }, data);
            Assert.Equal("", parameters);
            Assert.Equal("owner", ownerData);
        }

        [Fact]
        public void AS_ApplyUpdates()
        {
            CreateTable("altas");
            int errorCount;
            // The null in (5, null) is bound as SQL NULL and read back as null. No row fails, so
            // the service returns null, which KNmPatur is expected to hand back as DBNull.Value.
            object result = patur.AS_ApplyUpdates("altas", new object[] { new object[] { 4, "cuatro" }, new object[] { 5, null } }, -1, out errorCount, ref ownerData);
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errorCount);
            object dataOut;
            string error;
            patur.EjecutarSQL(new object[] { "SELECT * FROM altas WHERE id > 3" }, out dataOut, out error);
            Assert.Equal(new object[] { new object[] { 4L, "cuatro" }, new object[] { 5L, null } }, dataOut);
        }

        [Fact]
        public void AS_Execute()
        {
            CreateTable("cambios");
            object parameters = new object[] { "otro", 2 };
            // Parameters bind in order: "otro" to nombre and 2 to id.
            patur.AS_Execute("cambios", "UPDATE cambios SET nombre = ? WHERE id = ?", ref parameters, ref ownerData);
            object dataOut;
            string error;
            patur.EjecutarSQL(new object[] { "SELECT nombre FROM cambios WHERE id = 2" }, out dataOut, out error);
            Assert.Equal(new object[] { new object[] { "otro" } }, dataOut);
        }

        [Fact]
        public void AS_GetParams()
        {
            CreateTable("columnas");
            // The service reads the column names from a SELECT with LIMIT 0, so an empty table
            // would give the same names.
            Assert.Equal(new object[] { "id", "nombre" }, patur.AS_GetParams("columnas", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest()
        {
            CreateTable("filas");
            // The row value is compared with the table's first column, here id, so 3 selects (3,
            // "tres"). RequestType 0 plays no part.
            Assert.Equal(new object[] { new object[] { 3L, "tres" } }, patur.AS_RowRequest("filas", 3, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest()
        {
            object[] data = { 1, "a", new object[] { 2, "b" } };
            // The service returns Data unchanged without touching the table, so this checks that
            // the nested array makes the round trip.
            Assert.Equal(data, patur.AS_DataRequest("filas", data));
        }

        [Fact]
        public void Generic()
        {
            object dataOut;
            Assert.Equal(0, patur.Generic(new object[] { "x", 7 }, out dataOut));
            Assert.Equal(new object[] { "x", 7 }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            // The service runs in this process and answers with DateTime.Now, so a one-minute
            // window either side is enough.
            Assert.InRange(patur.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            Assert.Contains("ActualizarSalidas: PROG01", CaptureConsole(() => patur.ActualizarSalidas("PROG01")));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            object dataOut;
            patur.BuscarPathProgramaArreglo(new object[] { "p1", "p2" }, "par", "tip", "cod", out dataOut);
            Assert.Equal(new object[] { "p1", "p2", "par", "tip", "cod" }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            Assert.Equal(3, patur.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa()
        {
            // string.Join(", ", {10, "Norte"}) gives "10, Norte".
            Assert.Contains("AsignaEmpresa: 10, Norte", CaptureConsole(() => patur.AsignaEmpresa(new object[] { 10, "Norte" })));
        }

        [Fact]
        public void EjecutarSQL()
        {
            CreateTable("consultas");
            object dataOut;
            string error;
            // The first element is the SQL and the rest bind in order: 1 to id and "tres" to
            // nombre. Rows come back in table order, uno then tres.
            Assert.Equal(0, patur.EjecutarSQL(new object[] { "SELECT nombre FROM consultas WHERE id = ? OR nombre = ?", 1, "tres" }, out dataOut, out error));
            Assert.Equal(new object[] { new object[] { "uno" }, new object[] { "tres" } }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Procesar()
        {
            object dataOut;
            string error;
            Assert.Equal(0, patur.Procesar(new object[] { "lote", 1 }, out dataOut, out error));
            Assert.Equal(new object[] { "lote", 1 }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Progreso()
        {
            object dataOut;
            string error;
            // The service answers Progreso through Procesar, which echoes dataIn with 0 and an
            // empty error.
            Assert.Equal(0, patur.Progreso(new object[] { "lote", 50 }, out dataOut, out error));
            Assert.Equal(new object[] { "lote", 50 }, dataOut);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            // After Dispose the call must fail with a COMException naming ObjectDisposedException.
            // The class's Dispose then calls Dispose a second time, which must not throw.
            patur.Dispose();
            Assert.Contains("ObjectDisposedException", Assert.Throws<System.Runtime.InteropServices.COMException>(() => patur.GenerarRMT(new object[0])).Message);
        }
    }
}
