using System.Net;
using System.Net.Sockets;
using KNmHextrBD;
using Xunit;

namespace KNmHextrBD.Tests
{
    /// <summary>
    /// Hosts the stand-in server once, in-process, on a free port of this machine, and reaches it
    /// through KNmHextr as a COM client would.
    /// </summary>
    public static class Servidor
    {
        private static readonly string puerto = Abrir();

        private static string Abrir()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int liPuerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            AppServer.KNmHextrWCF.Abrir(liPuerto);
            return liPuerto.ToString();
        }

        public static KNmHextr Nuevo(KNmHextr cliente = null)
        {
            cliente = cliente ?? new KNmHextr();
            cliente.Set_Appserver("localhost", puerto);
            return cliente;
        }

        /// <summary>
        /// Set_Appserver and ProgramLogin, on a new client or on the one given.
        /// </summary>
        public static KNmHextr Conectar(KNmHextr cliente = null)
        {
            cliente = Nuevo(cliente);
            object datos;
            string pStError;
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out pStError));
            return cliente;
        }

        /// <summary>
        /// Runs a statement through EjecutarSQL and gives its rows.
        /// </summary>
        public static object[] Sql(KNmHextr cliente, params object[] pDataIN)
        {
            object datos;
            string pStError;
            Assert.True(cliente.EjecutarSQL(pDataIN, out datos, out pStError) >= 0, pStError);
            return (object[])datos;
        }
    }
}
