/*
 * Runs each KNmRcctu call against a KNmRcctuWCF service hosted in-process on a loopback port. It
 * checks both what the client hands back and, through KNmRcctuWCF.Calls, the arguments the service
 * received. xUnit builds a new instance for each test, so every test gets its own host, its own
 * port and a logged-in client, and Dispose closes them. KNmRcctuWCF.Calls and the service's
 * providers are static, so they outlive each host. For that reason, tests read only the newest
 * matching call or count the change in calls, and each test stores rows under its own provider
 * name. Restart and WhileServerWaits break or stall the service in the middle of a test to
 * exercise reconnection and timeouts.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using KNmRcctuBD;
using KNmRcctuServer;
using Xunit;

namespace KNmRcctuBD.Tests
{
    /// <summary>Drives KNmRcctu as its COM client does, against the stand-in server on a free loopback port.</summary>
    public class KNmRcctuTests : IDisposable
    {
        /// <summary>
        /// Chosen once in the constructor and reused by Restart, so a reopened host listens where
        /// the client already points.
        /// </summary>
        readonly int port;
        ServiceHost host;
        readonly KNmRcctu server = new KNmRcctu();
        /// <summary>
        /// Passed by ref to every provider call; it starts null and no test inspects it.
        /// </summary>
        object ownerData;

        public KNmRcctuTests()
        {
            // Port 0 lets the OS pick a free loopback port; the listener is stopped right away so
            // the host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = Program.Open(port);
            server.Set_Appserver("localhost:" + port, "KNmRcctuWCF");
            object dataOut;
            string error;
            // Every test starts logged in as "ana"; the reconnect test expects this same login
            // data to be sent again.
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana" }, out dataOut, out error));
        }

        public void Dispose()
        {
            server.Dispose();
            host.Close();
        }

        /// <summary>
        /// Returns the argument list of the newest recorded call with that name, under the same
        /// lock that Record takes; Last throws InvalidOperationException if no such call was
        /// recorded.
        /// </summary>
        static object[] LastCall(string operation)
        {
            lock (KNmRcctuWCF.Calls)
                return KNmRcctuWCF.Calls.Last(call => call.Item1 == operation).Item2;
        }

        object[] GetRecords(string provider, ref object parameters)
        {
            int recsOut;
            // The service returns every row when Count is below zero, so -1 fetches the whole
            // provider, and recsOut must equal the array length.
            var rows = (object[])server.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(rows.Length, recsOut);
            return rows;
        }

        void Save(string provider, object[] rows)
        {
            int errorCount;
            // The service returns null, so this expects the client to hand that back as
            // DBNull.Value, with no errors counted.
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates(provider, rows, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void ProgramLogin_ReturnsServerAnswer_AndOneWithErrorTextForEmptyUser()
        {
            object dataOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "luis" }, out dataOut, out error));
            Assert.Equal("luis", ((object[])dataOut)[0]);
            Assert.IsType<DateTime>(((object[])dataOut)[1]);

            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Debe indicar el usuario", error);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords_ReturnsRows_AndSendsParamsAsArray()
        {
            Save("Clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } });

            object parameters = 7;
            var rows = GetRecords("Clientes", ref parameters);
            Assert.Equal(new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, rows);
            // Index 4 of the recorded arguments is Params, after ProviderName, Count, Options and
            // CommandText: the scalar 7 must arrive wrapped as {7}, and the ref value must come
            // back to the caller as an empty string.
            Assert.Equal(new object[] { 7 }, LastCall("AS_GetRecords")[4]);
            Assert.Equal("", parameters);

            // DBNull.Value is expected to go out as the one-element array {""}.
            parameters = DBNull.Value;
            GetRecords("Clientes", ref parameters);
            Assert.Equal(new object[] { "" }, LastCall("AS_GetRecords")[4]);
        }

        [Fact]
        public void ProviderCalls_ListNames_KeepParams_AndEchoDataAndRow()
        {
            Save("Pedidos", new object[] { new object[] { 1 } });
            // The names arrive as one comma-joined string, so they are split before the check;
            // providers saved by other tests may be listed too.
            Assert.Contains("Pedidos", ((string)server.AS_GetProviderNames()).Split(','));

            object parameters = new object[] { 3, "x" };
            server.AS_Execute("Pedidos", "update pedidos", ref parameters, ref ownerData);
            // AS_Execute stores the params on the provider, and AS_GetParams returns them
            // unchanged.
            Assert.Equal(new object[] { 3, "x" }, server.AS_GetParams("Pedidos", ref ownerData));

            // The service echoes Data, so this shows that DBNull.Value was sent as {""}.
            Assert.Equal(new object[] { "" }, server.AS_DataRequest("Pedidos", DBNull.Value));
            Assert.Equal(new object[] { 5, "y" }, server.AS_RowRequest("Pedidos", new object[] { 5, "y" }, 0, ref ownerData));
        }

        [Fact]
        public void Generic_ReturnsServerAnswer_AndSendsDBNullAsEmptyString()
        {
            object dataOut;
            Assert.Equal(2, server.Generic(new object[] { 1, "a" }, out dataOut));
            Assert.Equal(new object[] { 1, "a" }, dataOut);
            // DBNull.Value again goes out as {""}, which has one element, so the service's length
            // answer is 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer()
        {
            server.ActualizarSalidas("NM001");
            Assert.Equal(new object[] { "NM001" }, LastCall("ActualizarSalidas"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOneEntryPerProgram()
        {
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "-p", "A", "ana", out dataOut);
            // The service joins each program with the params string, so "NM001" and "-p" give
            // "NM001 -p".
            Assert.Equal(new object[] { "NM001 -p", "NM002 -p" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerAnswer()
        {
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesServer()
        {
            server.AsignaEmpresa(new object[] { "E01" });
            // Record stores the input array as a single argument, so element 0 is the whole array.
            Assert.Equal(new object[] { "E01" }, LastCall("AsignaEmpresa")[0]);
        }

        [Fact]
        public void EjecutarSQL_ReturnsData_OrOneWithErrorText()
        {
            object dataOut;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Debe indicar la sentencia SQL", error);
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            // The class's Dispose disposes the client a second time after this test.
            server.Dispose();
            object dataOut;
            Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut));
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMException()
        {
            object parameters = DBNull.Value;
            // An unknown provider makes the service throw a FaultException, and its text is
            // expected inside the COMException message.
            var e = Assert.Throws<COMException>(() => GetRecords("Nadie", ref parameters));
            Assert.Contains("Proveedor desconocido: Nadie", e.Message);
        }

        [Fact]
        public void LostConnection_RetriedAfterLoginByGetRecords_NotByGeneric()
        {
            // The rows survive Restart because the service keeps its providers in a static field.
            Save("Empleados", new object[] { new object[] { 1 } });
            object dataOut;

            // Closing and reopening the host breaks the session the client holds open on that
            // port.
            Restart();
            int logins = KNmRcctuWCF.Calls.Count(call => call.Item1 == "ProgramLogin");
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1 } }, GetRecords("Empleados", ref parameters));
            // GetRecords must succeed after exactly one new ProgramLogin that resends the
            // constructor's {"ana"}, so the client logs in again and retries.
            Assert.Equal(logins + 1, KNmRcctuWCF.Calls.Count(call => call.Item1 == "ProgramLogin"));
            Assert.Equal(new object[] { "ana" }, LastCall("ProgramLogin")[0]);

            Restart();
            // Generic is not retried: the broken session reaches the caller as a COMException with
            // this text.
            var e = Assert.Throws<COMException>(() => server.Generic(new object[] { 1 }, out dataOut));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        void Restart()
        {
            // The port is the same, so the client's configured address reaches the new host.
            host.Close();
            host = Program.Open(port);
        }

        [Fact]
        public void TimeoutAfterServerRan_ApplyUpdatesAndEjecutarSQL_NotSentAgain()
        {
            // The service stores the row only after the client has timed out; GetRecords then
            // finds exactly one row, so the update was not sent a second time.
            var e = Assert.Throws<COMException>(() => WhileServerWaits(() => Save("Facturas", new object[] { new object[] { 1 } })));
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
            object parameters = DBNull.Value;
            Assert.Equal(new object[] { new object[] { 1 } }, GetRecords("Facturas", ref parameters));

            object dataOut;
            string error;
            int runs = KNmRcctuWCF.Calls.Count(call => call.Item1 == "EjecutarSQL");
            Assert.Throws<COMException>(() => WhileServerWaits(() => server.EjecutarSQL(new object[] { "insert 1" }, out dataOut, out error)));
            // EjecutarSQL likewise must have reached the service once, not twice.
            Assert.Equal(runs + 1, KNmRcctuWCF.Calls.Count(call => call.Item1 == "EjecutarSQL"));
        }

        /// <summary>
        /// Runs the call with a short timeout while the stand-in is held (its call log is locked), so
        /// the call times out and the server goes on with it afterwards.
        /// </summary>
        void WhileServerWaits(Action call)
        {
            // Reads KNmRcctu's private field com by reflection to shorten that channel's
            // OperationTimeout; the 500 ms timeout stays in force for later calls in the same
            // test.
            var channel = (IContextChannel)typeof(KNmRcctu).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            channel.OperationTimeout = TimeSpan.FromMilliseconds(500);
            Task task;
            // Record locks Calls, so the service thread blocks there before doing any work; the
            // 500 ms timeout fires within the 1500 ms sleep, and once the lock is released the
            // service finishes the call.
            lock (KNmRcctuWCF.Calls)
            {
                task = Task.Run(call);
                Thread.Sleep(1500);
            }
            // GetResult rethrows the call's own exception rather than an AggregateException, so
            // Assert.Throws<COMException> sees it.
            task.GetAwaiter().GetResult();
        }

        [Fact]
        public void NonArrayInput_GivesCOMException()
        {
            object dataOut;
            string error;
            // A string where an object[] is expected must fail as a COMException.
            Assert.Throws<COMException>(() => server.ProgramLogin("ana", out dataOut, out error));
            Assert.Throws<COMException>(() => server.EjecutarSQL("select 1", out dataOut, out error));
        }
    }
}
