/*
 * Wraps a session-based WCF channel in a COM class, so COM clients can use both the provider
 * operations of Midas.IAppServer and the operations of IKNmHextr. Set_Appserver must run first. It
 * stores the host and port and builds the channel in com. Every other method forwards its
 * arguments to that channel, turning COM inputs such as DBNull or single values into the object
 * arrays the service contract expects. Service faults and other errors are rethrown as
 * COMException. On a lost connection, several methods call InicializaServer, which rebuilds the
 * channel from the stored host and port and repeats the last ProgramLogin with its stored input,
 * and then they send the call once more.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmHextrBD
{
    /// <summary>
    /// Descripción breve de KNmHextr.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("2C578806-EC2D-4383-9AA4-86BF8F553BF0"), ProgId("KNmHextrBD.KNmHextr")]
    public class KNmHextr : IKNmHextr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy to the service, null until Set_Appserver runs. Any call made before then fails
        /// inside its try block and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IKNmHextrWCF com;
        #region Session ApplyUpdates
        /// <summary>
        /// Input of the last ProgramLogin call, kept so InicializaServer can log in again with the
        /// same data after the channel is rebuilt.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of the login that InicializaServer repeats; g_Txterror
        /// becomes the exception text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server host name and TCP port, kept from the last Set_Appserver so InicializaServer can
        /// rebuild the channel with them.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;
        #endregion

        /// <summary>
        /// Text added after the exception type name for timeouts and, in several methods, for lost
        /// connections, in place of the original exception message.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation through the ProgId needs a public parameterless constructor. No channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KNmHextr()	{   }

        /***************************************************/
        /**** Funciones que realiza la operación del CDS ***/
        /***************************************************/
        #region Implementacion de la interfaz Midas::IAppServer
        public object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object obj;
            try
            {
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced with DBNull.Value, which COM interop passes to the
                // caller as a null variant instead of an empty one.
                return (obj == null) ? System.DBNull.Value : obj;
            }
            catch (FaultException e)
            {
                // FaultException derives from CommunicationException, so its handler comes first
                // and keeps service faults from being treated as lost connections and retried;
                // only their message is kept.
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again, then sends the same delta once more. An
                // exception from this retry is not caught by the sibling handlers and leaves the
                // method unwrapped.
                InicializaServer();
                obj = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (obj == null) ? System.DBNull.Value : obj;
            }
            catch (System.TimeoutException e)
            {
                // The server may already have applied the delta, so it is not sent again.
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other error is reported with its full type name placed directly before its
                // message, with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] parametros;
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives a one-element array holding "".
            if (Params is System.DBNull)
            {
                Params = "";
            }

            // An object array is passed on as it is; any other value is wrapped, e.g. Params = 5
            // is sent as {5}.
            if (Params is System.Object[] && !(Params is System.DBNull))
            {
                parametros = (System.Object[])Params;
            }
            else
            {
                parametros = new Object[1];
                parametros[0] = Params;
            }
            object valorRetorno;
            try
            {
                valorRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // Whatever the service writes back into parametros is dropped; on success the
                // caller's Params comes back as an empty string.
                Params = "";
                return valorRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                valorRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return valorRetorno;
            }
            catch (System.TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here also reconnects and repeats the read
                // once.
                InicializaServer();
                valorRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return valorRetorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // Any non-DBNull Data is cast to an object array before the try block, so a value of
            // another type throws InvalidCastException itself rather than a COMException. DBNull
            // becomes a one-element array holding an empty string.
            if (!(Data is System.DBNull))
            {
                parametros = (System.Object[])Data;
            }
            else
            {
                parametros = new Object[1];
                parametros[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Same single reconnect-and-retry path as AS_ApplyUpdates; a failure of the retry
                // is not wrapped.
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.TimeoutException e)
            {
                // Timeouts are not retried here. The channel is left as it is and the caller gets
                // the type name followed by the session-timeout text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and asks for the provider names once more.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException e)
            {
                // As in AS_DataRequest, a timeout is reported without reconnecting.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The caller's OwnerData is passed by reference again, so the retry sees whatever
                // the failed attempt left in it.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public Object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // Reconnects and repeats the row request once.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // A lost connection is not retried here; only the exception message is passed on,
                // with no type name.
                throw new COMException(e.Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion
        /*************************************************/
        /*** Funciones generales de conexion a la BD *****/
        /*************************************************/
          #region Funciones Kactus
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so InicializaServer can repeat this login; each later
                // login replaces it.
                g_data_in = p_data_in;
                // The COM caller's variant must hold an object array. The service's output array
                // is handed back as a single object.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int liValue = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return liValue;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            { 
                // Lost connections and timeouts do not throw here. The caller gets 0 as the
                // result, a boxed 0 in p_data_out and the exception message in p_txtError. Both
                // out parameters must be assigned before this return.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (System.TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                // Other errors, including a failed cast of p_data_in, keep only their message.
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// The contract requires a session, so a rebuilt channel starts a new server session, and
        /// the login is repeated before the failed call is sent again. This relies on an earlier
        /// Set_Appserver for the host and port and an earlier ProgramLogin for g_data_in.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            // A login result of 1 stops the retry with the login's error text. ProgramLogin turns
            // a lost connection or timeout into 0, so those cases do not throw here and the caller
            // goes on to its retry.
            if (ProgramLogin(g_data_in, out  g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }
       
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametro;
            // DBNull input is sent as a one-element array holding an empty string. Any other value
            // is cast to an object array outside the try block, as in AS_DataRequest.
            if (pDataIN is System.DBNull)
            {
                parametro = new Object[1];
                parametro[0] = "";
            }
            else
            {
                parametro = (object[])pDataIN;
            }

            try
            {
                object[] pDataOUT1;
                int liResultado = com.Generic(parametro, out pDataOUT1);
                pDataOUT = pDataOUT1;
                return liResultado;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // Lost connections are not retried here or in the operations below, except
                // EjecutarSQL. Like timeouts, they report the type name and the session-timeout
                // text.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                // From here on, the type name and the text are separated by two spaces.
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #endregion

        /**********************************************************/
        /*******funciones que son llamadas por excels *************/
        /**********************************************************/
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // The program code is forwarded unchanged, and nothing comes back to the caller.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try block here, so a non-array pArrPrograma is reported
                // as a COMException in the two-space format.
                object[] parametro = (object[])pArrPrograma;
                object[] pDataOUT1;
                com.BuscarPathProgramaArreglo(parametro, pStParams, pStTipUsua, pStCodUsua, out pDataOUT1);
                // The service's output array is handed back to the COM caller as a single object.
                pDataOUT = pDataOUT1;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] parametro = (object[])pDataIN;
                // The service's integer result is returned unchanged.
                return com.GenerarRMT(parametro);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            object[] parametro;
            try
            {
                // A null pDataIN casts to null and is passed on as null.
                parametro = (object[])pDataIN;
                com.AsignaEmpresa(parametro);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Retries once after a lost connection or timeout. The input is cast
        /// again in each handler because the variable from the try block is not in scope there.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parametro = (Object[])pDataIN;
                object[] pDataOUT1;
                int liValorRetorno = com.EjecutarSQL(parametro, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return liValorRetorno;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects and repeats the statement once. A failure of this retry is not
                // wrapped in a COMException, and pStError comes from the retry.
                InicializaServer();
                object[] pDataOUT1;
                object[] parametro = (Object[])pDataIN;
                int liValorRetorno = com.EjecutarSQL(parametro, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return liValorRetorno;
            }
            catch (System.TimeoutException)
            { 
                // A timeout takes the same reconnect-and-retry path as a lost connection.
                InicializaServer();
                object[] pDataOUT1;
                object[] parametro = (Object[])pDataIN;
                int liValorRetorno = com.EjecutarSQL(parametro, out pDataOUT1, out pStError);
                pDataOUT = pDataOUT1;
                return liValorRetorno;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        #region Implementacion Set_AppServer
        /// <summary>
        /// The server's host name (valueA) and TCP port (valueB) are passed straight to
        /// ServiceWrapper to open the channel. They are
        /// stored so InicializaServer can reopen it later. The old channel is replaced without
        /// being closed.
        /// </summary>
        public  void Set_Appserver(string valueA, string valueB)
        {
            g_Servidor = valueA;
            g_Puerto = valueB;

            // Each call creates a new wrapper and channel, so all later calls, including retries,
            // use the host and port given last.
            com = new ServiceWrapper<ServiceReference.IKNmHextrWCF>(valueA, valueB).Channel;
        }
        #endregion
        public void Dispose()
        {
            // Nothing is released if Set_Appserver was never called.
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted. In any
                // other state, Close ends the session in an orderly way.
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
    }
}
