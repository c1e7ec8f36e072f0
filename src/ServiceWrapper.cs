using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the channel to the application server at the given host name and TCP port; the
    /// address ends in the contract name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> fabrica;

        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            string pStContrato = typeof(T).Name.Substring(1);
            fabrica = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + pStContrato));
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
