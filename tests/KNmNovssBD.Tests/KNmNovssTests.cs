using System.Net;
using System.Net.Sockets;
using KNmNovssBD;
using Xunit;

namespace KNmNovssBD.Tests {
    public class KNmNovssTests {

        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroYElError() {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            KNmNovss bd = new KNmNovss();
            bd.Set_Appserver("127.0.0.1:" + puerto, "KNmNovssWCF");
            object datos;
            string error;
            Assert.Equal(0, bd.ProgramLogin(new object[] { "ana" }, out datos, out error));
            Assert.Contains("127.0.0.1:" + puerto, error);
        }
    }
}
