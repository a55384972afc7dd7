/*
 * Exposes a COM-callable component that forwards application-server and program calls to a WCF
 * service channel. Set_Appserver must be called first: it stores the server and service names and
 * builds the channel held in com. ProgramLogin remembers its input so that InicializaServer can
 * later rebuild the channel and log in again with the same data. Each public method turns
 * COM-style object arguments (DBNull, single values) into the object[] shapes the service contract
 * expects, calls the channel, and turns failures into COMException. Some methods, on a
 * CommunicationException or TimeoutException, reconnect through InicializaServer and repeat the
 * call once; Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using AppServerBridge.ServiceReference;
using System.CodeDom.Compiler;
using Midas;

namespace KNmNovssBD {
    /// <summary>
    /// Metodos de Aplicacion NmNovss
    ///</summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.GuidAttribute("C1FB3945-C8D5-4359-A4B4-F2B15CD2B434")]
    public interface IKNmNovss {
        void Set_Appserver(string pStServidor, string pStServicio);

        /// <summary>
        /// Returns the service's status code, except that when the service cannot be reached the
        /// implementation returns 1 and puts the error text in p_txtError instead of throwing.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        System.DateTime BuscarFechaServidor();
        
        void ActualizarSalidas(string pStCodProg);
        
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        
        int GenerarRMT(object pDataIN);
        
        void AsignaEmpresa(object pDataIN);
        
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
    
    /// <summary>
    /// Metodos de Aplicacion NmNovss
    ///</summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.GuidAttribute("63F9DFF2-09B6-4A55-B6DE-7975C029121D")]
    [System.Runtime.InteropServices.ProgIdAttribute("KNmNovssBD.KNmNovss")]
    public class KNmNovss : IKNmNovss, IAppServer, IDisposable {
        
        /// <summary>
        /// Channel to the service, null until Set_Appserver runs; while it is null every forwarding
        /// method ends in its general catch and raises a COMException built from a
        /// NullReferenceException. Dispose treats it as an IClientChannel.
        /// </summary>
        private AppServerBridge.ServiceReference.IAppServerService com;

        public KNmNovss() {
        }

        /// <summary>
        /// Text appended to the exception type name when a timeout or communication failure is
        /// reported without a retry.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region setServer

        /// <summary>
        /// Last login input, kept by ProgramLogin so InicializaServer can replay the same login
        /// after reconnecting.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Only written by InicializaServer's replayed login; g_Txterror receives that login's
        /// error text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Connection settings kept by Set_Appserver so InicializaServer can rebuild the channel
        /// with the same server and service.
        /// </summary>
        private string g_servidor;
        private string g_servicio;

        /// <summary>
        /// Rebuilds the channel and repeats the last login; it relies on Set_Appserver and
        /// ProgramLogin having run before, because it reuses their stored values.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            // ProgramLogin returns 1 when the channel cannot be reached, so a reconnect that still
            // fails raises a COMException carrying that message instead of retrying further.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        public void Set_Appserver(string pStServidor, string pStServicio) {
            this.g_servidor = pStServidor;
            this.g_servicio = pStServicio;
            // The new channel replaces the previous reference, so every later call, including
            // retries, goes through it.
            this.com = new ServiceWrapper<AppServerBridge.ServiceReference.IAppServerService>(pStServidor, pStServicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) {

        }

        /// <summary>
        /// Releases the channel if one was created; with no prior Set_Appserver it does nothing.
        /// </summary>
        public void Dispose()
        {

            if (com != null)
            {
                // WCF throws on Close of a faulted channel, so a faulted channel is aborted and
                // any other one is closed normally.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                    ((IClientChannel)com).Close();
            }
        }
        #endregion

        #region IAppServer Members

        /// <summary>
        /// ErrorCount and OwnerData come back from the service through the out and ref parameters
        /// of whichever call succeeds, the first or the retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData) {
            try {
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned to the COM caller as DBNull.Value.
                if (res == null)
                {
                    return System.DBNull.Value;
                }
                else
                    return res;
            }
            catch (FaultException ue)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of that one; faults raised by the service pass on only their message and
                // are never retried.
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ex)
            {
                // One reconnect and one retry; an exception thrown by the retry leaves the method
                // without passing through the handlers below.
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return System.DBNull.Value;
                }
                else
                    return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (res == null)
                {
                    return System.DBNull.Value;
                }
                else
                    return res;
            }
            catch (Exception ex) {
                // The type name and message are joined with no separator, e.g.
                // "System.InvalidCastException" followed directly by the message text.
                throw new COMException(ex.GetType().FullName + ex.Message);
            } 
	    }
        
        /// <summary>
        /// Shapes the COM arguments for the contract: a null CommandText becomes "", and Params is
        /// always sent as an object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData) {
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params is first turned into "" so it is wrapped below as a one-element
            // array {""}.
            if (Params is System.DBNull) { Params = ""; }

            object[] ParamArray;
            // An array is passed through as it is; any other value, e.g. 5, is wrapped as {5}.
            if (Params is object[] && !(Params is System.DBNull))
            {
                ParamArray = (object[])Params;
            }
            else
            {
                ParamArray = new object[1];
                ParamArray[0] = Params;
            }

            try {
                
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamArray, ref OwnerData);
                // The caller gets "" back in Params; whatever the service returned in ParamArray
                // is not copied back.
                Params = "";
                return res;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer(); 
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamArray, ref OwnerData);
                Params = "";
                return res;
            }
            catch (TimeoutException ex)
            {
                InicializaServer(); 
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ParamArray, ref OwnerData);
                Params = "";
                return res;
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            } 
	    } 
	    
        /// <summary>
        /// The cast runs before the try, so a non-DBNull Data that is not an object[] raises
        /// InvalidCastException directly rather than a COMException. DBNull becomes {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data) {            
            object[] da;
            if (!(Data is System.DBNull))
            {
                da = (Object[])Data;
            }
            else
            {
                da = new object[1];
                da[0] = "";
            }

		    try {
                return com.AS_DataRequest(ProviderName, da);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer(); 
                return com.AS_DataRequest(ProviderName, da);
            }
            catch (TimeoutException ex) {
                // Unlike communication errors, a timeout here is not retried; the caller sees the
                // type name followed by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
	    }
        
        /// <summary>
        /// Reconnects and retries once on a communication error; a timeout is reported with
        /// Message.
        /// </summary>
        public object AS_GetProviderNames() {
		    try {
			    return com.AS_GetProviderNames();
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();          
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
	    } 
	    
        /// <summary>
        /// Same retry pattern as AS_GetProviderNames; OwnerData is passed through by reference.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData) {
		    try {
			    return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();              
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
	    }

        /// <summary>
        /// Same retry pattern as AS_GetParams; Row is forwarded without conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData) {
		    try {
			    return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();             
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
	    } 
	    
        /// <summary>
        /// Never reconnects: every failure, including communication errors, is reported to the
        /// caller as a COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData) {
		    try {
			    com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (TimeoutException ex) {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex) {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
	    }

        #endregion

        #region IExecutable Members

        /// <summary>
        /// Besides logging in, this is the call InicializaServer replays, so its contract of
        /// returning 1 on connection failure is what lets a reconnect report its own error.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so the input is remembered even when the cast or the
                // call fails.
                g_data_in = p_data_in;

                object[] pDataIN = (Object[])p_data_in;

                object[] pDataOUT;
                int iRes = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;

                return iRes;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                // Out parameters must be set on every return path; a boxed 0 stands for "no data"
                // and 1 signals failure.
                p_data_out = 0;
                p_txtError = ue.Message;
                return 1;
            }
            catch (TimeoutException ue)
            {
                p_data_out = 0;
                p_txtError = ue.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
      	}

        /// <summary>
        /// A DBNull input is sent as {""}; any other value must be an object[], and the cast runs
        /// before the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _pDataIN;
            if (pDataIN is System.DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
                _pDataIN = (Object[])pDataIN;
            
            try
            {
                object[] _pDataOUT;
                int _iRes = com.Generic(_pDataIN, out _pDataOUT);
                pDataOUT = _pDataOUT;
                return _iRes;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                // Communication errors are not retried here; they are reported with the type name
                // and Message.
                throw new COMException(ue.GetType().FullName + Message);
            }
            catch (TimeoutException ue)
            {
                throw new COMException(ue.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Forwards without retry; these methods put two spaces between the type name and the
        /// message.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Same non-retrying pattern as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The cast is inside the try, so a non-array argument comes back as a COMException naming
        /// InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] _pArrPrograma = (object[])pArrPrograma;
                object[] _pDataOUT;
                com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
                pDataOUT = _pDataOUT;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result; same non-retrying error mapping as the methods
        /// above.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                return com.GenerarRMT(_pDataIN);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Input must be an object[]; no reconnect is attempted on failure.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                com.AsignaEmpresa(_pDataIN);
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ue)
            {
                throw new COMException(ue.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on either a communication error or a timeout, the same way
        /// AS_ApplyUpdates does.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;
                int _iRes = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return _iRes;
            }
            catch (FaultException ue)
            {
                throw new COMException(ue.Message);
            }
            catch (CommunicationException ue)
            {
                InicializaServer();
                // Locals declared inside the try are not in scope in a catch, so the input is cast
                // again for the retry.
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;
                int _iRes = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return _iRes;
            }
            catch (TimeoutException ue)
            {
                InicializaServer();
                object[] _pDataIN = (object[])pDataIN;
                object[] _pDataOUT;
                int _iRes = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
                return _iRes;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
      	}
    }
}
