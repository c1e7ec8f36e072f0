using System.Runtime.InteropServices;
using System.Threading;
using AppServer;
using Xunit;
using static KNmHextrBD.Tests.Servidor;

namespace KNmHextrBD.Tests
{
    /// <summary>
    /// Tests that lower the stand-in's idle seconds run alone, after the others.
    /// </summary>
    [CollectionDefinition("Inactividad", DisableParallelization = true)]
    public class Inactividad
    {
    }

    [Collection("Inactividad")]
    public class InactividadTests
    {
        private const string Mensaje = "El tiempo de inactividad ha sido superado";

        [Fact]
        public void SesionInactiva_EjecutarSQLYAS_GetRecordsReingresan_GenericYAS_GetProviderNamesAvisan()
        {
            KNmHextr cliente = Conectar();
            Midas.IAppServer servidor = cliente;
            Sql(cliente, "CREATE TABLE TI(a)");
            // Two seconds, so each three-second sleep below leaves the session idle past the
            // limit.
            KNmHextrWCF.SegundosInactividad = 2;
            try
            {
                Thread.Sleep(3000);
                Assert.Equal(new object[] { "0" }, Sql(cliente, "SELECT COUNT(*) FROM TI"));
                Thread.Sleep(3000);
                int liEnviadas;
                object parametros = "";
                object owner = null;
                Assert.Equal("", servidor.AS_GetRecords("TI", -1, out liEnviadas, 0, "", ref parametros, ref owner));
                Thread.Sleep(3000);
                object datos;
                Assert.Contains(Mensaje, Assert.Throws<COMException>(() => cliente.Generic(new object[] { "x" }, out datos)).Message);

                // Logs the same client in again before the next lapse.
                Conectar(cliente);
                Thread.Sleep(3000);
                Assert.Contains(Mensaje, Assert.Throws<COMException>(() => servidor.AS_GetProviderNames()).Message);

                Conectar(cliente);
                Assert.Contains("TI", (string)servidor.AS_GetProviderNames());
            }
            finally
            {
                KNmHextrWCF.SegundosInactividad = 600;
            }
        }
    }
}
