using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a session channel of contract T to the Kactus application server at server:port.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string server, string port)
        {
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + server + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), direccion).CreateChannel();
        }
    }
}
