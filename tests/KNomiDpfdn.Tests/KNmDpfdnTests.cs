/*
 * Runs the KNmDpfdn gateway over net.tcp against a Servidor host that each test opens in-process
 * on a free loopback port, with the password "secreto". Conectar opens that host and points the
 * gateway at it, and Dispose closes both after each test. The helpers write rows as newline-joined
 * UTF-8 and read them back as "rows/count", so one string assertion checks both the content and
 * RecsOut. Server faults and dropped sessions are expected to reach the caller as COMException
 * carrying the server's text.
 */
using KactusServer;
using KNmDpfdnBD;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace KNomiDpfdn.Tests
{
    // Each test drives the real gateway against the stand-in Kactus server opened in-process.
    public class KNmDpfdnTests : IDisposable
    {
        readonly KNmDpfdn gateway = new KNmDpfdn();
        Servidor host;
        /// <summary>
        /// One OwnerData slot, starting as null, passed by ref to every provider call.
        /// </summary>
        object owner;

        void Conectar(int segundos = 600)
        {
            // Binding port 0 makes the system pick a free port; the listener is stopped so the
            // host can bind that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            // segundos becomes the host's idle limit: a call arriving later than that after the
            // previous one aborts the session.
            host = Servidor.Abrir(puerto, "secreto", segundos);
            gateway.Set_Appserver("localhost", puerto.ToString());
        }

        /// <summary>
        /// The user is always "ana"; only the password varies, and the host checks nothing but the
        /// password.
        /// </summary>
        int Entrar(string clave, out object datos, out string error)
        {
            return gateway.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
        }

        void Iniciar(int segundos = 600)
        {
            object datos;
            string error;
            Conectar(segundos);
            // Without a successful login, the host rejects every call other than ProgramLogin and
            // BuscarFechaServidor with "Sesión no iniciada".
            Assert.Equal(0, Entrar("secreto", out datos, out error));
        }

        void Escribir(string tabla, params string[] filas)
        {
            int errores;
            gateway.AS_ApplyUpdates(tabla, Encoding.UTF8.GetBytes(string.Join("\n", filas)), 0, out errores, ref owner);
        }

        string Registros(string tabla, int cuantos = -1)
        {
            int registros;
            object parametros = new object[] { "x" };
            // For example, rows "1;Ana" and "2;Luis" give "1;Ana\n2;Luis/2", and a table emptied
            // by DELETE gives "/0".
            return Encoding.UTF8.GetString((byte[])gateway.AS_GetRecords(tabla, cuantos, out registros, 0, null, ref parametros, ref owner)) + "/" + registros;
        }

        public void Dispose()
        {
            gateway.Dispose();
            host.Close();
        }

        [Fact]
        public void ProgramLogin_DevuelveElUsuario_OElErrorDelServidor()
        {
            object datos;
            string error;
            Conectar();
            Assert.Equal(0, Entrar("secreto", out datos, out error));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
            Assert.Equal(1, Entrar("mala", out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
        }

        [Fact]
        public void Proveedor_SeLeeDesdeLoEscrito()
        {
            Iniciar();
            Escribir("EMP", "1;Ana", "2;Luis", "3;Eva");
            // Count 2 takes the first two of three rows, so RecsOut is 2.
            Assert.Equal("1;Ana\n2;Luis/2", Registros("EMP", 2));
            Assert.Equal("EMP", gateway.AS_GetProviderNames());
            // The host answers AS_GetParams with the provider's row count: three rows give 3.
            Assert.Equal(3, gateway.AS_GetParams("EMP", ref owner));
            // The host returns the first row starting with the given text, so "2;" finds "2;Luis".
            Assert.Equal("2;Luis", Encoding.UTF8.GetString((byte[])gateway.AS_RowRequest("EMP", Encoding.UTF8.GetBytes("2;"), 0, ref owner)));
            Assert.Equal("a,b", gateway.AS_DataRequest("EMP", new object[] { "a", "b" }));
        }

        [Fact]
        public void Proveedor_ApplyUpdatesDevuelveDBNull_YDeleteLoVacia()
        {
            Iniciar();
            Escribir("EMP", "1;Ana");
            int errores;
            object parametros = null;
            // The host answers null, and the gateway is expected to hand that back as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, gateway.AS_ApplyUpdates("EMP", Encoding.UTF8.GetBytes("2;Luis"), 0, out errores, ref owner));
            Assert.Equal("1;Ana\n2;Luis/2", Registros("EMP"));
            gateway.AS_Execute("EMP", "DELETE", ref parametros, ref owner);
            // DELETE empties the rows but keeps the provider, so the read gives "/0" instead of
            // "Proveedor desconocido".
            Assert.Equal("/0", Registros("EMP"));
        }

        [Fact]
        public void LlamadasKactus_Llegan_AlServidor()
        {
            Iniciar();
            object rutas, salida;
            gateway.AsignaEmpresa(new object[] { "EMPRESA1" });
            gateway.BuscarPathProgramaArreglo(new object[] { "NOMINA", "PERSONAL" }, "/p", "A", "ana", out rutas);
            // Each path is the session's company, a backslash, the program name, ".exe " and the
            // parameters.
            Assert.Equal(new object[] { "EMPRESA1\\NOMINA.exe /p", "EMPRESA1\\PERSONAL.exe /p" }, (object[])rutas);
            gateway.ActualizarSalidas("NOMINA");
            Assert.Equal(0, gateway.GenerarRMT(new object[] { "R1", 5 }));
            // ActualizarSalidas and GenerarRMT append rows to the host tables SALIDAS and RMT, so
            // the ordinary provider read sees them.
            Assert.Equal("NOMINA/1", Registros("SALIDAS"));
            Assert.Equal("R1,5/1", Registros("RMT"));
            Assert.Equal(0, gateway.Generic(new object[] { "x", 1 }, out salida));
            Assert.Equal(new object[] { "x", 1 }, (object[])salida);
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void EjecutarSQL_DevuelveLasFilas_OElError()
        {
            Iniciar();
            Escribir("EMP", "1;Ana");
            object filas;
            string error;
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "select * from EMP" }, out filas, out error));
            Assert.Equal(new object[] { "1;Ana" }, (object[])filas);
            // The host accepts only "SELECT * FROM name", matched without regard to case; any
            // other statement returns 1 and an error.
            Assert.Equal(1, gateway.EjecutarSQL(new object[] { "DROP TABLE EMP" }, out filas, out error));
            Assert.Equal("Sentencia no admitida: DROP TABLE EMP", error);
        }

        [Fact]
        public void SesionVencida_SeReabreYEntraDeNuevo_OAvisaLaInactividad()
        {
            object salida;
            Iniciar(1);
            Escribir("EMP", "1;Ana");
            Thread.Sleep(1500);
            // The test expects the gateway to recover from this first expired session on its own.
            // The row is still there because the tables belong to the host, not to the session.
            Assert.Equal("1;Ana/1", Registros("EMP"));
            Thread.Sleep(1500);
            // After a second idle spell, the expected outcome is a COMException with the
            // inactivity message.
            Assert.Contains("El tiempo de inactividad ha sido superado", Assert.Throws<COMException>(() => gateway.Generic(new object[] { "x" }, out salida)).Message);
        }

        [Fact]
        public void Dispose_CierraLaSesion()
        {
            Iniciar();
            gateway.Dispose();
            Assert.Throws<COMException>(() => gateway.BuscarFechaServidor());
        }

        [Fact]
        public void FallaDelServidor_LlegaComoCOMExceptionConSuTexto()
        {
            object parametros = null;
            Iniciar();
            Assert.Contains("Proveedor desconocido: NADA", Assert.Throws<COMException>(() => gateway.AS_GetParams("NADA", ref owner)).Message);
            // The host checks the command before the provider, so the missing EMP table never
            // comes up and the command error is reported.
            Assert.Contains("Comando desconocido: TRUNCATE", Assert.Throws<COMException>(() => gateway.AS_Execute("EMP", "TRUNCATE", ref parametros, ref owner)).Message);
        }

        [Fact]
        public void ParametrosDBNullOSueltos_SeEnvianConvertidos()
        {
            int registros;
            object nulo = DBNull.Value, suelto = "x";
            Iniciar();
            Escribir("EMP", "1;Ana");
            gateway.AS_GetRecords("EMP", -1, out registros, 0, null, ref nulo, ref owner);
            gateway.AS_GetRecords("EMP", -1, out registros, 0, null, ref suelto, ref owner);
            Assert.Equal("", nulo);
            Assert.Equal("", suelto);
            // DBNull and a lone string passed as Params are expected to come back as "", and
            // DBNull passed as Data is expected to give "".
            Assert.Equal("", gateway.AS_DataRequest("EMP", DBNull.Value));
        }

        [Fact]
        public void ProgramLogin_ConLaSesionCaida_DevuelveUnoYElErrorDeComunicacion()
        {
            object datos;
            string error;
            Iniciar(1);
            Thread.Sleep(1500);
            Assert.Equal(1, Entrar("secreto", out datos, out error));
            // Unlike other calls, which throw, a login over a dropped session reports 1, datos 0
            // and a nonempty error.
            Assert.Equal(0, datos);
            Assert.NotEmpty(error);
        }
    }
}
