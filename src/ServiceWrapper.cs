using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the client channel of a WCF contract over net.tcp to the application server at
    /// net.tcp://HOST:PORT/NAME, NAME being the contract's name without its leading "I".
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly string host;
        private readonly string port;

        /// <param name="host">Host name or address of the application server.</param>
        /// <param name="port">Its port.</param>
        public ServiceWrapper(string host, string port)
        {
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// A new channel to the server; it is also an IClientChannel.
        /// </summary>
        public T Channel
        {
            get
            {
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                EndpointAddress address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1));
                return new ChannelFactory<T>(binding, address).CreateChannel();
            }
        }
    }
}
