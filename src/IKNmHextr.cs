/*
 * Declares the COM contract, with a fixed interface GUID, that KNmHextr exposes next to the
 * provider calls: setting the server, logging in, generic and SQL calls, reading the server date,
 * and several operations that take object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmHextrBD
{
    #region Interface
    [ComVisible(true), Guid("FCA4F607-2029-4A3A-AB90-9956C4D5DBAC")]
    public interface IKNmHextr
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out,out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);  
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    #endregion
}
