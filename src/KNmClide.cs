/*
 * Lets COM clients call a WCF service through one session channel, covering both a Midas-style
 * app-server interface and a set of application calls. Set_Appserver builds the channel and must
 * be called first, and ProgramLogin should follow, because both store the host, port and login
 * payload in fields. When a call meets a broken channel, the methods that reconnect run
 * InicializaServer, which rebuilds the channel from those fields, logs in again and lets the call
 * be sent once more. WCF errors reach the caller as COMExceptions, except that ProgramLogin
 * returns 1 for connection failures. Dispose closes the channel, or aborts it if it has faulted.
 */
using System;
using KNmClideBD.ServiceReference;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
namespace KNmClideBD
{
    /// <summary>
    /// COM clients create this class through its ProgId. AutoDual exposes all public members,
    /// including the Midas and IDisposable ones, on a dual class interface.
    /// </summary>
    [Guid("381AF640-D80E-45C6-93BA-D90F3A587A43")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmClideBD.KNmClide")]
    public class KNmClide : IKNmClide , Midas.IAppServer , IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. Any call made before then throws a
        /// NullReferenceException, which the catch-all handlers wrap in a COMException. The code
        /// casts it to IClientChannel to abort or close it.
        /// </summary>
        IKNmClideWCF com; 
        /// <summary>
        /// Appended straight after the exception's type name. The Midas methods add no separator,
        /// so the text reads "System.TimeoutExceptionEl tiempo..."; the IKNmClide methods put two
        /// spaces between the two parts.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Holds the last payload ProgramLogin was given, so InicializaServer can log in again with
        /// the same credentials and no input from the caller.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Kept so InicializaServer can rebuild the channel to the same endpoint.
        /// </summary>
        string g_host;
        string g_port;
 

        /// <summary>
        /// Leaves the instance with no channel; COM requires a public parameterless constructor to
        /// create it.
        /// </summary>
        public KNmClide()
        {
        }

        /// <summary>
        /// Set_Appserver and ProgramLogin must have run earlier, because both the endpoint and the
        /// login payload come from fields. The reply data and error text are written into
        /// g_data_out and g_Txterror and never reach the caller of the method that is reconnecting.
        /// </summary>
        private void InicializaServer()
        {
            // Aborts the old channel before opening a new one, so the login below runs on a fresh
            // session.
            Set_Appserver(g_host, g_port);
            // Login
            int linRetorno = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // ProgramLogin returns 1 both when the server refuses the login and when the
            // connection fails. Either way the reconnect ends in a COMException carrying that
            // text, and the caller's original call is not retried.
            if (linRetorno == 1)
            {
                throw new COMException(g_Txterror);
            }

        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // Each call replaces the channel, and the previous one is aborted, as it is usually
            // broken or faulted when InicializaServer gets here.
            // The endpoint values are kept so InicializaServer can rebuild the channel later.
            if (com != null) { ((System.ServiceModel.IClientChannel)com).Abort(); }
            com = new ServiceWrapper<IKNmClideWCF>(host, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Midas.IAppServer

        public object AS_ApplyUpdates(string ProviderName,
        object Delta,
        int MaxErrors,
        out int ErrorCount,
        ref object OwnerData)
        {
            // Fault, broken channel and timeout are each handled on their own. Server faults pass
            // their message through, while the two connection errors reconnect. Only a broken
            // channel retries once: after a timeout the server may already have applied the delta.
            object retorno;
         // FaultException must be caught before CommunicationException because it derives from it.
         // TimeoutException is not a CommunicationException, so it needs its own handler.
         try{ 
               retorno =   this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
               // A null result would reach COM as an empty variant. DBNull.Value reaches it as a
               // null variant.
               if (retorno == null) { return DBNull.Value; }
               return retorno;
         }
         catch(FaultException ex){//Cuando hay un error en el servidor.
               throw new COMException(ex.Message);
         }catch(CommunicationException){//El canal de comunicación se averio.
                // The retry runs inside the catch block, so if it fails, the exception is not
                // caught by the sibling handlers. It reaches the caller as the raw WCF exception,
                // not as a COMException.
                InicializaServer();
                retorno = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null) { return DBNull.Value; }
                return retorno;
         }
         catch(TimeoutException ex){//El timeout se disparo.
             //tenemos que generar un nuevo canal de comunicacion.
             InicializaServer(); 
             // The channel is rebuilt before the throw, so the caller can resend on the next call.
             throw new COMException(ex.GetType().FullName + Message);
         }catch(System.Exception ex){
               throw new COMException(ex.GetType().FullName + ex.Message);
         }
        }

        public object AS_GetRecords(string ProviderName,
        int Count,
        out int RecsOut,
        int Options,
        string CommandText,
        ref object Params,
        ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params becomes "" and is then wrapped below. For example, DBNull is sent as
            // {""}, the value 5 as {5}, and an existing object[] is passed through unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }

            object[] parametros;
            // The contract takes Params as object[], so any single value has to be wrapped in a
            // one-element array.
            if ((Params is object[]) && !(Params is System.DBNull)) {
                    parametros = (object[])Params ;
            } else
            {
                     parametros = new object [1];  parametros[0] =  Params  ;
            }
            

            try
            {
                object resultado = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // On success the caller always gets "" back in Params. Anything the server writes
                // into parametros is not passed back.
                Params = "";
                return resultado;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                object resultado = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.TimeoutException)
            {
                // A timeout here reconnects and repeats the read, just as a broken channel does.
                // The reconnecting methods that handle a timeout otherwise throw after rebuilding
                // the channel.
                InicializaServer();

                object resultado = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return resultado;
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] enviar;
            // Data must be DBNull or an object[]. The cast runs before the try, so any other type
            // throws InvalidCastException straight to the caller, without the COMException
            // wrapping.
            if (!(Data is System.DBNull))
            {
                enviar = (object[])Data;
            }
            else
            {
                enviar = new object[1];
                enviar[0] = "";
            }


            try
            {
                return this.com.AS_DataRequest(ProviderName, enviar);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnects, then sends the same array again.
                InicializaServer();
                return this.com.AS_DataRequest(ProviderName, enviar);
            }
            catch (System.TimeoutException ex)
            {
                // The channel is not rebuilt after a timeout here. A later call that hits a
                // CommunicationException rebuilds it.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The call takes no arguments, so repeating it after the reconnect needs no saved
                // state.
                InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // OwnerData is passed by ref, so the retry sends whatever value the failed first
                // call left in it.
                InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName,
           object Row,
           int RequestType,
           ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Retries once with the same Row and RequestType.
                InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        /// <summary>
        /// Among the Midas methods, only this one reconnects for neither a broken channel nor a
        /// timeout. A CommunicationException is returned as its message alone, and the channel is
        /// left as it was.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // No InicializaServer call here; the next reconnecting call rebuilds the channel.
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        #endregion

        #region IKNmClide Members

        public int ProgramLogin(object p_data_in, out  object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so the payload is kept even when the cast then fails.
                g_data_in = p_data_in;
                object[] enviar = (object[])p_data_in;
                object[] recibir;

                int linRetorno;
                // The WCF result is returned unchanged, so any code the server sends, including 1
                // for a refused login, reaches the caller.
                linRetorno = com.ProgramLogin(enviar, out recibir, out p_txtError);
                p_data_out = recibir;
                return linRetorno;


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Both out parameters must be assigned before returning. p_data_out becomes a
                // boxed 0, not an array.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (System.Exception ex)
            {
                // Unlike the other catch-alls, this one passes only the message, without the
                // exception's type name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }



        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] enviar;
            // A DBNull input becomes {""}. Any other input must be an object[]; a cast failure
            // here sits outside the try and reaches the caller unwrapped.
            if (pDataIN is System.DBNull )
            {
                enviar = new object[1];
                enviar[0] = "";
            }
            else { enviar = (object[])pDataIN; }
           

            try
            {
                object [] recibir;
                int linRetorno;
                linRetorno = com.Generic(enviar, out recibir);
                pDataOUT = recibir;

                return linRetorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Does not reconnect, so the channel stays broken until a reconnecting method or
                // Set_Appserver replaces it.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();



            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // From here down, the IKNmClide methods put two spaces between the type name and
                // the text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object [] enviar ;
                object [] recibir ;
                // The cast sits inside the try, so a non-array argument surfaces as a COMException
                // naming InvalidCastException.
                enviar = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(enviar, pStParams, pStTipUsua, pStCodUsua, out recibir);
                pDataOUT = recibir;


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN) {
            try
            {
                object[] enviar;
                int linRetorno;

                // The method returns only the server's integer result; no data comes back.
                enviar = (object[])pDataIN;
                linRetorno = com.GenerarRMT (enviar);

                return linRetorno;


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] enviar;
                
                // The payload must be an object[]; DBNull is not replaced as it is in Generic.
                enviar = (object[])pDataIN;
                com.AsignaEmpresa(enviar);


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }


        /// <summary>
        /// Only this method among the IKNmClide calls reconnects after a broken channel or timeout,
        /// and retries after a broken channel. pDataIN is cast again for the retry, so the same
        /// payload is sent a second time. A timeout is not retried, as the server may still
        /// complete the statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] enviar;
                object[] recibir;
                int linRetorno;

                enviar = (object[])pDataIN;
                linRetorno = com.EjecutarSQL(enviar, out recibir, out pStError);
                pDataOUT = recibir;

                return linRetorno;


            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                 // Logs in again with the saved payload first, so the retried statement runs in a
                 // new server session.
                 InicializaServer();

                object[] enviarM;
                object[] recibirM;
                enviarM = (object[])pDataIN;
                int linRetornoM;
                linRetornoM = com.EjecutarSQL(enviarM, out recibirM, out pStError);
                pDataOUT = recibirM;

                return linRetornoM;
            }
            catch (System.TimeoutException ex)
            {
                // The caller receives the inactivity message, and the channel is already rebuilt
                // for its next call.
                InicializaServer();

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel throws if Close is called, so it is aborted instead. Any other
                // state is closed normally.
                switch (((System.ServiceModel.IClientChannel)com).State)
                {
                    case System.ServiceModel.CommunicationState.Faulted:
                        ((System.ServiceModel.IClientChannel)com).Abort();
                        break;
                    default:
                        ((System.ServiceModel.IClientChannel)com).Close();
                        break;
                }
            }

        }
        #endregion
    }
}
