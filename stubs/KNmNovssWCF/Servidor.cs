// Stand-in for the Kactus application server: serves the KNmNovssWCF service (contract
// IAppServerService) over WCF net.tcp on 127.0.0.1, speaking the .NET Message Framing protocol
// with SecurityMode.None and the binary session encoding, one connection a session.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using AppServerBridge.ServiceReference;

namespace KNmNovssWCF {
    public static class Servidor {
        const string Ns = "http://kactus";

        public static void Main(string[] args) {
            int puerto = Escuchar(args.Length > 0 ? int.Parse(args[0]) : 8090, args.Length > 1 ? int.Parse(args[1]) : 600);
            Console.WriteLine("net.tcp://127.0.0.1:" + puerto + "/KNmNovssWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Escucha en 127.0.0.1:puerto (0: uno libre) y devuelve el puerto
        ///</summary>
        public static int Escuchar(int puerto, int inactividad) {
            TcpListener listener = new TcpListener(IPAddress.Loopback, puerto);
            listener.Start();
            Task.Run(async () => {
                while (true) {
                    TcpClient cliente = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Sesion(cliente, inactividad));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Sesion(TcpClient cliente, int inactividad) {
            using (cliente) {
                NetworkStream s = cliente.GetStream();
                s.ReadTimeout = inactividad * 1000;
                try {
                    string via = null;
                    for (int r; (r = s.ReadByte()) != 0x0C; ) {
                        // Version, mode and known-encoding records are read and dropped without
                        // any check, whereas a WCF net.tcp listener answers an unsupported
                        // version, mode or encoding with a framing fault.
                        if (r == 0x00) Leer(s, 2);
                        else if (r == 0x01 || r == 0x03) Leer(s, 1);
                        else if (r == 0x02) via = Encoding.UTF8.GetString(Leer(s, Longitud(s)));
                        else return;
                    }
                    if (new Uri(via).AbsolutePath != "/KNmNovssWCF") {
                        Escribir(s, 0x08, Encoding.UTF8.GetBytes("http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound"));
                        return;
                    }
                    s.WriteByte(0x0B);
                    MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                    BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
                    Servicio servicio = new Servicio();
                    while (s.ReadByte() == 0x06) {
                        Message respuesta = Despachar(servicio, encoder.ReadMessage(new ArraySegment<byte>(Leer(s, Longitud(s))), buffers));
                        ArraySegment<byte> datos = encoder.WriteMessage(respuesta, int.MaxValue, buffers);
                        Escribir(s, 0x06, datos.ToArray());
                    }
                    s.WriteByte(0x07);
                }
                catch (IOException) {
                }
            }
        }

        static int Longitud(Stream s) {
            int n = 0;
            for (int b, i = 0; ; i += 7) {
                b = s.ReadByte();
                if (b < 0) throw new IOException();
                n |= (b & 0x7F) << i;
                if (b < 0x80) return n;
            }
        }

        static byte[] Leer(Stream s, int n) {
            byte[] datos = new byte[n];
            s.ReadExactly(datos);
            return datos;
        }

        static void Escribir(Stream s, byte tipo, byte[] datos) {
            s.WriteByte(tipo);
            for (uint n = (uint)datos.Length; ; n >>= 7) {
                if (n < 0x80) { s.WriteByte((byte)n); break; }
                s.WriteByte((byte)(n | 0x80));
            }
            s.Write(datos);
        }

        static DataContractSerializer Serializador(Type tipo, string nombre) {
            return new DataContractSerializer(tipo.IsByRef ? tipo.GetElementType() : tipo, nombre, Ns, new[] { typeof(object[]) });
        }

        /// <summary>
        /// Llama la operacion del mensaje en el servicio de la sesion y arma la respuesta o la falla
        ///</summary>
        static Message Despachar(Servicio servicio, Message pedido) {
            string op = pedido.Headers.Action.Substring(pedido.Headers.Action.LastIndexOf('/') + 1);
            MethodInfo metodo = typeof(IAppServerService).GetMethod(op);
            ParameterInfo[] parametros = metodo.GetParameters();
            object[] args = new object[parametros.Length];
            XmlDictionaryReader cuerpo = pedido.GetReaderAtBodyContents();
            cuerpo.ReadStartElement(op, Ns);
            foreach (ParameterInfo p in parametros)
                if (!p.IsOut) {
                    cuerpo.MoveToContent();
                    args[p.Position] = Serializador(p.ParameterType, p.Name).ReadObject(cuerpo, true);
                }
            Message respuesta;
            try {
                object resultado = metodo.Invoke(servicio, args);
                respuesta = Message.CreateMessage(pedido.Version, pedido.Headers.Action + "Response", new Cuerpo(op, metodo, resultado, args));
            }
            catch (TargetInvocationException e) {
                // The service exception's own message goes back as the fault reason, whereas a WCF
                // service by default sends a generic internal-error fault unless exception detail
                // is included in faults.
                respuesta = Message.CreateMessage(pedido.Version, new System.ServiceModel.FaultCode("Receiver"), e.InnerException.Message, null);
            }
            respuesta.Headers.RelatesTo = pedido.Headers.MessageId;
            return respuesta;
        }

        /// <summary>
        /// Cuerpo de la respuesta: OPResult y luego cada parametro out y ref, en orden
        ///</summary>
        class Cuerpo : BodyWriter {
            private string op;
            private MethodInfo metodo;
            private object resultado;
            private object[] args;

            public Cuerpo(string op, MethodInfo metodo, object resultado, object[] args) : base(true) {
                this.op = op;
                this.metodo = metodo;
                this.resultado = resultado;
                this.args = args;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter w) {
                w.WriteStartElement(op + "Response", Ns);
                if (metodo.ReturnType != typeof(void))
                    Serializador(metodo.ReturnType, op + "Result").WriteObject(w, resultado);
                foreach (ParameterInfo p in metodo.GetParameters())
                    if (p.ParameterType.IsByRef)
                        Serializador(p.ParameterType, p.Name).WriteObject(w, args[p.Position]);
                w.WriteEndElement();
            }
        }
    }
}
