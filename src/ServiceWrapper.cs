using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the application server. valueA is the server's host name and valueB
    /// its TCP port; the address ends in the contract name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> fabrica;

        public ServiceWrapper(string valueA, string valueB)
        {
            string pStContrato = typeof(T).Name.Substring(1);
            fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + pStContrato));
        }

        /// <summary>
        /// A new channel of the factory; it is also an IClientChannel.
        /// </summary>
        public T Channel
        {
            get
            {
                return fabrica.CreateChannel();
            }
        }
    }
}
