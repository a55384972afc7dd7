using System;
using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Canal WCF al servicio del servidor de aplicacion: net.tcp://servidor/servicio, servidor como host:puerto
    ///</summary>
    public class ServiceWrapper<T> {

        /// <summary>
        /// servidor is host:port. The binding has no transport security, so the service must use
        /// SecurityMode.None as well.
        /// </summary>
        public ServiceWrapper(string servidor, string servicio) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + "/" + servicio));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
