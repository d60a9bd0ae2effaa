/*
 * Declares the COM-visible contract, fixed by its GUID, that KNmFsaps implements for COM clients.
 * Arguments and results are typed object so they cross COM as variants; KNmFsaps casts them to the
 * object[] shapes the service expects.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmFsapsBD
{
     [ComVisible(true)]
     [Guid("9DF901BB-1FE0-421A-AA98-30DEA759ACE7")]
    public interface IComAppServer 
    {
        void Set_Appserver(string baseAddress, string serviceName);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
