using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;
using static KNmHextrBD.Tests.Servidor;

namespace KNmHextrBD.Tests
{
    /// <summary>
    /// One test a job of KNmHextr, through the stand-in server. Each test has its own tables,
    /// since the server's database is shared.
    /// </summary>
    public class KNmHextrTests
    {
        /// <summary>
        /// OwnerData for the IAppServer calls; xUnit builds a new instance for each test, so it
        /// starts null, and AS_Execute leaves its row count here.
        /// </summary>
        private object owner;

        [Fact]
        public void ProgramLogin_DevuelveElUsuario_YRechazaUnUsuarioVacio()
        {
            KNmHextr cliente = Nuevo();
            object datos;
            string pStError;
            // An empty user gives 1, an error text and no data.
            Assert.Equal(1, cliente.ProgramLogin(new object[] { "" }, out datos, out pStError));
            Assert.NotEmpty(pStError);
            Assert.Empty((object[])datos);
            Assert.Equal(0, cliente.ProgramLogin(new object[] { "ana" }, out datos, out pStError));
            Assert.Equal(new object[] { "ana" }, (object[])datos);
        }

        [Fact]
        public void LlamadaAntesDeProgramLogin_DaCOMExceptionConElTextoDelServidor()
        {
            COMException e = Assert.Throws<COMException>(() => Nuevo().BuscarFechaServidor());
            Assert.Contains("ProgramLogin", e.Message);
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaActual()
        {
            // Server and test share one clock, so a minute either way is ample.
            Assert.InRange(Conectar().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void AsignaEmpresaYGeneric_LaEmpresaLlegaAGeneric_YDBNullSeEnviaVacio()
        {
            KNmHextr cliente = Conectar();
            cliente.AsignaEmpresa(new object[] { "07" });
            object datos;
            Assert.Equal(1, cliente.Generic(new object[] { "x" }, out datos));
            // Generic returns the session's user and company ahead of its inputs: "ana" from
            // Conectar, "07" from AsignaEmpresa.
            Assert.Equal(new object[] { "ana", "07", "x" }, (object[])datos);
            // DBNull is sent as one empty value, so the count is still 1 and the last item is "".
            Assert.Equal(1, cliente.Generic(DBNull.Value, out datos));
            Assert.Equal("", ((object[])datos).Last());
        }

        [Fact]
        public void EjecutarSQL_InsertaYLeeFilas_YUnErrorDaMenosUno()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "CREATE TABLE T4(a, b)");
            object datos;
            string pStError;
            // The four values bind in order to the four ? marks, making two rows, so
            // RecordsAffected is 2.
            Assert.Equal(2, cliente.EjecutarSQL(new object[] { "INSERT INTO T4 VALUES (?, ?), (?, ?)", 1, "x", 2, "y" }, out datos, out pStError));
            Assert.Equal(new object[] { "1|x", "2|y" }, Sql(cliente, "SELECT * FROM T4 ORDER BY a"));
            // The misspelled keyword makes SQLite throw; EjecutarSQL catches it and returns -1
            // with the message.
            Assert.Equal(-1, cliente.EjecutarSQL(new object[] { "SELEC 1" }, out datos, out pStError));
            Assert.Contains("syntax error", pStError);
        }

        [Fact]
        public void ActualizarSalidas_GuardaElPrograma()
        {
            KNmHextr cliente = Conectar();
            cliente.ActualizarSalidas("P5");
            // SALIDAS is shared by every test, so the check is limited to this test's code.
            Assert.Single(Sql(cliente, "SELECT codigo FROM SALIDAS WHERE codigo = ?", "P5"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLasRutas_YVacioParaUnoDesconocido()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "INSERT INTO PROGRAMAS VALUES (?, ?), (?, ?)", "P6A", "/a", "P6B", "/b");
            object datos;
            cliente.BuscarPathProgramaArreglo(new object[] { "P6B", "NO", "P6A" }, "", "", "ana", out datos);
            // The unknown code finds no row; Convert.ToString of the null scalar gives "", and the
            // order of the input is kept.
            Assert.Equal(new object[] { "/b", "", "/a" }, (object[])datos);
        }

        [Fact]
        public void GenerarRMT_CuentaUnoMasEnCadaLlamada()
        {
            KNmHextr cliente = Conectar();
            // RMT is shared, so only the step between two calls is checked.
            int liAntes = cliente.GenerarRMT(new object[] { "a", 1 });
            Assert.Equal(liAntes + 1, cliente.GenerarRMT(new object[] { "b", 2 }));
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams_ListanLaTablaYSusColumnas()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "CREATE TABLE T8(codigo, nombre)");
            Midas.IAppServer servidor = cliente;
            Assert.Contains("T8", ((string)servidor.AS_GetProviderNames()).Split('|'));
            Assert.Equal("codigo|nombre", servidor.AS_GetParams("T8", ref owner));
        }

        [Fact]
        public void AS_GetRecords_DaLasFilasLimitadasPorCount_YAceptaParamsDBNull()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "CREATE TABLE T9(a, b)");
            Sql(cliente, "INSERT INTO T9 VALUES (1, 'x'), (2, 'y'), (3, 'z')");
            Midas.IAppServer servidor = cliente;
            int liEnviadas;
            object parametros = new object[] { 2 };
            // Count -1 reads every row; the single parameter 2 binds to the ? and keeps rows 2 and
            // 3.
            Assert.Equal("2|y\n3|z", servidor.AS_GetRecords("T9", -1, out liEnviadas, 0, "SELECT * FROM T9 WHERE a >= ?", ref parametros, ref owner));
            Assert.Equal(2, liEnviadas);
            Assert.Equal("", parametros);
            parametros = DBNull.Value;
            Assert.Equal("1|x", servidor.AS_GetRecords("T9", 1, out liEnviadas, 0, null, ref parametros, ref owner));
            Assert.Equal(1, liEnviadas);
            Assert.Equal("", parametros);
        }

        [Fact]
        public void AS_RowRequestYAS_DataRequest_DanLaFilaYLosDatos()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "CREATE TABLE T10(a, b)");
            Sql(cliente, "INSERT INTO T10 VALUES (1, 'x'), (2, 'y')");
            Midas.IAppServer servidor = cliente;
            // A row matches when its first value, as text, equals Row: 2 gives "2|y".
            Assert.Equal("2|y", servidor.AS_RowRequest("T10", 2, 0, ref owner));
            Assert.Null(servidor.AS_RowRequest("T10", 9, 0, ref owner));
            Assert.Equal("T10|a|1", servidor.AS_DataRequest("T10", new object[] { "a", 1 }));
            // DBNull arrives as empty Data, leaving only the provider name and a trailing '|'.
            Assert.Equal("T10|", servidor.AS_DataRequest("T10", DBNull.Value));
        }

        [Fact]
        public void AS_ApplyUpdates_SinErroresDaDBNull_YCuentaLasLineasFallidas()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "CREATE TABLE T11(a, b)");
            Midas.IAppServer servidor = cliente;
            int liErrores;
            Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates("T11", "1|x\n2|y", 0, out liErrores, ref owner));
            Assert.Equal(0, liErrores);
            int liEnviadas;
            object parametros = DBNull.Value;
            Assert.Equal("1|x\n2|y", servidor.AS_GetRecords("T11", -1, out liEnviadas, 0, "", ref parametros, ref owner));
            // "4|w|sobra" has three values for two columns, so its insert fails and is counted,
            // while "3|z" still goes in.
            Assert.NotEqual(DBNull.Value, servidor.AS_ApplyUpdates("T11", "3|z\n4|w|sobra", 0, out liErrores, ref owner));
            Assert.Equal(1, liErrores);

            // The trigger keeps the server busy past a one-second timeout: the delta it then applies
            // is not sent again.
            Sql(cliente, "CREATE TRIGGER L11 AFTER INSERT ON T11 BEGIN SELECT (WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 20000000) SELECT COUNT(*) FROM c); END");
            ((IContextChannel)typeof(KNmHextr).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cliente)).OperationTimeout = TimeSpan.FromSeconds(1);
            // The trigger's recursive count outlasts the one-second timeout, so the call fails on
            // the client side.
            Assert.Throws<COMException>(() => servidor.AS_ApplyUpdates("T11", "5|v", 0, out liErrores, ref owner));
            // Delta values are bound as text, hence '5'. The same client still serves this call
            // after the timeout.
            Assert.Equal(new object[] { "1" }, Sql(cliente, "SELECT COUNT(*) FROM T11 WHERE a = '5'"));
        }

        [Fact]
        public void AS_Execute_DevuelveLasFilasAfectadasEnOwnerData()
        {
            KNmHextr cliente = Conectar();
            Sql(cliente, "CREATE TABLE T12(a)");
            Sql(cliente, "INSERT INTO T12 VALUES (1), (1), (2)");
            // A non-null Params is bound as the one value of the ? mark; two rows have a = 1.
            object parametros = 1;
            ((Midas.IAppServer)cliente).AS_Execute("T12", "DELETE FROM T12 WHERE a = ?", ref parametros, ref owner);
            Assert.Equal(2, owner);
        }

        [Fact]
        public void Dispose_UnaLlamadaDespuesNoLlegaAlServidor()
        {
            KNmHextr cliente = Conectar();
            cliente.Dispose();
            COMException e = Assert.Throws<COMException>(() => cliente.BuscarFechaServidor());
            // The disposed client's call fails, and its message names ObjectDisposedException.
            Assert.Contains("ObjectDisposedException", e.Message);
        }
    }
}
