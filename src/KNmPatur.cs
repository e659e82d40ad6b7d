/*
 * Exposes a WCF session service to COM clients. Each public method converts COM variant arguments
 * into object arrays, forwards them to the matching operation on the channel held in com, and
 * turns WCF errors into COMException. Set_Appserver must run first, because it creates that
 * channel. ProgramLogin should run next, because it records the login data that InicializaServer
 * replays. On a CommunicationException or TimeoutException, several methods call InicializaServer,
 * which rebuilds the channel from the stored server, port and login data, logs in again and
 * retries the call once. Otherwise a failure is returned in out parameters or raised as a
 * COMException carrying the inactivity message.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Timers;
using KactusDiscovery;
using KNmPaturBD.ServiceReference;


namespace KNmPaturBD
{
    /// <summary>
    /// COM-visible contract with a fixed GUID. Arrays travel as Object so COM callers can pass
    /// variants, and the implementing methods cast them to object[] before calling the service.
    /// </summary>
    [GuidAttribute("AA6E28E6-F14D-448E-8EDD-BBF735E4AEA5")]
    [ComVisible(true)]
    public interface IKNmPatur
    {
        void Set_Appserver(string server, string port);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
        int Procesar(Object pDataIn, out Object pDataOut, out String pStError);
        int Progreso(Object pDataIn, out Object pDataOut, out String pStError);
    }

    /// <summary>
    /// Registered for COM under the ProgId below with an AutoDual class interface, so both
    /// late-bound and early-bound clients reach the public members.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("BC3510A5-A344-4A76-99BE-0E4FF394B7A7")]
    [ProgId("KNmPaturBD.KNmPatur")]
    public class KNmPatur : IKNmPatur, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service proxy shared by every method and assigned only by Set_Appserver. It is null
        /// until then, so a call made first fails with a NullReferenceException that the catch-all
        /// clause wraps as a COMException.
        /// </summary>
        private IKNmPaturWCF com;
        /// <summary>
        /// Login input and output from the last ProgramLogin call. InicializaServer replays
        /// g_data_in, and g_data_out receives the output of that replay.
        /// </summary>
        private Object g_data_in, g_data_out;
        /// <summary>
        /// Last login error text, plus the endpoint from Set_Appserver, kept so InicializaServer
        /// can rebuild the channel.
        /// </summary>
        private String g_Txterror, g_server, g_port;
        /// <summary>
        /// Spanish text saying the inactivity time was exceeded and asking the user to log in
        /// again. It is appended to the exception type name when a call fails on the transport or
        /// times out.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        
        
        /// <summary>
        /// Creates no channel; the COM client supplies the endpoint later through Set_Appserver.
        /// </summary>
        public KNmPatur()
        { }

        /// <summary>
        /// Reconnects by recreating the channel from g_server and g_port and replaying the stored
        /// login, so it relies on Set_Appserver and ProgramLogin having run earlier. A login result
        /// of 1 raises a COMException with the returned error text. ProgramLogin reports its own
        /// transport failures as 0, so those do not raise here, and the caller's retry goes ahead
        /// on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Called by COM clients first and by InicializaServer on every reconnect. Each call
        /// replaces com, so every method using this instance switches to the new channel.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            g_server = server;
            g_port = port;
            // The old channel, usually faulted on a reconnect, is aborted before a new one replaces
            // it. The endpoint values are kept so InicializaServer can reconnect.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            // ServiceWrapper builds the channel for the given server and port. Abort here and in
            // Dispose cast the proxy it exposes to IClientChannel.
            this.com = new ServiceWrapper<IKNmPaturWCF>(server, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Closes the channel gracefully when it is healthy. A faulted WCF channel throws if
        /// closed, so it is aborted instead. Nothing happens if Set_Appserver was never called.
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
                    ((ICommunicationObject)com).Close();
                }
            }
        }

        #region AppServer

        /// <summary>
        /// Returns DBNull.Value instead of null, so the COM caller receives a Null variant rather
        /// than Empty. On a transport failure or timeout it reconnects and repeats the call once.
        /// An exception from that second call leaves the method as the raw WCF exception, because
        /// the later catch clauses do not cover code inside a sibling catch block.
        /// </summary>
        public Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData)
        { 
            // FaultException derives from CommunicationException, so it must be caught first.
            // Faults raised by the service itself are passed on with their message and never
            // trigger a reconnect; the same clause order holds in every method below.
            try
            {
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (TimeoutException e2)
            {
                //reconnect and retry
                this.InicializaServer();
                Object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }


        /// <summary>
        /// Normalizes COM inputs before the call: a null CommandText becomes an empty string, and
        /// Params always reaches the service as an object array. For example, a DBNull Params
        /// becomes {""}, an integer 5 becomes {5}, and an existing array is passed as is. Retries
        /// once after reconnecting on a transport failure or timeout.
        /// </summary>
        public Object AS_GetRecords(String ProviderName, int Count, out int RecsOut, int Options, String CommandText, ref Object Params, ref Object OwnerData)
        {

            if (CommandText == null) { CommandText = ""; }
            if (Params is DBNull) { Params = ""; }

            Object[] _Params;
            // Params is never DBNull at this point, so any non-array value, including the empty
            // string set above, is wrapped in a one-element array.
            if (Params is object[] && !(Params is DBNull))
            {
                _Params = (object[])Params;
            }
            else
            {
                _Params = new object[1];
                _Params[0] = Params;
            }
	    
            try
            {
                Object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                // The caller's Params always comes back as an empty string; whatever the service
                // writes into _Params is not handed back.
                Params = "";
                return data;
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                Object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return data;
            }
            catch (TimeoutException e2)
            {
                //reconnect and retry
                this.InicializaServer();
                Object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _Params, ref OwnerData);
                Params = "";
                return data;
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// A DBNull Data is replaced by {""}, and anything else must already be an object array.
        /// Because this cast runs before the try, a wrong type escapes as an InvalidCastException
        /// rather than a COMException. Transport failures reconnect and retry once, while a timeout
        /// is reported with the inactivity message and no retry.
        /// </summary>
        public Object AS_DataRequest(String ProviderName, Object Data)
        {
            Object[] dataA;
            if (!(Data is DBNull)) { dataA = (Object[])Data; } else { dataA = new Object[1]; dataA[0] = ""; }
            try
            {
                return com.AS_DataRequest(ProviderName, dataA);
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, dataA);
            }
            catch (TimeoutException e)
            {
                // The type name and message are joined with no separator, so the text reads as the
                // full exception type name followed directly by the Spanish sentence.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Same policy as AS_DataRequest: reconnect and retry once on a transport failure, and give
        /// up with the inactivity message on a timeout.
        /// </summary>
        public Object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Follows the same reconnect-on-transport-failure, fail-on-timeout policy as
        /// AS_GetProviderNames.
        /// </summary>
        public Object AS_GetParams(String ProviderName, ref Object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Row is sent without conversion, unlike the methods that normalize their inputs into
        /// arrays, and the same retry policy as AS_GetParams applies.
        /// </summary>
        public Object AS_RowRequest(String ProviderName, Object Row, int RequestType, ref Object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }

        /// <summary>
        /// Never reconnects. Both transport failures and timeouts become COMExceptions, with the
        /// transport case carrying the WCF message itself.
        /// </summary>
        public void AS_Execute(String ProviderName, String CommandText, ref Object Params, ref Object OwnerData)
        {
            
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e) { throw new COMException(e.Message); }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }

        }
        #endregion

        #region NmPatur
        

        /// <summary>
        /// Stores the raw input in g_data_in before anything can fail, so InicializaServer replays
        /// exactly what the client passed even if this attempt failed. Transport failures and
        /// timeouts do not throw. Instead p_data_out becomes the boxed integer 0, p_txtError gets
        /// the exception message, and the result is 0, which InicializaServer does not treat as a
        /// failure because it checks only for 1.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                Object[] data_in = (Object[])p_data_in;
                Object[] data_out;
                int ret = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;              
                return ret;
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException comEx)
            {
                p_data_out = 0;
                p_txtError = comEx.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception exc) { throw new COMException(exc.Message); }
        }

        /// <summary>
        /// A DBNull input becomes {""}, and the cast for other values runs outside the try. There
        /// is no retry: transport failures and timeouts both become COMExceptions with the
        /// inactivity message.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] datas;
            if (pDataIN is DBNull) { datas = new Object[1]; datas[0] = ""; } else { datas = (Object[])pDataIN; }

            try
            {
                Object[] data_out;
                int ret = com.Generic(datas, out data_out);
                pDataOUT = data_out;
                return ret;
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1) { throw new COMException(e1.GetType().FullName + Message); }
            catch (TimeoutException e2) { throw new COMException(e2.GetType().FullName + Message); }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + exc.Message); }
        }


        /// <summary>
        /// From here through AsignaEmpresa, none of the methods reconnect, and their non-fault
        /// error messages put two spaces between the exception type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException excComm) { throw new COMException(excComm.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg); 
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException excComm) { throw new COMException(excComm.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        /// <summary>
        /// pArrPrograma must be an object array. The cast sits inside the try, so a wrong type
        /// surfaces as a COMException naming InvalidCastException. pDataOUT is assigned only on
        /// success.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] arrPrograma = (Object[])pArrPrograma;
                Object[] pDataOUTTemp;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTTemp);
                pDataOUT = pDataOUTTemp;

            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException excComm) { throw new COMException(excComm.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; a non-array input fails in the cast and
        /// is reported as a COMException.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                Object[] arrRMT = (Object[])pDataIN;
                return com.GenerarRMT(arrRMT);

            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException excComm) { throw new COMException(excComm.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((Object[])pDataIN);
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException excComm) { throw new COMException(excComm.GetType().FullName + "  " + Message); }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exc) { throw new COMException(exc.GetType().FullName + "  " + exc.Message); }
        }

        /// <summary>
        /// Retries once after reconnecting on a transport failure or timeout. The input is cast
        /// again in each handler because locals declared inside the try block are out of scope
        /// there.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError)
        {
            try
            {
                Object[] datain = (Object[])pDataIN;
                Object[] dataout;
                int ret = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return ret;
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                Object[] datain = (Object[])pDataIN;
                Object[] dataout;
                int ret = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return ret;
            }
            catch (TimeoutException e)
            {
                //reconnect and retry
                this.InicializaServer();
                Object[] datain = (Object[])pDataIN;
                Object[] dataout;
                int ret = com.EjecutarSQL(datain, out dataout, out pStError);
                pDataOUT = dataout;
                return ret;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// Unlike EjecutarSQL and Progreso, it never reconnects. Transport failures and timeouts
        /// return 0, with the boxed integer 0 in pDataOut and the exception message in pStError,
        /// the same convention as ProgramLogin.
        /// </summary>
        public int Procesar(Object pDataIn, out Object pDataOut, out String pStError)
        {
            try
            {
                Object[] pDataInTemp = (Object[])pDataIn;
                Object[] pdataOutTemp;
                int ret = com.Procesar(pDataInTemp, out pdataOutTemp, out pStError);
                pDataOut = pdataOutTemp;
                return ret;
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                pDataOut = 0;
                pStError = e1.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                pDataOut = 0;
                pStError = e.Message;
                return 0;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }

        }

        /// <summary>
        /// Mirrors EjecutarSQL: one reconnect and retry on a transport failure or timeout, with an
        /// error from the retry leaving the method unwrapped.
        /// </summary>
        public int Progreso(Object pDataIn, out Object pDataOut, out String pStError)
        {
            try
            {
                Object[] pDataInTemp = (Object[])pDataIn;
                Object[] pdataOutTemp;
                int ret = com.Progreso(pDataInTemp, out pdataOutTemp, out pStError);
                pDataOut = pdataOutTemp;
                return ret;
            }
            catch (FaultException excFault) { throw new COMException(excFault.Message); }
            catch (CommunicationException e1)
            {
                //reconnect and retry
                this.InicializaServer();
                Object[] pDataInTemp = (Object[])pDataIn;
                Object[] pdataOutTemp;
                int ret = com.Progreso(pDataInTemp, out pdataOutTemp, out pStError);
                pDataOut = pdataOutTemp;
                return ret;
            }
            catch (TimeoutException e)
            {
                //reconnect and retry
                this.InicializaServer();
                Object[] pDataInTemp = (Object[])pDataIn;
                Object[] pdataOutTemp;
                int ret = com.Progreso(pDataInTemp, out pdataOutTemp, out pStError);
                pDataOut = pdataOutTemp;
                return ret;
            }
            catch (Exception exc)
            {
                throw new COMException(exc.GetType().FullName + "  " + exc.Message);
            }
        }



        #endregion


    }
}
