using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmClideBD.Tests
{
    public class JobTests
    {
        [Fact]
        public void ProgramLogin_GivesDataOrTheServersError()
        {
            using Host host = new Host();
            // The service gives 0 and echoes pDataIN as pDataOUT when the first item is not empty.
            // The int 7 comes back as an int after the round trip.
            Assert.Equal(0, host.Clide.ProgramLogin(new object[] { "ana", 7 }, out object data, out string error));
            Assert.Equal(new object[] { "ana", 7 }, data);
            Assert.Equal("", error);

            // An empty first item makes the service give 1, no data and its error text.
            Assert.Equal(1, host.Clide.ProgramLogin(new object[] { "" }, out data, out error));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            using Host host = new Host();
            host.Clide.AsignaEmpresa(new object[] { "01", 2 });
            // Log lines quote strings and put arrays in brackets, as StandInServer.Format writes
            // them.
            Assert.Equal(new[] { "AsignaEmpresa(pDataIN=[\"01\", 2])" }, host.Calls);
        }

        [Fact]
        public void BuscarFechaServidor_GivesTheServersTime()
        {
            using Host host = new Host();
            DateTime before = DateTime.Now;
            DateTime fecha = host.Clide.BuscarFechaServidor();
            // The server runs in this process on the same clock, so its time must lie between the
            // two local readings.
            Assert.InRange(fecha, before, DateTime.Now);
        }

        [Fact]
        public void Generic_GivesCountAndData()
        {
            using Host host = new Host();
            // Generic gives the array's length, here 2, and the same array back.
            Assert.Equal(2, host.Clide.Generic(new object[] { "a", 1.5 }, out object data));
            Assert.Equal(new object[] { "a", 1.5 }, data);
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            using Host host = new Host();
            host.Clide.ActualizarSalidas("NM001");
            Assert.Equal(new[] { "ActualizarSalidas(pStCodProg=\"NM001\")" }, host.Calls);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GivesTheServersArray()
        {
            using Host host = new Host();
            host.Clide.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "p", "A", "ana", out object data);
            Assert.Equal(new object[] { "NM001", "NM002" }, data);
        }

        [Fact]
        public void GenerarRMT_GivesTheServersCount()
        {
            using Host host = new Host();
            // GenerarRMT gives the number of items sent, here 3.
            Assert.Equal(3, host.Clide.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_GivesDataOrTheServersError()
        {
            using Host host = new Host();
            Assert.Equal(0, host.Clide.EjecutarSQL(new object[] { "SELECT 1" }, out object data, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, data);
            Assert.Equal("", error);

            // A null first item counts as empty, as an empty string does, because
            // Convert.ToString(null) is empty.
            Assert.Equal(1, host.Clide.EjecutarSQL(new object[] { null }, out data, out error));
            Assert.Equal("Falta el texto SQL", error);
        }

        [Fact]
        public void ProviderReads_GiveWhatTheServerComputed()
        {
            using Host host = new Host();
            object owner = null;
            Assert.Equal(new object[] { "dspA" }, host.Clide.AS_GetParams("dspA", ref owner));
            object parameters = new object[] { "01", 2 };
            Assert.Equal(new object[] { "dspB", "SELECT", "01", 2 }, host.Clide.AS_GetRecords("dspB", -1, out int recsOut, 0, "SELECT", ref parameters, ref owner));
            Assert.Equal(2, recsOut);
            Assert.Equal("fila", host.Clide.AS_RowRequest("dspA", "fila", 1, ref owner));
            Assert.Equal(new object[] { "d" }, host.Clide.AS_DataRequest("dspC", new object[] { "d" }));
            // Names are kept once each in first-use order, so the second dspA adds nothing.
            // Getting all three also shows that the calls shared one session, since the server
            // keeps one StandInService per connection.
            Assert.Equal(new object[] { "dspA", "dspB", "dspC" }, host.Clide.AS_GetProviderNames());
        }

        [Fact]
        public void ProviderWrites_ReachTheServer()
        {
            using Host host = new Host();
            object owner = null;
            // The service returns null, and the client gives it back as DBNull.Value.
            Assert.Equal(DBNull.Value, host.Clide.AS_ApplyUpdates("dspA", new object[] { "delta" }, 0, out int errorCount, ref owner));
            Assert.Equal(0, errorCount);
            object parameters = new object[] { 5 };
            host.Clide.AS_Execute("dspB", "DELETE", ref parameters, ref owner);
            // The log lists the in and ref parameters but not out ones such as ErrorCount.
            Assert.Equal(new[] {
                "AS_ApplyUpdates(ProviderName=\"dspA\", Delta=[\"delta\"], MaxErrors=0, OwnerData=null)",
                "AS_Execute(ProviderName=\"dspB\", CommandText=\"DELETE\", Params=[5], OwnerData=null)" }, host.Calls);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            using Host host = new Host();
            host.Clide.GenerarRMT(new object[0]);
            host.Clide.Dispose();
            // After Dispose, a call fails with a COMException rather than a channel exception.
            Assert.Throws<COMException>(() => host.Clide.GenerarRMT(new object[0]));
        }
    }
}
