// Stand-in for the application server behind IKNmHextrWCF: the real one is a whole business back
// end that can't be had here. It lets the library's code run: every answer is computed from what
// it is sent and from its own state, one SQLite database in memory shared by every session.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmHextrBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    /// <summary>
    /// One instance a session. Exception details go in the faults because under Mono the text of
    /// a FaultException reaches the client only with them.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmHextrWCF : IKNmHextrWCF
    {
        /// <summary>
        /// Seconds a session may stay idle; a call after that aborts its channel.
        /// </summary>
        public static int SegundosInactividad = 600;

        /// <summary>
        /// The one connection of every session; calls on it are made under its lock.
        /// </summary>
        private static readonly SqliteConnection conexion = AbrirBaseDatos();

        private string g_usuario;
        private string g_empresa;
        private DateTime g_ultimaLlamada;

        /// <summary>
        /// Arguments: port (8090) and idle seconds (600). Stays up until it is killed.
        /// </summary>
        public static void Main(string[] args)
        {
            int liPuerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
            if (args.Length > 1)
            {
                SegundosInactividad = int.Parse(args[1]);
            }
            ServiceHost servidor = Abrir(liPuerto);
            Console.WriteLine("Escuchando en " + servidor.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the host at the address that ServiceWrapper builds for this contract.
        /// </summary>
        public static ServiceHost Abrir(int liPuerto)
        {
            ServiceHost servidor = new ServiceHost(typeof(KNmHextrWCF));
            servidor.AddServiceEndpoint(typeof(IKNmHextrWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + liPuerto + "/KNmHextrWCF");
            servidor.Open();
            return servidor;
        }

        private static SqliteConnection AbrirBaseDatos()
        {
            SqliteConnection bd = new SqliteConnection("Data Source=:memory:");
            bd.Open();
            using (SqliteCommand comando = new SqliteCommand(
                "CREATE TABLE PROGRAMAS(codigo, ruta); CREATE TABLE SALIDAS(codigo, fecha); CREATE TABLE RMT(datos)", bd))
            {
                comando.ExecuteNonQuery();
            }
            return bd;
        }

        /// <summary>
        /// The statement with the values bound in order to its ? marks.
        /// </summary>
        private static SqliteCommand Comando(string pStSql, IEnumerable<object> parametros)
        {
            SqliteCommand comando = new SqliteCommand(pStSql, conexion);
            foreach (object valor in parametros)
            {
                comando.Parameters.Add(new SqliteParameter { Value = valor });
            }
            return comando;
        }

        private static int Ejecutar(string pStSql, params object[] parametros)
        {
            using (SqliteCommand comando = Comando(pStSql, parametros))
            {
                return comando.ExecuteNonQuery();
            }
        }

        private static object Escalar(string pStSql, params object[] parametros)
        {
            using (SqliteCommand comando = Comando(pStSql, parametros))
            {
                return comando.ExecuteScalar();
            }
        }

        /// <summary>
        /// Rows as text, a row being its values joined by '|'; at most liMaximo (-1: all).
        /// </summary>
        private static List<string> Filas(SqliteDataReader lector, int liMaximo)
        {
            List<string> filas = new List<string>();
            object[] valores = new object[lector.FieldCount];
            while ((liMaximo < 0 || filas.Count < liMaximo) && lector.Read())
            {
                lector.GetValues(valores);
                filas.Add(string.Join("|", valores));
            }
            return filas;
        }

        private static List<string> Consulta(string pStSql, int liMaximo, params object[] parametros)
        {
            using (SqliteCommand comando = Comando(pStSql, parametros))
            using (SqliteDataReader lector = comando.ExecuteReader())
            {
                return Filas(lector, liMaximo);
            }
        }

        /// <summary>
        /// Run first by every operation but ProgramLogin: refuses a session that has not logged
        /// in, aborts one idle for too long (the client gets a TimeoutException) and stamps the
        /// time of the call.
        /// </summary>
        private void Verificar()
        {
            if (g_usuario == null)
            {
                throw new FaultException("La sesión no ha iniciado: llame primero a ProgramLogin");
            }
            if ((DateTime.Now - g_ultimaLlamada).TotalSeconds > SegundosInactividad)
            {
                OperationContext.Current.Channel.Abort();
                throw new TimeoutException("El tiempo de inactividad de la sesión ha sido superado");
            }
            g_ultimaLlamada = DateTime.Now;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string usuario = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = new object[0];
            if (usuario == "")
            {
                pStError = "Usuario no válido: indique el usuario para ingresar";
                return 1;
            }
            g_usuario = usuario;
            g_ultimaLlamada = DateTime.Now;
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        /// <summary>
        /// pDataIN[0] is the statement, the rest the values of its ? marks.
        /// </summary>
        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            pDataOUT = new object[0];
            pStError = "";
            lock (conexion)
            {
                try
                {
                    using (SqliteCommand comando = Comando((string)pDataIN[0], pDataIN.Skip(1)))
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        if (lector.FieldCount == 0)
                        {
                            return lector.RecordsAffected;
                        }
                        pDataOUT = Filas(lector, -1).ToArray<object>();
                        return pDataOUT.Length;
                    }
                }
                catch (SqliteException e)
                {
                    pStError = e.Message;
                    return -1;
                }
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            lock (conexion)
            {
                Ejecutar("INSERT INTO SALIDAS(codigo, fecha) VALUES (?, ?)", pStCodProg, DateTime.Now);
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            lock (conexion)
            {
                pDataOUT = pArrPrograma
                    .Select(codigo => (object)Convert.ToString(Escalar("SELECT ruta FROM PROGRAMAS WHERE codigo = ?", codigo)))
                    .ToArray();
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            lock (conexion)
            {
                Ejecutar("INSERT INTO RMT(datos) VALUES (?)", string.Join("|", pDataIN));
                return Convert.ToInt32(Escalar("SELECT COUNT(*) FROM RMT"));
            }
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            lock (conexion)
            {
                return string.Join("|", Consulta("SELECT name FROM sqlite_master WHERE type = 'table'", -1));
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Verificar();
            lock (conexion)
            {
                return string.Join("|", Consulta("SELECT name FROM pragma_table_info(?)", -1, ProviderName));
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Verificar();
            string sql = string.IsNullOrEmpty(CommandText) ? "SELECT * FROM " + ProviderName : CommandText;
            lock (conexion)
            {
                List<string> filas = Consulta(sql, Count, Params);
                RecsOut = filas.Count;
                return string.Join("\n", filas);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Verificar();
            lock (conexion)
            {
                return Consulta("SELECT * FROM " + ProviderName, -1)
                    .FirstOrDefault(fila => fila.Split('|')[0] == Convert.ToString(Row));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Verificar();
            return string.Join("|", new object[] { ProviderName }.Concat(Data));
        }

        /// <summary>
        /// Delta is text, a line a row, values joined by '|'; each line is inserted into the table.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Verificar();
            List<string> errores = new List<string>();
            lock (conexion)
            {
                foreach (string linea in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] valores = linea.Split('|');
                    try
                    {
                        Ejecutar("INSERT INTO " + ProviderName + " VALUES (" + string.Join(", ", valores.Select(valor => "?")) + ")", valores);
                    }
                    catch (SqliteException e)
                    {
                        errores.Add(e.Message);
                    }
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : string.Join("\n", errores);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Verificar();
            lock (conexion)
            {
                OwnerData = Ejecutar(CommandText, Params == null ? new object[0] : new[] { Params });
            }
        }
    }
}
