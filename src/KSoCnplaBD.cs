/*
 * Exposes a COM-callable facade that forwards each call to a WCF service channel and turns service
 * errors into COMException for the COM client. Set_Appserver must run first: it records the server
 * and port and builds the channel that every other method reaches through the com field.
 * ProgramLogin keeps its input so that, when some calls hit a communication or timeout error,
 * InicializaServer can rebuild the channel and replay the login, and the failed operation is then
 * retried once. Variant arguments arrive as object and are converted to the object[] shapes the
 * service contract expects, and several methods send DBNull as a one-element array holding an
 * empty string.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KSoCnplaBD.ServiceReference;

namespace KSoCnplaBD
{
    /// <summary>
    /// COM interface for the non-AppServer operations. Every member except Set_Appserver forwards
    /// to the service operation of the same name.
    /// </summary>
    [ComVisible(true), Guid("2C2C27DB-1F80-4BA4-AFA5-F2F41CA3B60D")]
    public interface IAppServerFacade
    {
        void Set_Appserver(string server, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }


    /// <summary>
    /// Implements both the facade and Midas.IAppServer, so a COM client can use it as a data
    /// provider while the work runs behind the WCF channel. It holds one channel at a time.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("B7107544-FAAD-4925-9AF5-A24DB3D55A99"), ProgId("KSoCnplaBD.KSoCnpla")]
    public class KSoCnpla : IAppServerFacade, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel built by Set_Appserver. It stays null until then, so any call through it throws
        /// NullReferenceException, which most methods wrap as a COMException with the type name in
        /// the text.
        /// </summary>
        private IKSoCnplaWCF com = null;
        /// <summary>
        /// Fixed inactivity text. It follows the exception type name in the COMException raised for
        /// timeouts in every method that does not retry them. It is also used for communication
        /// errors in Generic, BuscarFechaServidor, ActualizarSalidas, BuscarPathProgramaArreglo,
        /// GenerarRMT and AsignaEmpresa.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer. It is null until the
        /// first login, so a reconnect before then passes null to ProgramLogin.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text. Only g_Txterror is read, to build
        /// the exception when the replay returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint remembered by Set_Appserver so InicializaServer can rebuild the channel. Both
        /// fields start as empty strings.
        /// </summary>
        private string g_server = "";
        private string g_port = "";

        public KSoCnpla() { }

        /// <summary>
        /// Rebuilds the channel from the saved server and port, then replays the saved login, since
        /// the contract requires a session and a new channel starts a new one. Only a result of 1
        /// throws. Any other result, including the 0 that ProgramLogin returns after its own
        /// communication or timeout error, lets the caller go on to retry.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region Appserver methods
        /// <summary>
        /// Sends a client delta to the service. On a communication or timeout error it reconnects
        /// and retries exactly once. An exception thrown during that retry leaves unwrapped,
        /// because sibling catch clauses do not handle exceptions raised inside another catch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, so the COM caller receives a Null
                // variant rather than an empty one.
                if (pDataOUT == null) return System.DBNull.Value;
                else return pDataOUT;
            }
            catch (FaultException ex)
            {
                // FaultException is caught before CommunicationException because it derives from
                // it. In the other order, a server-side fault would be handled as a broken
                // connection and retried.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retry reuses the original arguments. ErrorCount and OwnerData are assigned
                // again by the second call.
                InicializaServer();
                object pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (pDataOUT == null) return System.DBNull.Value;
                else return pDataOUT;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object pDataOUT = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (pDataOUT == null) return System.DBNull.Value;
                else return pDataOUT;
            }
            catch (Exception ex)
            {
                // Any other exception is reported with its full type name placed directly before
                // the message, with no separator.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from a provider after normalising the COM arguments: a null CommandText
        /// becomes empty, and Params is always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // DBNull becomes an empty string, which the else branch below then wraps, so the
            // service receives [""].
            if (Params is System.DBNull) Params = "";
            object[] arrParams;

            if (Params is object[] && !(Params is DBNull))
            {
                arrParams = (object[])Params;
            }
            else
            {
                // A non-array value is wrapped as a one-element array. For example, Params = 5 is
                // sent as [5].
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // Params is reset to an empty string on return, so values the service writes back
                // into arrParams are not passed to the COM caller.
                Params = "";
                return pDataOUT;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return pDataOUT;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object pDataOUT = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return pDataOUT;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Any non-DBNull Data must already be an object[]. The cast runs before the try block, so
        /// a scalar raises InvalidCastException directly rather than a COMException. DBNull is sent
        /// as [""].
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;

            if (!(Data is System.DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {

                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Only communication errors reconnect and retry here. A timeout is reported with
                // the inactivity text instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
                
        }

        /// <summary>
        /// Follows the same policy as AS_DataRequest: a single retry after reconnecting on
        /// communication errors, and the inactivity text on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same error policy as AS_GetProviderNames. OwnerData is passed by reference, and the
        /// service may replace it.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Same error policy as AS_GetParams. Row is forwarded without any shape conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Unlike the other AppServer methods, this one never reconnects. Communication errors are
        /// rethrown with their own message, and timeouts with the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        #endregion

        #region Set_Appserver
        /// <summary>
        /// Must be called before any service method. It records the endpoint for later reconnects
        /// and replaces com with a fresh channel taken from ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            com = new ServiceWrapper<IKSoCnplaWCF>(server, port).Channel;
        }
        #endregion


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Closes the channel normally unless it is faulted. In that case it uses Abort, because
        /// Close on a faulted WCF channel throws. The cast assumes the channel object also
        /// implements IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                switch (((IClientChannel)this.com).State)
                {
                    case CommunicationState.Faulted:
                        ((IClientChannel)this.com).Abort();
                        break;
                    default:
                        ((IClientChannel)this.com).Close();
                        break;
                }
            }
        }

        /// <summary>
        /// Logs in through the service. The raw input is stored in g_data_in before anything else,
        /// so InicializaServer can replay it on later reconnects even if this call fails.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                
                // The cast sits inside the try, so a non-array input reaches the general catch and
                // becomes a COMException carrying only the message, without the type name.
                object[] arrData = (object[])p_data_in;
                object[] arrDataResponse;

                int Response = com.ProgramLogin(arrData, out arrDataResponse, out p_txtError);
                p_data_out = arrDataResponse;
                
                return Response;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Connection and timeout errors do not throw. The caller gets 0 as the result, 0
                // as the output and the exception text, and InicializaServer does not treat that
                // result as a failure.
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
            catch (Exception ex)
            {
                 throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Calls the service's Generic operation. DBNull input is sent as [""], and any other value
        /// must be an object[], cast before the try block. It never retries, so every transport
        /// error becomes a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrData;
            if (pDataIN is System.DBNull)
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            else
            {
                arrData = (object[])pDataIN;
            }
            try
            {
                object[] arrDataResponse;
                int Response = com.Generic(arrData, out arrDataResponse);
                pDataOUT = arrDataResponse;
                return Response;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
               



        }
        /// <summary>
        /// Returns the server's date and time. Like the methods after it except EjecutarSQL, it
        /// never reconnects. Its error texts put two spaces between the type name and the message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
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
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// pArrPrograma is cast inside the try, so a value that is not an array surfaces as a
        /// COMException naming InvalidCastException. The service's output array is handed back as
        /// the out value.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrPrograma = (object[])pArrPrograma;
                object[] arrDataResponse;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrDataResponse);
                pDataOUT = arrDataResponse;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the service's integer result unchanged. It uses the same cast-inside-try and
        /// error wrapping as BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                return com.GenerarRMT(arrData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        /// <summary>
        /// Sends the array to the service with no return value. A wrong input type or any transport
        /// error becomes a COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                com.AsignaEmpresa(arrData);

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Runs an SQL request through the service and returns its result code, output array and
        /// error text. On a communication or timeout error it reconnects and retries once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                object[] arrDataResponse;
                int Response = com.EjecutarSQL(arrData, out arrDataResponse, out pStError);
                pDataOUT = arrDataResponse;
                return Response;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException )
            {
                // The retry repeats the cast and assigns both out parameters from the second call.
                // A failure during the retry propagates unwrapped.
                InicializaServer();
                object[] arrData = (object[])pDataIN;
                object[] arrDataResponse;
                int Response = com.EjecutarSQL(arrData, out arrDataResponse, out pStError);
                pDataOUT = arrDataResponse;
                return Response;
            }
            catch (TimeoutException )
            {
                InicializaServer();
                object[] arrData = (object[])pDataIN;
                object[] arrDataResponse;
                int Response = com.EjecutarSQL(arrData, out arrDataResponse, out pStError);
                pDataOUT = arrDataResponse;
                return Response;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

    }
}
