/*
 * Exercises KNmPatur's failure paths against a StandIn server: refused logins, server and SQLite
 * faults reaching the caller as COMException, how DBNull and null arguments are sent, and how
 * calls behave when the server stops or restarts. Most tests use the class fixture's shared
 * server. The restart and stop tests host their own StandIn on a fresh port, so stopping it leaves
 * the shared one running for the other tests.
 */
using System;
using System.Runtime.InteropServices;
using KNmPaturBD;
using Xunit;

namespace KNmPaturBD.Tests
{
    /// <summary>
    /// The refusals, faults, conversions and transport failures that KNmPatur's calls rest on.
    /// </summary>
    public class ErrorPathTests : IClassFixture<StandIn>
    {
        private readonly StandIn server;
        private object ownerData = "";

        public ErrorPathTests(StandIn server)
        {
            this.server = server;
        }

        [Fact]
        public void ProgramLoginWithWrongPasswordReturnsOne()
        {
            using (KNmPatur patur = server.Open())
            {
                object dataOut;
                string error;
                // The password "mala" differs from StandIn.Password. The service refuses any pair
                // that does not match both values, and answers 1 with its fixed message.
                Assert.Equal(1, patur.ProgramLogin(new object[] { StandIn.User, "mala" }, out dataOut, out error));
                Assert.Equal("Usuario o clave incorrectos", error);
            }
        }

        [Fact]
        public void ServerErrorsReachTheCaller()
        {
            // Open skips ProgramLogin, so this session is not logged in. The service's CheckLogin
            // raises a FaultException, which is expected to reach the caller as a COMException
            // that still carries its text.
            using (KNmPatur patur = server.Open())
            {
                object dataOut;
                Assert.Contains("ProgramLogin has not been called", Assert.Throws<COMException>(() => patur.Generic(new object[0], out dataOut)).Message);
            }
            // Connect logs in, so the faults here come from SQLite. An empty CommandText selects
            // from the named table, which does not exist. A non-empty one is run as given,
            // ignoring the provider name, and fails to parse.
            using (KNmPatur patur = server.Connect())
            {
                int recsOut;
                object parameters = DBNull.Value;
                Assert.Contains("no such table", Assert.Throws<COMException>(() => patur.AS_GetRecords("no_existe", -1, out recsOut, 0, "", ref parameters, ref ownerData)).Message);
                Assert.Contains("syntax error", Assert.Throws<COMException>(() => patur.AS_GetRecords("x", -1, out recsOut, 0, "SELEC 1", ref parameters, ref ownerData)).Message);
                object dataOut;
                string error;
                // Unlike the AS_ calls, EjecutarSQL catches the SQLite error on the server and
                // reports it as 1 plus the message instead of throwing.
                Assert.Equal(1, patur.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
                Assert.Contains("syntax error", error);
            }
        }

        [Fact]
        public void DBNullAndNullAreSentAsEmptyValues()
        {
            using (KNmPatur patur = server.Connect())
            {
                object dataOut;
                string error;
                // The database is static in the service, so every server in the test process
                // shares it, and the table name must be unused elsewhere.
                patur.EjecutarSQL(new object[] { "CREATE TABLE vacios (id INTEGER)" }, out dataOut, out error);
                patur.EjecutarSQL(new object[] { "INSERT INTO vacios VALUES (7)" }, out dataOut, out error);
                int recsOut;
                object parameters = DBNull.Value;
                // INTEGER columns come back as long. The DBNull.Value passed in for parameters is
                // expected back as "".
                Assert.Equal(new object[] { new object[] { 7L } }, patur.AS_GetRecords("vacios", -1, out recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal("", parameters);
                // Both calls echo their input, so {""} shows that the client sends DBNull as a
                // one-element array holding "".
                Assert.Equal(new object[] { "" }, patur.AS_DataRequest("vacios", DBNull.Value));
                Assert.Equal(0, patur.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
                // Any other value that is not an array is expected to fail with
                // InvalidCastException rather than a COMException.
                Assert.Throws<InvalidCastException>(() => patur.AS_DataRequest("vacios", 5));
            }
        }

        [Fact]
        public void ReconnectsAndLogsInAgainAfterTheServerRestarts()
        {
            using (StandIn own = new StandIn())
            using (KNmPatur patur = own.Connect())
            {
                // Abort and a new host on the same Port drop the server session and its login. The
                // calls below still have to succeed, and Progreso itself needs a login.
                own.Stop();
                own.Start();
                int recsOut;
                object parameters = DBNull.Value;
                Assert.Equal(new object[] { new object[] { 1L } }, patur.AS_GetRecords("x", -1, out recsOut, 0, "SELECT 1", ref parameters, ref ownerData));
                object dataOut;
                string error;
                Assert.Equal(0, patur.Progreso(new object[] { 1 }, out dataOut, out error));
            }
        }

        [Fact]
        public void TransportFailuresWithTheServerStopped()
        {
            using (StandIn own = new StandIn())
            using (KNmPatur patur = own.Connect())
            {
                own.Stop();
                object dataOut;
                string error;
                // With nothing listening, Procesar is expected to report the transport failure in
                // error with a return of 0 and dataOut 0, while Generic throws.
                Assert.Equal(0, patur.Procesar(new object[] { 1 }, out dataOut, out error));
                Assert.Equal(0, dataOut);
                Assert.NotEmpty(error);
                Assert.Throws<COMException>(() => patur.Generic(new object[] { 1 }, out dataOut));
            }
        }
    }
}
