/*
 * Runs xUnit tests of KGeCpeor against ServidorAplicacion, hosted in the test process and reached
 * over net.tcp on loopback. ServidorDePrueba picks a free port and opens the host. Each
 * KGeCpeorTests instance owns one server and makes its clients through Nuevo or Conectar, which
 * record them so Dispose can release them before aborting the host. The tests check three things:
 * that replies computed by the server reach the caller, that server faults arrive as COMException
 * carrying their text, and, once EsperarInactividad has let the idle timer drop sessions, which
 * calls log in again and which report inactivity.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using AppServer;
using Xunit;

namespace KGeCpeorBD.Tests
{
    /// <summary>
    /// Hosts the stand-in application server in-process on a free loopback port.
    /// </summary>
    public class ServidorDePrueba : IDisposable
    {
        /// <summary>
        /// Passed to Iniciar as the idle time of each session. EsperarInactividad derives its sleep
        /// from it, so the inactivity tests wait only a few seconds.
        /// </summary>
        public const int SegundosInactividad = 2;
        public readonly string Conexion;
        readonly ServiceHost host;

        public ServidorDePrueba()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped before Iniciar so that
            // the host can bind that same port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Conexion = "127.0.0.1:" + puerto;
            // The environment must match the one Nuevo passes to Set_Appserver, because the host
            // listens on the path /PRUEBAS.
            host = ServidorAplicacion.Iniciar(puerto, "PRUEBAS", SegundosInactividad);
        }

        public void Dispose()
        {
            // Abort ends any sessions still open at once, where Close would wait for them to
            // finish.
            host.Abort();
        }
    }

    /// <summary>
    /// Each test has a stand-in of its own and closes its clients at its end, as a COM client
    /// releases them: Mono's net.tcp listener can lose a new connection that it accepts while it
    /// ends other sessions.
    /// </summary>
    public class KGeCpeorTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own host and
        /// port.
        /// </summary>
        readonly ServidorDePrueba servidor = new ServidorDePrueba();
        readonly List<KGeCpeor> clientes = new List<KGeCpeor>();

        public void Dispose()
        {
            // The clients are released before the host is aborted.
            clientes.ForEach(cliente => cliente.Dispose());
            servidor.Dispose();
        }

        /// <summary>
        /// Returns a client bound to this test's server but not logged in, for tests that need no
        /// session or check the login themselves.
        /// </summary>
        KGeCpeor Nuevo()
        {
            KGeCpeor cliente = new KGeCpeor();
            cliente.Set_Appserver("PRUEBAS", servidor.Conexion);
            clientes.Add(cliente);
            return cliente;
        }

        /// <summary>
        /// The server accepts any nonempty user and password and stores the user in the session.
        /// The result is not checked here.
        /// </summary>
        KGeCpeor Conectar()
        {
            KGeCpeor cliente = Nuevo();
            object datos;
            string error;
            cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error);
            return cliente;
        }

        static void EsperarInactividad()
        {
            // With 2 idle seconds this sleeps (2+1)*1000+500 = 3500 ms, well past the 2000 ms
            // after which the timer aborts the channel.
            Thread.Sleep((ServidorDePrueba.SegundosInactividad + 1) * 1000 + 500);
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuarioOElErrorDelServidor()
        {
            KGeCpeor cliente = Nuevo();
            object datos;
            string error;

            // The server's empty-field check returns 1 and this text. The next call returns 0 with
            // pDataOUT holding just the user.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
            Assert.Equal("Usuario o clave vacios", error);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
        }

        [Fact]
        public void Generic_DevuelveSusDatosYEnviaDBNullComoCadenaVacia()
        {
            KGeCpeor cliente = Conectar();
            object datos;

            Assert.Equal(2, cliente.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "a", 7 }, (object[])datos);
            // The server echoes pDataIN and returns its length, so the test expects DBNull to
            // arrive as a one-element array holding "".
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "" }, (object[])datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            DateTime fecha = Conectar().BuscarFechaServidor();

            // The server answers with its own DateTime.Now, so a one-minute window on either side
            // is allowed.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalidaDelUsuario()
        {
            Conectar().ActualizarSalidas("PRG-SALIDA");

            // Salidas is static and shared by every host in the process, so the test looks for its
            // own entry rather than a count.
            Assert.Contains(ServidorAplicacion.Salidas, salida => salida[0] == "ana" && salida[1] == "PRG-SALIDA");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            object datos;
            Conectar().BuscarPathProgramaArreglo(new object[] { "NOMINA", "TURNOS" }, "-x", "A", "ana", out datos);

            // The server builds each path as "/" + environment + "/" + program + " " + parameters.
            Assert.Equal(new object[] { "/PRUEBAS/NOMINA -x", "/PRUEBAS/TURNOS -x" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLoQueCalculaElServidor()
        {
            Assert.Equal(3, Conectar().GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL_UsaLaEmpresaAsignada()
        {
            KGeCpeor cliente = Conectar();
            object datos;
            string error;

            cliente.AsignaEmpresa(new object[] { "EMP01" });

            // The server instance is per session, so the company set by AsignaEmpresa on this
            // client comes back next to the SQL.
            Assert.Equal(0, cliente.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error));
            Assert.Equal(new object[] { "SELECT 1", "EMP01" }, (object[])datos);
        }

        [Fact]
        public void AS_GetRecords_DevuelveLosRegistrosAplicados()
        {
            KGeCpeor cliente = Conectar();
            object propietario = null;
            object parametros = DBNull.Value;
            int errores, registros;

            // The server returns null here, and the test expects the client to hand back
            // DBNull.Value. This first call creates the provider.
            Assert.Equal(DBNull.Value, cliente.AS_ApplyUpdates("registros", new object[] { 1, "Ana" }, 0, out errores, ref propietario));
            cliente.AS_ApplyUpdates("registros", new object[] { 2, "Luis" }, 0, out errores, ref propietario);
            // A Count of -1 takes every record, in the order they were applied, so index 1 is the
            // second delta.
            object[] datos = (object[])cliente.AS_GetRecords("registros", -1, out registros, 0, null, ref parametros, ref propietario);

            Assert.Equal(2, registros);
            Assert.Equal(new object[] { 2, "Luis" }, (object[])datos[1]);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void ConsultasDeProveedor_DevuelvenLoQueGuardaElProveedor()
        {
            KGeCpeor cliente = Conectar();
            object propietario = null;
            int errores;
            // Providers live in a static dictionary shared across tests, so each test uses a name
            // of its own to keep its counts exact.
            cliente.AS_ApplyUpdates("consultas", "fila 0", 0, out errores, ref propietario);
            cliente.AS_ApplyUpdates("consultas", "fila 1", 0, out errores, ref propietario);

            Assert.Contains("consultas", ((string)cliente.AS_GetProviderNames()).Split(','));
            // The reply is {record count, last command}. No AS_Execute has run yet, so the command
            // is "".
            Assert.Equal(new object[] { 2, "" }, (object[])cliente.AS_GetParams("consultas", ref propietario));
            Assert.Equal("fila 1", cliente.AS_RowRequest("consultas", 1, 0, ref propietario));
            // The server replies {name, Data.Length}, so a count of 1 means DBNull reached it as a
            // one-element array.
            Assert.Equal(new object[] { "consultas", 1 }, (object[])cliente.AS_DataRequest("consultas", DBNull.Value));
        }

        [Fact]
        public void AS_Execute_GuardaElComandoDelProveedor()
        {
            KGeCpeor cliente = Conectar();
            object propietario = null, parametros = null;
            int errores;
            cliente.AS_ApplyUpdates("comandos", "fila", 0, out errores, ref propietario);

            cliente.AS_Execute("comandos", "DELETE FROM T", ref parametros, ref propietario);

            Assert.Equal(new object[] { 1, "DELETE FROM T" }, (object[])cliente.AS_GetParams("comandos", ref propietario));
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KGeCpeor cliente = Conectar();

            cliente.Dispose();

            // After Dispose the call is expected to fail, with a message that starts with the
            // ObjectDisposedException type name.
            COMException error = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            Assert.StartsWith(typeof(ObjectDisposedException).FullName, error.Message);
        }

        [Fact]
        public void FallosDelServidor_LleganComoCOMExceptionConSuTexto()
        {
            KGeCpeor sinSesion = Nuevo();
            object datos, propietario = null;

            Assert.Contains("No hay una sesion iniciada", Assert.Throws<COMException>(() => sinSesion.Generic(new object[] { 1 }, out datos)).Message);
            // The message must equal the text of the FaultException thrown by Proveedor on the
            // server.
            Assert.Equal("Proveedor desconocido: nadie", Assert.Throws<COMException>(() => Conectar().AS_GetParams("nadie", ref propietario)).Message);
        }

        [Fact]
        public void SesionInactiva_ReintentaConLoginOAvisaLaInactividad()
        {
            // Seven logged-in clients sit idle until the server aborts every channel. Each then
            // makes one call to show how that operation meets a dropped session.
            KGeCpeor sql = Conectar(), registros = Conectar(), actualizaciones = Conectar(), generico = Conectar();
            KGeCpeor fecha = Conectar(), nombres = Conectar(), login = Conectar();
            object datos, propietario = null, parametros = DBNull.Value;
            string error;
            int errores, cuenta;
            actualizaciones.AS_ApplyUpdates("inactiva", "fila", 0, out errores, ref propietario);
            EsperarInactividad();

            // SQL and provider calls are expected to succeed after the drop. "inactiva" then holds
            // two records: one applied before the wait and one after.
            Assert.Equal(0, sql.EjecutarSQL(new object[] { "SELECT 2" }, out datos, out error));
            Assert.Equal(DBNull.Value, actualizaciones.AS_ApplyUpdates("inactiva", "fila", 0, out errores, ref propietario));
            Assert.Equal(new object[] { "fila", "fila" }, (object[])registros.AS_GetRecords("inactiva", -1, out cuenta, 0, "", ref parametros, ref propietario));
            string inactividad = "El tiempo de inactividad ha sido superado";
            // These three calls are expected to report inactivity instead of retrying.
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => generico.Generic(new object[] { 1 }, out datos)).Message);
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => fecha.BuscarFechaServidor()).Message);
            Assert.Contains(inactividad, Assert.Throws<COMException>(() => nombres.AS_GetProviderNames()).Message);
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            // The login succeeds, yet the error text is still expected to carry a notice.
            Assert.NotEmpty(error);
        }

        [Fact]
        public void SesionInactiva_LoginRepetidoFallido_LanzaElErrorDelServidor()
        {
            KGeCpeor cliente = Conectar();
            object datos;
            string error;
            // The failed login, made after Conectar's successful one, is the last login of this
            // client. The test expects the server's empty-credentials error to surface when
            // EjecutarSQL later meets the dropped session.
            cliente.ProgramLogin(new object[] { "ana", "" }, out datos, out error);
            EsperarInactividad();

            Assert.Equal("Usuario o clave vacios", Assert.Throws<COMException>(() => cliente.EjecutarSQL(new object[] { "SELECT 3" }, out datos, out error)).Message);
        }

        [Fact]
        public void Conversiones_DeDatosQueNoSonArreglos()
        {
            KGeCpeor cliente = Conectar();
            object datos;
            string error;

            // Non-array data: AS_DataRequest is expected to throw InvalidCastException, while
            // ProgramLogin is expected to throw COMException.
            Assert.Throws<InvalidCastException>(() => cliente.AS_DataRequest("consultas", "x"));
            Assert.Throws<COMException>(() => cliente.ProgramLogin("x", out datos, out error));
        }
    }
}
