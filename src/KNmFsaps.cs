/*
 * Forwards COM calls to a sessionful WCF service through the client channel held in com, and turns
 * every failure into a COMException or an error result for the COM caller. Set_Appserver must run
 * first to build the channel. ProgramLogin records its input so InicializaServer can rebuild the
 * channel and log in again after a connection is lost. Each method converts variant arguments to
 * the object[] shapes of the service contract and calls the service. Some methods retry once after
 * a communication failure, and the rest only report it. Dispose closes the channel, or aborts it
 * when it has faulted.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmFsapsBD
{  
     /// <summary>
     /// ProgId allows late-bound creation by name, and AutoDual exposes the class members through a
     /// generated dual interface alongside IComAppServer.
     /// </summary>
     [ComVisible(true)]
     [ProgId("KNmFsapsBD.KNmFsaps")]
     [Guid("5F64A7EC-BB04-47F7-8F20-EA033E665ABD")]
     [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmFsaps : IComAppServer , Midas.IAppServer, IDisposable
    {
         /// <summary>
         /// Replaced on every Set_Appserver and InicializaServer call, which abort the old channel
         /// when it has faulted; Dispose closes the current one.
         /// </summary>
         private ServiceReference.IKNmFsapsWCF com;
         
         
        /// <summary>
        /// Returns DBNull.Value instead of null so a COM caller gets an empty variant. A
        /// communication failure reconnects, logs in again and retries once; a second failure is
        /// not caught here. A timeout reconnects and logs in again, but reports the failure.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName,object Delta,int MaxErrors,out int ErrorCount,ref object OwnerData) 
        {
            try
            {
                // If Set_Appserver has not run, com is null; the resulting NullReferenceException
                // is caught by the last clause and reported as a COMException.
                object rs = com.AS_ApplyUpdates(ProviderName,Delta,MaxErrors,out ErrorCount,ref OwnerData);
                if (rs == null)
                    return DBNull.Value;
                else
                    return  rs;
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                // FaultException derives from CommunicationException, so this clause has to come
                // first; otherwise a server-reported error would trigger a reconnect and resend.
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // InicializaServer throws a COMException when the repeated login returns 1. That
                // exception leaves this catch, and the delta is not sent again.
                InicializaServer();
                object rs = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rs == null)
                    return DBNull.Value;
                else
                    return rs;
            }
            catch (TimeoutException ex)
            {
                // The server may still be applying the delta, so it is not sent again.
                InicializaServer();
                // The text is the exception's full type name followed by the fixed inactivity
                // message, not the timeout's own message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                // Any other exception becomes a COMException whose text is the full type name
                // followed by its message. This includes a failed cast inside the try or a null
                // channel.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetRecords(string ProviderName,int Count,out int RecsOut,int Options,string CommandText,ref object Params,ref object OwnerData)
        {
            // Null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            // A DBNull parameter list becomes an empty string, which the else branch below wraps,
            // so the service receives a one-element array holding an empty string.
            if (Params is System.DBNull)
                Params = "";
            object[] PArray;
            // An array is passed as is, and any other single value is wrapped, because the
            // contract takes ref object[]. For example, Params = 5 gives PArray = { 5 }.
            if (Params is object[] && !(Params is System.DBNull))
            {
                PArray = (object[])Params;
            }
            else
            {
                PArray = new object[1];
                PArray[0] = Params;
            }
            try
            {
                // PArray goes by ref, so anything the service writes into it stays local. The
                // caller's Params is overwritten with an empty string after the call.
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PArray, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and logs in again, then resends the same arguments once. A
                // failure of this second call is not caught by the sibling clauses.
                InicializaServer();
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PArray, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and resends the read request.
                InicializaServer();
                object rs = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref PArray, ref OwnerData);
                Params = "";
                return rs;
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_DataRequest(string ProviderName,object Data) 
        {
            object[] Datos;
            // Anything but DBNull must be an object[]. This cast runs before the try, so a
            // mismatched type reaches the caller as an InvalidCastException, not a COMException.
            if (!(Data is System.DBNull))
            {
                Datos = (object[])Data;
            }
            else
            {
                Datos = new object[1];
                Datos[0] = "";
            }
            try
            {
                return  com.AS_DataRequest(ProviderName, Datos);
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // A lost connection reconnects and resends once.
                InicializaServer();
                return  com.AS_DataRequest(ProviderName, Datos);
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported with the inactivity message, and the channel is left as it
                // is, so the next call uses it again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
         }

        public object AS_GetProviderNames() 
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // The call takes no arguments, so after reconnecting the retry is a plain repeat.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName,ref object OwnerData) 
        {
            try
            {
                return  com.AS_GetParams(ProviderName,ref OwnerData);
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer(); 
                // OwnerData is passed by ref to the retry just as to the first attempt.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_RowRequest(string ProviderName,object Row,int RequestType,ref object OwnerData)
        {
            try
            {
                return  com.AS_RowRequest(ProviderName,Row,RequestType,ref OwnerData);
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Resends the same row request once on the new channel after the fresh login.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                // A lost connection is reported with its own message only; there is no reconnect
                // and no resend, unlike the other AS_ methods.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fixed Spanish text that is appended to most timeout and communication errors. It tells
        /// the user that the inactivity time was exceeded and asks them to log in again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        /// <summary>
        /// Login input kept by ProgramLogin so that InicializaServer can repeat the same login on a
        /// new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receive the output and error text of the repeated login done by InicializaServer.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Endpoint values kept by Set_Appserver so that InicializaServer can rebuild the channel.
        /// </summary>
        string g_baseAddress;
        string g_serviceName;

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor. No channel
        /// exists until Set_Appserver runs.
        /// </summary>
        public KNmFsaps()
        {
        }
        private void InicializaServer()
        {
            // Rebuilds the channel from the stored endpoint, then repeats the last login. The
            // contract requires a session, so a new channel starts without the earlier server-side
            // login.
            Set_Appserver(g_baseAddress, g_serviceName);
            int loginResult = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            // Only a result of 1 stops the caller. A login that fails to connect returns 0 from
            // ProgramLogin, so the caller's retry still goes ahead on the new channel.
            if (loginResult == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        public void Set_Appserver(string baseAddress, string serviceName)
        {
            g_baseAddress = baseAddress;
            g_serviceName = serviceName;
            // Only a faulted previous channel is aborted here. The cast to IClientChannel relies
            // on the proxy implementing that interface, as WCF channel proxies do.
            if (com != null && ((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                ((System.ServiceModel.IClientChannel)com).Abort();

            // The channel is built last, so if this throws, com still refers to the old channel
            // while the endpoint fields already hold the new values.
            com = new ServiceWrapper<ServiceReference.IKNmFsapsWCF>(baseAddress, serviceName).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so InicializaServer later repeats even a login that
                // failed.
                g_data_in = p_data_in;
                object[] DOUT;
                // p_data_in must be an object[] or null. Any other type throws inside the try and
                // returns as a COMException carrying only the cast message.
                int IRes = com.ProgramLogin((object[])p_data_in, out DOUT, out p_txtError);
                p_data_out = DOUT;
                return IRes;
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                 // Connection and timeout failures are not thrown. The method returns 0, sets the
                 // output to a boxed 0 and passes the exception message back as the error text.
                 p_data_out = 0;
                 p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                 p_data_out = 0;
                 p_txtError = ex.Message;
                return 0;
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pData;
            // DBNull becomes a one-element array holding an empty string. Any other value must be
            // an object[], and that cast also runs outside the try.
            if (!(pDataIN is System.DBNull))
            {
                pData = (object[])pDataIN;
            }
            else
            {
                pData = new object[1];
                pData[0] = "";
            }
            try
            {
                object[] pDataOUTarr;
                int IRes =  com.Generic(pData ,out pDataOUTarr);
                pDataOUT = pDataOUTarr;
                return IRes;
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike AS_DataRequest, a lost connection here is not retried; both it and a
                // timeout are reported with the inactivity message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // From here to AsignaEmpresa, no method reconnects or retries on any failure.
                // Also, the type name and message are joined by two spaces instead of being run
                // together.
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException DEX)
            {
                throw new System.Runtime.InteropServices.COMException(DEX.GetType().FullName + "  " + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
             try
            {
                com.ActualizarSalidas(pStCodProg );
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams , string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] pDataOUT2;
                // pArrPrograma is cast inside the try, so a non-array argument surfaces as a
                // COMException. pDataOUT is set only on success, because every catch throws.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUT2);
                pDataOUT = pDataOUT2;
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try here as well, and the service's integer result is
                // returned unchanged.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Returns nothing on success; any failure reaches the caller as a COMException.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        /// <summary>
        /// A communication failure reconnects, logs in again and reruns the statement once.
        /// A timeout reconnects and logs in again, but reports the failure instead of rerunning.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUT2;
                // pDataIN is cast inside the try, so a non-array argument is reported by the last
                // clause as a COMException.
                int pRes = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return pRes;
            }
            catch (FaultException fault) //Excepciones controladas que vienen del servidor
            {
                throw new System.Runtime.InteropServices.COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOUT2;
                // The retry runs inside the catch block, so its own failure, including a second
                // communication error, reaches the caller uncaught.
                int pRes = com.EjecutarSQL((object[])pDataIN, out pDataOUT2, out pStError);
                pDataOUT = pDataOUT2;
                return pRes;
            }
            catch (TimeoutException ex)
            {
                // The server may still be running the statement, so it is not sent again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)//Excepciones del servidor no controladas 
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void Dispose()
        {
            // Nothing needs releasing if Set_Appserver never ran.
            if (com != null)
            {
                // Calling Close on a faulted WCF channel throws, so a faulted channel is aborted
                // instead. com is not cleared, so any later call still goes to this channel.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();                    
                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }
    }
}
