using System;
using System.Runtime.InteropServices;

namespace KNmClideBD
{
    [Guid("DC9D90C2-A839-4F98-A56D-EB26B4EE7DD8")]
    [ComVisible(true)]
    public interface IKNmClide
    {

        /// <summary>
        /// Must be called before any other member, because every call goes through the channel this
        /// creates.
        /// </summary>
        void Set_Appserver(string host, string port);

        
        /// <summary>
        /// The payload must be an object[] at run time. Connection failures give 1 plus error text
        /// instead of a COM error, as a refused login does.
        /// </summary>
        int ProgramLogin(object p_data_in, out  object p_data_out, out string p_txtError);


        int Generic(object pDataIN, out object pDataOUT );

        void AsignaEmpresa(object pDataIN);


        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(
            object pArrPrograma ,
            string pStParams ,
            string pStTipUsua ,
            string pStCodUsua ,
            out  object pDataOUT
            );

        int GenerarRMT(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
