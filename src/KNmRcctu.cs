/*
 * Exposes a session-based WCF service to COM clients by forwarding each call over one client
 * channel and turning every failure into a COMException. Set_Appserver must run first: it stores
 * the address values and opens the channel, and until then com is null, so any other call fails.
 * ProgramLogin stores its input, and that input plus the stored address values let
 * InicializaServer rebuild the channel and log in again after a connection loss or timeout. Some
 * methods retry the call after that reconnect, others only reconnect and report the inactivity
 * message, and the rest report without reconnecting. COM variants are converted to object[] on the
 * way in, with DBNull becoming a one-element array holding an empty string where the method checks
 * for it.
 */
using System;
using KactusDiscovery;
using System.ServiceModel;
using Midas;
using KNmRcctuBD.ServiceReference;
using System.Runtime.InteropServices;
namespace KNmRcctuBD
{
    /// <summary>
    /// Fixed interface identity that COM clients bind to. The AS_ methods are not declared here,
    /// but because the class uses AutoDual they still appear on the class interface generated for
    /// KNmRcctu.
    /// </summary>
    [Guid("FBC57F96-0221-41B9-A818-BFCE29D5D8DD")]
    [ComVisible(true)]
    public interface IAppServerComBridge
    {    
        /// <summary>
        /// Must be called before every other member, since it creates the channel that all of them
        /// use.
        /// </summary>
        void Set_Appserver(string address, string serviceName);
        /// <summary>
        /// Returns the service's result code; 1 is the value the bridge itself returns when the
        /// channel fails or times out, and InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg); 
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    /// <summary>
    /// Fixed class identity and ProgId under which COM clients create this object.
    /// </summary>
    [Guid("7FBD35D8-B58A-4349-920A-1CF1FCDDE057")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmRcctuBD.KNmRcctu")]
    [ComVisible(true)]
    public class KNmRcctu: IAppServerComBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Appended directly after an exception's full type name, so the caller sees the type name
        /// followed by this text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
         
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on each later call. It is cast to
        /// IClientChannel in Set_Appserver and Dispose, so the object returned by the wrapper's
        /// Channel property must implement that interface.
        /// </summary>
        private IKNmRcctuWCF com;
        /// <summary>
        /// Last input passed to ProgramLogin, replayed by InicializaServer when it logs in again
        /// after a reconnect.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Receives the output of the replayed login; nothing in this class reads it afterwards.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Error text from the replayed login, used as the COMException message when that login
        /// returns 1.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Stored by Set_Appserver so InicializaServer can open a channel to the same endpoint.
        /// </summary>
        string g_address;
        string g_serviceName;
        /// <summary>
        /// COM can create a class only through a public parameterless constructor; the channel is
        /// opened later by Set_Appserver.
        /// </summary>
        public KNmRcctu()
        {
        }

        /// <summary>
        /// Replays Set_Appserver and ProgramLogin with the values saved by the last calls. It
        /// assumes both ran at least once; otherwise the address values and login input are null. A
        /// login result of 1 is treated as failure and surfaces the login's error text.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_address, g_serviceName);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Forwards to the server; a null result becomes DBNull.Value so the COM caller receives an
        /// empty variant instead of null. Connection loss and timeouts both trigger a reconnect, but
        /// the delta is not sent again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
              // ErrorCount and OwnerData are filled by the service; on any exception the method
              // throws, so their values never reach the caller.
              ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out  ErrorCount, ref OwnerData);
              // The ternary keeps null out of the COM return.
              return ret != null ? ret : DBNull.Value;
               
            }
            catch (FaultException e)
            {
                // A FaultException is an error the server reported. Only its message is passed on,
                // with no reconnect. This catch must stay before the CommunicationException catch
                // because FaultException derives from it.
                throw new COMException(e.Message);
            }
            
             catch (CommunicationException ex)
              {
                 // Reconnect builds a new channel from the stored address values and replays the
                 // last login input; if that login returns 1 its error text is thrown as a
                 // COMException. The delta is not sent again, since the server may already have
                 // applied it before the connection dropped: the caller gets the inactivity message.
                 InicializaServer();
                throw new COMException(ex.GetType().FullName + Message);

            } catch (TimeoutException ex2)
            {
                InicializaServer();
                throw new COMException(ex2.GetType().FullName + Message);
            } catch (System.Exception ex1)
            {
                // Any other exception is reported as its full type name followed directly by its
                // message, with no separator.
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is replaced by an empty string before the call.
            if (CommandText == null)
                CommandText = "";
            // An empty COM variant arrives as DBNull and becomes "". The next step then wraps it,
            // so the service receives [""].
            if (Params is DBNull)
                Params = "";
            object[] _pData;
            // A scalar Params is wrapped in a one-element array because the service contract takes
            // object[] by reference.
            if (Params is object[])
                _pData = (object[])Params;
            else
            {
                _pData = new object[1];
                _pData[0] = Params;
            }
            object ret;
            
            try
            {
                // The service can change _pData by reference, but those changes are not copied
                // back into Params.
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _pData, ref OwnerData);
                // Params is reset to an empty string, so the COM caller's variable does not keep
                // the array that was sent.
                Params = "";
                return ret;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and then sends the same request once more. If that retry fails too,
                // its exception leaves this method as it is, not as a COMException, and a failed
                // re-login leaves as the COMException raised by InicializaServer.
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _pData, ref OwnerData);
                Params = "";
                return ret;

            }
            catch (TimeoutException)
            {
                // A timeout gets the same reconnect and single retry as a connection failure.
                InicializaServer();
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _pData, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _pData;           
            // Any value other than DBNull is cast directly to object[]. The cast is outside the
            // try block, so a value that is not an array fails with an InvalidCastException that
            // is not converted to a COMException.
            if (!(Data is DBNull))
                _pData = (object[])Data;
            else
            {
                // A DBNull input is sent as a one-element array holding an empty string.
                _pData = new object[1];
                _pData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, _pData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once with the same array; a failure during the retry is
                // not translated.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _pData);
            }
            catch (TimeoutException ex2)
            {
                // Unlike AS_GetRecords, a timeout here is not retried; the
                // caller gets the exception type name joined to the inactivity message, with no
                // separator.
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

       

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the call once, since this request sends no data from the
                // caller.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // The retry passes OwnerData again, so any value the failed call wrote into it
                // before failing is sent along.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the row request once with the same arguments.
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a lost connection here causes no reconnect.
        /// </summary>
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
            catch (CommunicationException ex)
            {
                // Only the exception's message is passed on, without its type name or the
                // inactivity text.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }

        }

        /// <summary>
        /// Can be called again to point the bridge at another endpoint, and InicializaServer calls
        /// it on every reconnect.
        /// </summary>
        public void Set_Appserver(string address, string serviceName)
        {
            g_address=address;
            g_serviceName=serviceName;
               
            // Each call aborts the previous channel and replaces it. The two values are stored
            // first so a reconnect can rebuild the same channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            // The channel is built from the address and service name through ServiceWrapper. The
            // first real use of this channel happens on the next service call.
            com = new ServiceWrapper<IKNmRcctuWCF>(address, serviceName).Channel;
        }

        
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the cast below, so it is stored even when the cast
                // fails.
                g_data_in = p_data_in;
                // An input that is not an array makes this cast throw, and the general catch at
                // the end reports it as a COMException.
                object[] _Param = (object[])p_data_in;
                object[] _datout;                
                int value = com.ProgramLogin(_Param, out _datout, out p_txtError);
                // The returned object[] reaches the COM caller as the out variant.
                p_data_out = _datout;
                return value;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection and timeout failures here are reported through the return value 1 and
                // the error text instead of a COMException, as a refused login is, so a reconnect
                // whose login fails this way stops in InicializaServer.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex2)
            {
                p_data_out = 0;
                p_txtError = ex2.Message;
                return 1;
            }
            catch (System.Exception ex1)
            {
                // Only the message is passed on here, without the type name that the other methods
                // add.
                throw new COMException(ex1.Message);
            }
        }

        
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _Param;
            // A DBNull input is replaced by [""], as in AS_DataRequest.
            if (pDataIN is DBNull)
            {
                _Param = new object[1];
                _Param[0] = "";
            }
            else
            {
                // This cast is outside the try block, so an input that is not an array fails with
                // an InvalidCastException that is not translated.
                _Param = (object[])pDataIN;
            }
            try
            {
                object[] _datout;
                int r = com.Generic(_Param, out _datout);
                pDataOUT = _datout;
                return r;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {

                // Neither a connection failure nor a timeout here causes a reconnect; the caller
                // only gets the inactivity message.
                throw new COMException(ex.GetType().FullName + Message);


            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + Message);
            }
            catch (System.Exception ex1)
            {

                throw new COMException(ex1.GetType().FullName + ex1.Message);
            }
        }

        /// <summary>
        /// From here on, messages put two spaces between the type name and the text, where the AS_
        /// methods join them with nothing.
        /// </summary>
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
            catch (CommunicationException ex)
            {
                // No reconnect is attempted; the channel stays as it is until some method that
                // reconnects runs, or Set_Appserver is called again.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Gives the service the program code and returns nothing, so the only way the COM
                // caller can see a problem is an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _piDataSet;
                // The cast is inside the try block, so an input that is not an array becomes a
                // COMException that starts with the InvalidCastException type name.
                object[] _pArrPrograma = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _piDataSet);

                // The out variant is set only after the service call returns; on any exception the
                // method throws.
                pDataOUT = _piDataSet;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {

                // As with the other arrays, the input must already be an object[] built by the COM
                // caller; a DBNull input is not replaced.
                object[] _pArrObject = (object[])pDataIN;
                return com.GenerarRMT(_pArrObject);
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {

                object[] _pArrObject = (object[])pDataIN;
                // Returns nothing; every failure reaches the caller as a COMException.
                com.AsignaEmpresa(_pArrObject);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] _piDataSet;
            object[] _pData;
            int r;
            
            try
            {
                // The cast is inside the try block, so an input that is not an array is reported
                // with the exception's type name and message.
                _pData = (object[])pDataIN;
                r=com.EjecutarSQL(_pData, out _piDataSet, out pStError);
                pDataOUT = _piDataSet;
                return r;
            }

            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects but does not repeat the statement, which may already have run on the
                // server before the connection dropped: the caller gets the inactivity message.
                InicializaServer();
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex2)
            {
                // A timeout gets the same treatment: reconnect, but do not run the statement
                // again.
                InicializaServer();
                throw new COMException(ex2.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex1)
            {
                throw new COMException(ex1.GetType().FullName + "  " + ex1.Message);
            }
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel is aborted, since Close on a channel in the Faulted state
                // throws. Any other channel is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }
         #endregion
    }
}
