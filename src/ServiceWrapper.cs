using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the session channel to the application server: valueA is its host and port, valueB
    /// the service's path, as a COM connection names a computer and a server.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
        }

        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
