using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace KNmClideBD.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ProgramLogin_ServerUnreachable_GivesOneAndTheErrorText()
        {
            // Takes a free port from the system and releases it at once, so nothing listens there
            // when the client connects.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            KNmClide clide = new KNmClide();
            clide.Set_Appserver("127.0.0.1", port.ToString());

            Assert.Equal(1, clide.ProgramLogin(new object[] { "ana" }, out object data, out string error));
            // On this failure, data comes back as the int 0, not as an array.
            Assert.Equal(0, data);
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void PayloadThatIsNotAnArray_IsACOMError()
        {
            using Host host = new Host();
            Assert.Throws<COMException>(() => host.Clide.ProgramLogin("ana", out _, out _));
            Assert.Throws<COMException>(() => host.Clide.EjecutarSQL("SELECT 1", out _, out _));
            // Nothing was logged, so neither call was dispatched on the server.
            Assert.Empty(host.Calls);
        }

        [Fact]
        public void ServerFault_IsACOMErrorWithTheServersText()
        {
            using Host host = new Host();
            // The text of the service's FaultException comes through as the COMException's
            // Message.
            Assert.Equal("Falta el código del programa", Assert.Throws<COMException>(() => host.Clide.ActualizarSalidas("")).Message);
            object owner = null;
            Assert.Equal("No existe el proveedor: el nombre está vacío", Assert.Throws<COMException>(() => host.Clide.AS_GetParams("", ref owner)).Message);
        }

        [Fact]
        public void DBNullInput_IsSentAsOneEmptyString()
        {
            using Host host = new Host();
            // DBNull.Value is sent as a one-item array holding an empty string, so Generic's count
            // is 1.
            Assert.Equal(1, host.Clide.Generic(DBNull.Value, out _));
            host.Clide.AS_DataRequest("dspA", DBNull.Value);
            Assert.Equal(new[] { "Generic(pDataIN=[\"\"])", "AS_DataRequest(ProviderName=\"dspA\", Data=[\"\"])" }, host.Calls);
        }

        [Fact]
        public void AS_GetRecords_WrapsParamsThatAreNotAnArray_AndEmptiesThem()
        {
            using Host host = new Host();
            object owner = null;
            object dbNull = DBNull.Value;
            object text = "01";
            host.Clide.AS_GetRecords("dspA", -1, out _, 0, null, ref dbNull, ref owner);
            host.Clide.AS_GetRecords("dspA", -1, out _, 0, "SELECT", ref text, ref owner);
            // Both ref Params hold an empty string after the call, though the server received each
            // wrapped in a one-item array. The null CommandText also went out as an empty string.
            Assert.Equal("", dbNull);
            Assert.Equal("", text);
            Assert.Equal(new[] {
                "AS_GetRecords(ProviderName=\"dspA\", Count=-1, Options=0, CommandText=\"\", Params=[\"\"], OwnerData=null)",
                "AS_GetRecords(ProviderName=\"dspA\", Count=-1, Options=0, CommandText=\"SELECT\", Params=[\"01\"], OwnerData=null)" }, host.Calls);
        }

        [Fact]
        public void AfterTheServerDropsAnIdleSession_SomeCallsLogInAgainAndRetry()
        {
            using Host host = new Host(idleSeconds: 1);
            host.Clide.ProgramLogin(new object[] { "ana" }, out _, out _);

            // 2.5 s is more than the 1 s idle limit, so the server has closed the session. The
            // attempt on that session never reached the server's log, and EjecutarSQL then logs in
            // again and succeeds on retry.
            Thread.Sleep(2500);
            Assert.Equal(0, host.Clide.EjecutarSQL(new object[] { "SELECT 1" }, out object data, out _));
            Assert.Equal(new object[] { "SELECT 1" }, data);

            Thread.Sleep(2500);
            object parameters = new object[] { "01" };
            object owner = null;
            Assert.Equal(new object[] { "dspA", "SELECT", "01" }, host.Clide.AS_GetRecords("dspA", -1, out _, 0, "SELECT", ref parameters, ref owner));
            // Each retried call follows a second ProgramLogin, which is the login of the
            // reconnect.
            Assert.Equal(new[] { "ProgramLogin", "ProgramLogin", "EjecutarSQL", "ProgramLogin", "AS_GetRecords" }, host.Calls.Select(c => c.Split('(')[0]));

            Thread.Sleep(2500);
            // BuscarFechaServidor does not reconnect: after the drop it fails with the client's
            // idle-time text.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => host.Clide.BuscarFechaServidor()).Message);

            // The login of the reconnect fails too: the call stops there with a COM error.
            host.Dispose();
            Assert.Throws<COMException>(() => host.Clide.EjecutarSQL(new object[] { "SELECT 1" }, out _, out _));
        }

        [Fact]
        public void ATimeout_IsACOMErrorOrAFailedLogin_AndIsNotSentAgain()
        {
            using Host host = new Host();
            host.Clide.ProgramLogin(new object[] { "ana" }, out _, out _);

            host.Stall("EjecutarSQL");
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => host.Clide.EjecutarSQL(new object[] { "UPDATE T SET A = 1" }, out _, out _)).Message);
            // Stall is set again because the reconnect after the first timeout made a new channel
            // with the default timeout.
            host.Stall("AS_ApplyUpdates");
            object owner = null;
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => host.Clide.AS_ApplyUpdates("dspA", new object[] { "delta" }, 0, out _, ref owner)).Message);
            // Each timed-out call appears once, followed by a ProgramLogin: the client logs in
            // again after a timeout but does not send the call a second time.
            Assert.Equal(new[] { "ProgramLogin", "EjecutarSQL", "ProgramLogin", "AS_ApplyUpdates", "ProgramLogin" }, host.Calls.Select(c => c.Split('(')[0]));

            host.Stall("ProgramLogin");
            // When the login itself times out, ProgramLogin gives 1 and an error text instead of
            // throwing.
            Assert.Equal(1, host.Clide.ProgramLogin(new object[] { "ana" }, out _, out string error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
