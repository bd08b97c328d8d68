using System;

namespace Proxy.Entity.Common
{
    /// <summary>
    /// Description of the ProxyEventArgs.
    /// </summary>
    public class ProxyEventArgs : EventArgs
    {
        #region public properties

        /// <summary>
        /// Hr and Msg are only set by the constructors; the parameterless one gives 0 and an empty
        /// string.
        /// </summary>
        public int Hr { get; private set; }

        public string Msg { get; private set; }

        #endregion public properties

        #region constructor(s)

        /// <summary>
        /// constructor
        /// </summary>
        public ProxyEventArgs()
        {
            Hr = 0;
            Msg = string.Empty;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="hr"></param>
        /// <param name="msg"></param>
        public ProxyEventArgs(int hr, string msg)
        {
            Hr = hr;
            Msg = msg;
        }

        #endregion constructor(s)
    }
}
