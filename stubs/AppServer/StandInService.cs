// The stand-in application server's operations: plain answers computed from what the caller sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmClideBD.ServiceReference;

namespace AppServer
{
    class StandInService : IKNmClideWCF
    {
        readonly List<string> providers = new List<string>();

        string Provider(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new FaultException("No existe el proveedor: el nombre está vacío");
            }
            if (!providers.Contains(name))
            {
                providers.Add(name);
            }
            return name;
        }

        // 1 and the error when the first item is missing; else 0 and the data back.
        static int Echo(object[] pDataIN, string missing, out object[] pDataOUT, out string pStError)
        {
            bool empty = pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(Convert.ToString(pDataIN[0]));
            pDataOUT = empty ? new object[0] : pDataIN;
            pStError = empty ? missing : "";
            return empty ? 1 : 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Provider(ProviderName);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Params.Length;
            return new object[] { Provider(ProviderName), CommandText }.Concat(Params).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Provider(ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            return providers.ToArray<object>();
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return new object[] { Provider(ProviderName) };
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Provider(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Provider(ProviderName);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo(pDataIN, "Falta el usuario", out pDataOUT, out pStError);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("Falta el código del programa");
            }
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo(pDataIN, "Falta el texto SQL", out pDataOUT, out pStError);
        }
    }
}
