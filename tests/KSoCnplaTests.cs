using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KSoCnplaBD.Tests
{
    /// <summary>
    /// The class fixture makes xUnit create one StandIn for every test here, so all of them share
    /// one server process, its port, its stored records and its printed lines.
    /// </summary>
    public class KSoCnplaTests : IClassFixture<StandIn>
    {
        readonly StandIn server;

        public KSoCnplaTests(StandIn server) { this.server = server; }

        /// <summary>
        /// ProgramLogin's result is ignored, so a client whose login the server rejects (an empty
        /// password gives code 1) is still returned; the lost-session test depends on that.
        /// </summary>
        KSoCnpla Connect(string password = "clave")
        {
            KSoCnpla k = new KSoCnpla();
            k.Set_Appserver("localhost", server.Port);
            k.ProgramLogin(new object[] { "ana", password }, out object data, out string error);
            return k;
        }

        [Fact]
        public void SetAppserverOpensASessionThatStaysLoggedIn()
        {
            KSoCnpla k = Connect();
            Assert.Equal(3, k.GenerarRMT(new object[] { 1, 2, 3 }));
            k.Dispose();
        }

        [Fact]
        public void ProgramLoginReturnsTheServerCodeOrTheConnectionError()
        {
            KSoCnpla k = new KSoCnpla();
            k.Set_Appserver("localhost", server.Port);
            Assert.Equal(1, k.ProgramLogin(new object[] { "ana", "" }, out object data, out string error));
            Assert.Equal("Clave vacia para ana", error);
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, data);

            // A port just freed by FreePort has nothing listening on it, yet the test still
            // expects code 0, with the connection failure reported only through error, whose text
            // names the host.
            k.Set_Appserver("localhost", StandIn.FreePort());
            Assert.Equal(0, k.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Contains("localhost", error);
        }

        [Fact]
        public void ApplyUpdatesStoresAndGetRecordsReadsBack()
        {
            KSoCnpla k = Connect();
            object ownerData = null;
            Assert.Equal(DBNull.Value, k.AS_ApplyUpdates("Cargos", new object[] { "C1", "C2" }, -1, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            Assert.Contains("Cargos", ((string)k.AS_GetProviderNames()).Split(','));

            // Each Params value is sent in turn. The printed lines checked below show DBNull
            // arriving as an empty array, a string as a one-element array and an array as itself,
            // and the null CommandText as an empty string, since the server prints null for a null
            // value.
            foreach (object sent in new object[] { DBNull.Value, "uno", new object[] { "a", 1 } })
            {
                object parameters = sent;
                Assert.Equal(new object[] { "C1", "C2" }, k.AS_GetRecords("Cargos", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
                Assert.Equal(2, recsOut);
                // The server does not change Params, yet the caller is expected to get an empty
                // string back for every kind of value sent.
                Assert.Equal("", parameters);
            }
            foreach (string sent in new[] { "{}", "{uno}", "{a, 1}" })
                Assert.True(server.Printed("AS_GetRecords {Cargos, , " + sent + "}"));
            k.Dispose();
        }

        [Fact]
        public void DataRowAndGenericRequestsSendDBNullAsAnEmptyString()
        {
            KSoCnpla k = Connect();
            Assert.Equal(new object[] { "x", 2 }, k.AS_DataRequest("P", new object[] { "x", 2 }));
            Assert.Equal(new object[] { "" }, k.AS_DataRequest("P", DBNull.Value));
            object ownerData = null;
            Assert.Equal("fila", k.AS_RowRequest("P", "fila", 1, ref ownerData));
            Assert.Equal(2, k.Generic(new object[] { "a", "b" }, out object data));
            Assert.Equal(new object[] { "a", "b" }, data);
            Assert.Equal(1, k.Generic(DBNull.Value, out data));
            Assert.Equal(new object[] { "" }, data);
            k.Dispose();
        }

        [Fact]
        public void ExecuteStoresParamsThatGetParamsReturns()
        {
            KSoCnpla k = Connect();
            // AS_Execute stores Params on the server under the provider name and AS_GetParams
            // reads them back; both ref arguments are expected to come back unchanged.
            object parameters = new object[] { "p", 7 }, ownerData = "o";
            k.AS_Execute("Nomina", "update", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "p", 7 }, parameters);
            Assert.Equal("o", ownerData);
            Assert.Equal(new object[] { "p", 7 }, k.AS_GetParams("Nomina", ref ownerData));
            k.Dispose();
        }

        [Fact]
        public void KactusCallsReachTheServer()
        {
            KSoCnpla k = Connect();
            Assert.InRange(k.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            k.ActualizarSalidas("NOM01");
            Assert.True(server.Printed("ActualizarSalidas NOM01"));
            k.AsignaEmpresa(new object[] { "EMP9" });
            Assert.True(server.Printed("AsignaEmpresa {EMP9}"));
            k.BuscarPathProgramaArreglo(new object[] { "NOM01" }, "p", "A", "ana", out object data);
            Assert.Equal(new object[] { "NOM01", "p", "A", "ana" }, data);
            Assert.Equal(0, k.EjecutarSQL(new object[] { "select 1" }, out data, out string error));
            Assert.Equal(new object[] { "select 1" }, data);
            Assert.Equal("", error);
            k.Dispose();
        }

        [Fact]
        public void ErrorsReachTheCallerAsCOMException()
        {
            KSoCnpla k = Connect();
            object parameters = "", ownerData = null;
            // The FaultException message is expected unchanged as the COMException message; a
            // wrong argument type and calls after Dispose also arrive as COMException, with the
            // exception type or the disposed state in the text.
            Assert.Equal("Proveedor desconocido: Nadie", Assert.Throws<COMException>(() => k.AS_GetRecords("Nadie", -1, out int recsOut, 0, "", ref parameters, ref ownerData)).Message);
            Assert.StartsWith("System.InvalidCastException", Assert.Throws<COMException>(() => k.GenerarRMT("no es arreglo")).Message);
            k.Dispose();
            Assert.Contains("Disposed", Assert.Throws<COMException>(() => k.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void LostSessionReconnectsWhereTheCallDoes()
        {
            // refused logs in with an empty password, so the server never marks its session as
            // logged in. Killing and restarting the server on the same port drops every session
            // and all stored records.
            KSoCnpla reconnecting = Connect(), other = Connect(), refused = Connect("");
            server.Stop();
            server.Start();

            Assert.Equal(new object[] { "otra vez" }, reconnecting.AS_DataRequest("P", new object[] { "otra vez" }));
            // The expected failure is refused's login error, not the server's no-session message.
            Assert.Equal("Clave vacia para ana", Assert.Throws<COMException>(() => refused.AS_GetProviderNames()).Message);
            // other is expected to get a WCF exception rather than reconnect, and the repeated
            // call must fail again.
            Assert.StartsWith("System.ServiceModel.", Assert.Throws<COMException>(() => other.Generic(new object[] { 1 }, out object data)).Message);
            Assert.Throws<COMException>(() => other.Generic(new object[] { 1 }, out object data));
            other.Dispose();
            reconnecting.Dispose();
        }
    }
}
