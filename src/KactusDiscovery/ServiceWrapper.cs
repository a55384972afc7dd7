using System;
using System.ServiceModel;

namespace KactusDiscovery {
    /// <summary>
    /// Canal WCF al servicio valueB del servidor de aplicacion valueA (host:puerto)
    ///</summary>
    public class ServiceWrapper<T> {

        public ServiceWrapper(string valueA, string valueB) {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
