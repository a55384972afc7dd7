using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using KNmNovssBD;
using KNmNovssWCF;
using Xunit;

namespace KNmNovssBD.Tests {
    public class KNmNovssTests {
        /// <summary>
        /// Escuchar with port 0 binds a free loopback port and returns it; this static initializer
        /// starts the listener once, with a 600-second idle timeout for each session.
        /// </summary>
        private static readonly int Puerto = Servidor.Escuchar(0, 600);
        /// <summary>
        /// Out and ref targets that the helpers and tests reuse; xUnit builds a new instance for
        /// each test, so their values don't carry over between tests.
        /// </summary>
        private object datos;
        private string error;
        private object owner;

        private KNmNovss Conectar(int puerto) {
            KNmNovss bd = new KNmNovss();
            bd.Set_Appserver("127.0.0.1:" + puerto, "KNmNovssWCF");
            Assert.Equal(0, bd.ProgramLogin(new object[] { "ana" }, out datos, out error));
            return bd;
        }

        /// <summary>
        /// Asserts that EjecutarSQL succeeds and returns its rows, each one an object[] of column
        /// values.
        /// </summary>
        private object[] Sql(KNmNovss bd, string sql) {
            Assert.Equal(0, bd.EjecutarSQL(new object[] { sql }, out datos, out error));
            return (object[])datos;
        }

        [Fact]
        public void ProgramLoginSinServidorDevuelveUnoYElError() {
            // Binds a free port and releases it at once, so no listener should be there when the
            // client connects.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            KNmNovss bd = new KNmNovss();
            bd.Set_Appserver("127.0.0.1:" + puerto, "KNmNovssWCF");
            // Without a server, the login gives 1 with the address in the error text, while a
            // later EjecutarSQL throws a COMException that names the same address.
            Assert.Equal(1, bd.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Contains("127.0.0.1:" + puerto, error);
            Assert.Contains("127.0.0.1:" + puerto, Assert.Throws<COMException>(() => bd.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out error)).Message);
        }

        [Fact]
        public void ProgramLoginDevuelveElUsuarioYRechazaUnUsuarioVacio() {
            KNmNovss bd = new KNmNovss();
            bd.Set_Appserver("127.0.0.1:" + Puerto, "KNmNovssWCF");
            Assert.Equal(1, bd.ProgramLogin(new object[] { "" }, out datos, out error));
            Assert.Equal("Usuario no valido", error);
            Assert.Equal(0, bd.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
        }

        [Fact]
        public void LeePorElProveedor() {
            KNmNovss bd = Conectar(Puerto);
            Sql(bd, "CREATE TABLE LECTURA(ID INTEGER PRIMARY KEY, NOMBRE)");
            Sql(bd, "INSERT INTO LECTURA VALUES (1, 'uno'), (2, 'dos'), (3, NULL)");
            Assert.Contains("LECTURA", ((string)bd.AS_GetProviderNames()).Split(','));
            Assert.Equal(new object[] { "ID", "NOMBRE" }, bd.AS_GetParams("LECTURA", ref owner));
            object parametros = DBNull.Value;
            int recsOut;
            // Expects only the first two of the three rows, RecsOut 2 and parametros back as an
            // empty string; SQLite integers come back as long, hence 1L and 2L.
            object filas = bd.AS_GetRecords("LECTURA", 2, out recsOut, 0, null, ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, filas);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parametros);
            Assert.Equal(new object[] { 2L, "dos" }, bd.AS_RowRequest("LECTURA", 2L, 0, ref owner));
            Assert.Equal(new object[] { "" }, bd.AS_DataRequest("LECTURA", DBNull.Value));
        }

        [Fact]
        public void EscribePorElProveedor() {
            KNmNovss bd = Conectar(Puerto);
            Sql(bd, "CREATE TABLE ESCRITURA(ID INTEGER PRIMARY KEY, VALOR)");
            int errores;
            object delta = new object[] { new object[] { 1L, 10L }, new object[] { 2L, 20L } };
            Assert.Equal(DBNull.Value, bd.AS_ApplyUpdates("ESCRITURA", delta, -1, out errores, ref owner));
            Assert.Equal(0, errores);
            // The one-value row fails the two-column INSERT OR REPLACE and gives the single error
            // message, while (1, 11) replaces the row with ID 1.
            delta = new object[] { new object[] { 3L }, new object[] { 1L, 11L } };
            Assert.Single((object[])bd.AS_ApplyUpdates("ESCRITURA", delta, -1, out errores, ref owner));
            Assert.Equal(1, errores);
            object parametros = new object[] { 5L, 2L };
            // Binds 5 to ?1 and 2 to ?2, so row 2 goes from 20 to 100 while row 1 keeps the 11 set
            // above.
            bd.AS_Execute("ESCRITURA", "UPDATE ESCRITURA SET VALOR = VALOR * ?1 WHERE ID = ?2", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, 11L }, new object[] { 2L, 100L } }, Sql(bd, "SELECT * FROM ESCRITURA"));
        }

        [Fact]
        public void EjecutarSQLDevuelveLasFilasOElError() {
            KNmNovss bd = Conectar(Puerto);
            // Values after the SQL text bind to ?1 and ?2, so 2 + 3 gives one row holding 5L; the
            // misspelled SELEC then fails with result 1 and SQLite's syntax error message.
            Assert.Equal(0, bd.EjecutarSQL(new object[] { "SELECT ?1 + ?2", 2L, 3L }, out datos, out error));
            Assert.Equal(new object[] { new object[] { 5L } }, datos);
            Assert.Equal(1, bd.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void GenericDevuelveLaEmpresaAsignada() {
            KNmNovss bd = Conectar(Puerto);
            bd.AsignaEmpresa(new object[] { "E01" });
            Assert.Equal(1, bd.Generic(DBNull.Value, out datos));
            Assert.Equal(new object[] { "E01", "" }, datos);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaFechaDelServidor() {
            // The server time must fall within the minute before the test's own current time.
            Assert.InRange(Conectar(Puerto).BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void BuscarPathProgramaArregloYActualizarSalidas() {
            KNmNovss bd = Conectar(Puerto);
            bd.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "/p", "A", "ana", out datos);
            Assert.Equal(new object[] { "NM01 /p", "NM02 /p" }, datos);
            bd.ActualizarSalidas("NM99");
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql(bd, "SELECT USUARIO FROM SALIDAS WHERE PROGRAMA = 'NM99'"));
        }

        [Fact]
        public void GenerarRMTDevuelveElNumeroDeDatos() {
            Assert.Equal(3, Conectar(Puerto).GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void ReconectaTrasPerderLaSesion() {
            // This server has a 2-second idle timeout, and each 3-second pause outlasts it, so
            // Sesion's read times out and the connection closes. The first read is expected to
            // still find row 7, which lives in the shared database, and the DELETE after the
            // second pause is expected to throw.
            KNmNovss bd = Conectar(Servidor.Escuchar(0, 2));
            Sql(bd, "CREATE TABLE RECONEXION(ID)");
            Sql(bd, "INSERT INTO RECONEXION VALUES (7)");
            Thread.Sleep(3000);
            object parametros = DBNull.Value;
            int recsOut;
            Assert.Equal(new object[] { new object[] { 7L } }, bd.AS_GetRecords("RECONEXION", -1, out recsOut, 0, "", ref parametros, ref owner));
            Thread.Sleep(3000);
            parametros = DBNull.Value;
            Assert.Throws<COMException>(() => bd.AS_Execute("RECONEXION", "DELETE FROM RECONEXION", ref parametros, ref owner));
        }

        [Fact]
        public void LasFallasDelServidorLleganComoCOMException() {
            KNmNovss bd = Conectar(Puerto);
            object parametros = DBNull.Value;
            int recsOut;
            // A missing table reaches the caller as a COMException carrying SQLite's message, and
            // a client that never logged in gets Validar's message unchanged.
            Assert.Contains("no such table: NINGUNA", Assert.Throws<COMException>(() => bd.AS_GetRecords("NINGUNA", -1, out recsOut, 0, "", ref parametros, ref owner)).Message);
            KNmNovss sinLogin = new KNmNovss();
            sinLogin.Set_Appserver("127.0.0.1:" + Puerto, "KNmNovssWCF");
            Assert.Equal("La sesion no ha iniciado", Assert.Throws<COMException>(() => sinLogin.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void DisposeCierraLaConexion() {
            KNmNovss bd = Conectar(Puerto);
            bd.Dispose();
            // After Dispose, any further call is expected to throw a COMException.
            Assert.Throws<COMException>(() => bd.GenerarRMT(new object[0]));
        }
    }
}
