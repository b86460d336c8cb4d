/*
 * Exposes a WCF service to COM clients as a class that forwards each call to a service channel.
 * Before forwarding, it reshapes COM arguments: DBNull or single values become object arrays, and
 * a null result becomes DBNull. Every failure is rethrown as a COMException. Set_Appserver must
 * run before any other call, because it creates the channel held in com and records the server and
 * port. ProgramLogin records its input so that InicializaServer can later rebuild the channel and
 * replay the login. Some methods reconnect and retry once after a CommunicationException or
 * TimeoutException, while others fail at once. Dispose closes the channel, or aborts it if it has
 * faulted.
 */
using KactusDiscovery;
using KNmDpfdnBD.ServiceReference;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmDpfdnBD
{
    /// <summary>
    /// COM contract for the gateway. The fixed Guid is the identity COM clients bind to, so
    /// changing it breaks clients already registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("B0254E82-4034-4988-9BFF-D462ADA27C26")]
    public interface IAppServerGateway
    { 
        void Set_Appserver(string server, string port);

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
    /// AutoDual exposes the class's own members to COM as a dual interface, including those of the
    /// other interfaces it implements. The ProgId is the name late-bound COM clients use to create
    /// it.
    /// </summary>
    [ComVisible(true)]
    [Guid("8FE35634-A4EC-418E-B52C-4FAB8A6AF27A")]
    [ProgId("KNmDpfdnBD.KNmDpfdn")] [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmDpfdn : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel that every call goes through. It stays null until Set_Appserver runs, and is
        /// replaced by a new channel on each reconnect.
        /// </summary>
        IKNmDpfdnWCF com;

        /// <summary>
        /// Input of the most recent ProgramLogin call, stored before the login is attempted, so it
        /// is kept even when that login fails. InicializaServer replays it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output slots for the replayed login. InicializaServer uses g_Txterror as the exception
        /// message when the replay fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_server;
        private string g_port;

        /// <summary>
        /// Appended to the exception type name when a communication failure or timeout is reported
        /// instead of retried.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Retries once after a reconnect on connection loss or timeout. A null service result is
        /// turned into DBNull.Value so the COM caller receives DBNull instead of null.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object res;

            try
            {
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null) { return DBNull.Value; }
                return res;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                // Rebuilds the channel and replays the login, then calls again. An exception from
                // this second attempt escapes the method as is, because no catch clause covers
                // code inside another catch.
                InicializaServer();
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null) { return DBNull.Value; }
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null) { return DBNull.Value; }
                return res;
            }
            catch (Exception e)
            {
                // The type name and message are joined with no separator, so the text reads like
                // "System.InvalidCastException" followed directly by the message.
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The service contract takes an object array for Params. DBNull becomes "", and then
            // any non-array value is wrapped: DBNull gives {""}, 5 gives {5}, and an object[]
            // passes through unchanged.
            if (CommandText == null)
            { CommandText = ""; }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] Param;
            if (Params is object[])
            {
                Param = (object[])Params;
            }
            else
            {
                Param = new object[1];
                Param[0] = Params;
            }

            object res;

            try
            {
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                // The service may change Param through ref, but the caller is always handed ""
                // back in Params, never the service's array.
                Params = "";
                return res;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Param, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Param;

            // DBNull becomes {""}. Any other value must already be an object[]. This cast runs
            // outside the try, so a non-array surfaces as a plain InvalidCastException rather than
            // a COMException.
            if (Data is DBNull)
            {
                Param = new object[1]; Param[0] = "";
            }
            else
            {
                Param = (object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Param);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }

        }

        /// <summary>
        /// Retries once after a reconnect on connection loss. A timeout is reported as inactivity.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetProviderNames. OwnerData flows to and from the service through
        /// ref.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            { 
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetProviderNames.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// Never retries. A connection loss is reported with its own message, and a timeout with
        /// the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            { 
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.Message));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }

        /// <summary>
        /// Connection loss and timeout do not throw here. They return 1, set p_data_out to a boxed
        /// 0 and put the error text in p_txtError. InicializaServer depends on this return value to
        /// detect a failed replay. Any other value is the service's own result.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // This cast sits inside the try, so a non-array input is caught by the general
                // clause and becomes a COMException carrying only the message.
                object[] paramIn = (object[])p_data_in, paramOut;

                int resError = com.ProgramLogin(paramIn, out paramOut, out p_txtError);
                p_data_out = paramOut;

                return resError;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw (new COMException(e.Message));
            }

        }

        /// <summary>
        /// DBNull input becomes {""}, and any other value is cast to object[] outside the try. Both
        /// connection loss and timeout are reported as inactivity, with no retry.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] paramIn;
            if (pDataIN is DBNull)
            {
                paramIn = new object[1]; paramIn[0] = "";
            }
            else
            {
                paramIn = (object[])pDataIN;
            }

            try
            {
                object[] paramOut;
                int resError = com.Generic(paramIn, out paramOut);
                pDataOUT = paramOut;
                return resError;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + e.Message));
            }
        }


        /// <summary>
        /// Returns the date supplied by the service. Errors use two spaces between the type name
        /// and the text, and none is retried.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// Same error handling as BuscarFechaServidor, with no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// The program argument must be an object[]. The service's output array is passed back
        /// unchanged.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] paramIn = (object[])pArrPrograma;
                object[] resOut;
                com.BuscarPathProgramaArreglo(paramIn, pStParams, pStTipUsua, pStCodUsua, out resOut);
                pDataOUT = resOut;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// Input must be an object[]. The service's integer result is returned unchanged, with no
        /// retry.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] paramIn = (object[])pDataIN;
                return com.GenerarRMT(paramIn);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// Input must be an object[]. Same error handling as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] paramIn = (object[])pDataIN;
                com.AsignaEmpresa(paramIn);
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (TimeoutException e)
            {
                throw (new COMException(e.GetType().FullName + "  " + MensajeInactividad));
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }

        /// <summary>
        /// Retries once after a reconnect on connection loss or timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] paramIn = (object[])pDataIN, paramOut;

                int resError = com.EjecutarSQL(paramIn, out paramOut, out pStError);
                pDataOUT = paramOut;

                return resError;
            }
            catch (FaultException e)
            {
                throw (new COMException(e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // The locals declared in the try are out of scope in this clause, so the input is
                // cast again before the retry.
                object[] paramIn = (object[])pDataIN, paramOut;

                int resError = com.EjecutarSQL(paramIn, out paramOut, out pStError);
                pDataOUT = paramOut;

                return resError;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] paramIn = (object[])pDataIN, paramOut;

                int resError = com.EjecutarSQL(paramIn, out paramOut, out pStError);
                pDataOUT = paramOut;

                return resError;
            }
            catch (Exception e)
            {
                throw (new COMException(e.GetType().FullName + "  " + e.Message));
            }
        }
        /// <summary>
        /// Needs Set_Appserver and ProgramLogin to have run first, since it reuses their stored
        /// server, port and login input. The nested ProgramLogin turns its own connection failures
        /// into a return of 1, which this method raises as a COMException with the login's error
        /// text.
        /// </summary>
        private  void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }

        /// <summary>
        /// Creates a new channel on every call, even for the same server and port, and saves both
        /// values for later reconnects.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            com = new ServiceWrapper<IKNmDpfdnWCF>(server, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel cannot be closed gracefully, because Close throws in that state,
        /// so it is aborted instead. The casts rely on the channel object also implementing
        /// IClientChannel.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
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

    }

}
