using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the session channel to the application server at address (its host and port) and
    /// service (the service's path), as a COM connection names a computer and a server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string address, string service)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + address + "/" + service));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
