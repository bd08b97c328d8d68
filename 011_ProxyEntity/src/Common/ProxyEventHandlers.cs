using System;

using Proxy.Entity.Web;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// APC event args
    /// </summary>
    public class MaxAccessEventArgs : EventArgs
    {
        /// <summary>
        /// ObjectId is null when the parameterless constructor is used, so handlers must check
        /// HasValue before using it.
        /// </summary>
        public Guid? ObjectId { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public MaxAccessEventArgs()
        {
            ObjectId = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MaxAccessEventArgs(Guid objectId)
        {
            ObjectId = objectId;
        }
    }

    /// <summary>
    /// Proxy Test Connection Event Args
    /// </summary>
    public class ProxyTestConnectionEventArgs : EventArgs
    {
        #region public properties

        /// <summary>
        /// public property Hr
        /// </summary>
        public int Hr { get; private set; }

        /// <summary>
        /// public property ErrorDescription
        /// </summary>
        public string ErrorDescription { get; private set; }

        /// <summary>
        /// public property GatewayProtocol
        /// </summary>
        public string GatewayProtocol { get; private set; }

        /// <summary>
        /// public property GatewaySpecifier
        /// </summary>
        public string GatewaySpecifier { get; private set; }

        /// <summary>
        /// public property CertError
        /// </summary>
        public ProxyCertError CertError { get; private set; }

        #endregion public properties

        #region constructor(s)

        /// <summary>
        /// constructor
        /// </summary>
        public ProxyTestConnectionEventArgs()
        {
            Hr = 0;
            ErrorDescription = string.Empty;
            GatewayProtocol = string.Empty;
            GatewaySpecifier = string.Empty;
            // With the parameterless constructor there is no certificate error, so handlers must
            // handle CertError being null.
            CertError = null;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="gwyProt"></param>
        /// <param name="gwySpecifier"></param>
        /// <param name="hr"></param>
        /// <param name="errDesc"></param>
        /// <param name="certError"></param>
        public ProxyTestConnectionEventArgs(string gwyProt, string gwySpecifier, int hr, string errDesc, ProxyCertError certError)
        {
            // The constructor takes the protocol and specifier first, which is not the order the
            // properties are declared in; pass arguments by position with care.
            Hr = hr;
            ErrorDescription = errDesc;
            GatewayProtocol = gwyProt;
            GatewaySpecifier = gwySpecifier;
            CertError = certError;
        }

        #endregion constructor(s)
    }

    /// <summary>
    /// Proxy Host Status Event Args
    /// </summary>
    public class ProxyHostStatusEventArgs : EventArgs
    {
        #region public properties

        /// <summary>
        /// public property Activity
        /// </summary>
        public int Activity { get; private set; }

        /// <summary>
        /// public property Info
        /// </summary>
        public string Info { get; private set; }

        #endregion public properties

        #region constructor(s)

        /// <summary>
        /// constructor
        /// </summary>
        public ProxyHostStatusEventArgs()
        {
            // Activity defaults to 0 and Info to an empty string.
            Activity = 0;
            Info = string.Empty;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="info"></param>
        public ProxyHostStatusEventArgs(int activity, string info)
        {
            Activity = activity;
            Info = info;
        }

        #endregion constructor(s)
    }

    /// <summary>
    /// Session events object
    /// Contains Session error for failed session event.
    /// </summary>
    public class SessionEventArgs : EventArgs
    {
        //Session error (when a session event - session dependant or establish - fails)
        public SessionError SessionError { get; set; }

        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public SessionEventArgs()
        {
            // A null SessionError means the event carries no failure details.
            SessionError = null;
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="sessionError">Session error</param>
        public SessionEventArgs(SessionError sessionError)
        {
            // The error is stored as given; null is allowed.
            SessionError = sessionError;
        }
    }
}
