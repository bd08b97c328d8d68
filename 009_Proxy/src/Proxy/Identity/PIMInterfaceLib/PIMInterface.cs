/*
 * Exposes a COM-visible implementation of IPIMInterface that forwards every call to a
 * PIMInterface_v11 instance created in the constructor. Most members turn any .NET exception into
 * a COMException that keeps the original as its inner exception, so COM callers get a failure with
 * the message. ValidateToken, RefreshToken, GetMembershipsForComputer and the configuration getter
 * forward calls without that wrapping. The nested COMPIMConfiguration does the same for a
 * PIMConfiguration, wrapping exceptions only in its setters, and its Logger setter also links two
 * log managers.
 */
using System;
using System.Runtime.InteropServices;

using Proxy.Identity.PIMInterfaceAbstract;
using Proxy.Interface.Log;

namespace Proxy.Identity.PIMInterfaceLib
{
    /// <summary>
    /// With ClassInterfaceType.None, COM clients reach this class only through IPIMInterface. The
    /// fixed GUID is its CLSID, so changing it breaks registrations and clients that create the
    /// class by that ID.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F6323236-2910-11E2-A0AC-005056C00008")]
    public class PIMInterface : IPIMInterface
    {
        /// <summary>
        /// The single target of every forwarded call, created once per instance and never replaced.
        /// </summary>
        private PIMInterface_v11 piminterfacenet_;

        public PIMInterface()
        {
            piminterfacenet_ = new PIMInterface_v11();
        }

        /// <summary>
        /// GC.Collect with no arguments forces an immediate collection of all generations, so a COM
        /// client can trigger cleanup on demand.
        /// </summary>
        public void ForceGarbageCollection()
        {
            GC.Collect();
        }

        /*
         * IPIMInterface
         *
         */

        public IPIMConfiguration configuration
        {
            get
            {
                // Returned without exception wrapping, unlike the members below.
                return piminterfacenet_.configuration;
            }
        }

        public string accountAuthorities
        {
            get
            {
                // A COMException from the delegate is rethrown unchanged and keeps its HRESULT;
                // any other exception is wrapped using the same message.
                try
                {
                    return piminterfacenet_.accountAuthorities;
                }
                catch (COMException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }
        public string computerAuthorities
        {
            get
            {
                try
                {
                    return piminterfacenet_.computerAuthorities;
                }
                catch (COMException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }

        public IPIMAccountCollection SearchForAccounts(string Authority,
                                                       string SearchText,
                                                       PIMSearchFlags Flags,
                                                       int SizeLimit)
        {
            // Unlike the authority properties, this catch also takes COMException, so a
            // COMException raised by the delegate is wrapped in a new one with the original as the
            // inner exception.
            try
            {
                return piminterfacenet_.SearchForAccounts(
                     Authority, SearchText, Flags, SizeLimit);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message, e);
            }
        }
        public string GetDistinguishedNameForComputer(string Authority, string MachineName)
        {
            try
            {
                return piminterfacenet_.GetDistinguishedNameForComputer(
                     Authority, MachineName);
            }
            catch (Exception e)
            {
                throw new COMException(e.Message, e);
            }
        }

        public string GetPIMOperationMode
        {
            get
            {
                try
                {
                    return piminterfacenet_.GetPIMOperationMode;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }

        public string GetPIMPreferUPNname
        {
            get
            {
                try
                {
                    return piminterfacenet_.GetPIMPreferUPNname;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }

        public string GetPIMRequireLDAPS
        {
            get
            {
                try
                {
                    return piminterfacenet_.GetPIMRequireLDAPS;
                }
                catch (Exception e)
                {
                    throw new COMException(e.Message, e);
                }
            }
        }

        public PRXCMNLib.IProxyNamedValues GetPIMSignonInfo()
        {
            try
            {
                PRXCMNLib.IProxyNamedValues Signonitemsby = piminterfacenet_.GetPIMSignonInfo();
                // A null result is turned into an exception here, so the catch below reports it
                // like any other failure.
                if (Signonitemsby == null)
                {
                    throw new Exception("null return value");
                }
                return Signonitemsby;
            }
            catch (Exception e)
            {
                // Uses a fixed message, so the cause can only be read from the inner exception.
                throw new COMException("ERROR in GetPIMSignonInfo", e);
            }
        }

        /// <summary>
        /// Forwarded with no try block, so exceptions reach the COM caller unwrapped; the next two
        /// methods do the same.
        /// </summary>
        public IPIMAccount ValidateToken(string accessToken, string refreshToken, out System.String groupMemberships)
        {
            return piminterfacenet_.ValidateToken(accessToken, refreshToken, out groupMemberships);
        }

        public string RefreshToken(string refreshTokenIn, out string refreshTokenOut)
        {
            return piminterfacenet_.RefreshToken(refreshTokenIn, out refreshTokenOut);
        }

        public string GetMembershipsForComputer(string Authority, string MachineName)
        {
            return piminterfacenet_.GetMembershipsForComputer(Authority, MachineName);
        }

        /// <summary>
        /// COM-facing wrapper over its own new PIMConfiguration. The getters forward directly, and
        /// the setters wrap failures in COMException.
        /// </summary>
        public class COMPIMConfiguration : IPIMConfiguration
        {
            private PIMConfiguration configuration_;

            public COMPIMConfiguration()
            {
                configuration_ = new PIMConfiguration();
            }

            public IParentDiagnosticLogSink Logger
            {
                set
                {
                    try
                    {
                        configuration_.Logger = value;
                        // Runs after the assignment and copies the identity log manager's logger
                        // into Proxy.Log.LogManager. Code that logs through that manager, such as
                        // TLSEnvironment, then writes to the same object.
                        Proxy.Log.LogManager.EvvorioLog = Proxy.Identity.Log.LogManager.EvvorioLog;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            public PIMLocalAccessFlags localAccessFlags
            {
                get
                {
                    // Enum casts convert by underlying numeric value, so the two flag types must
                    // keep the same number for each flag; the setter below relies on this too.
                    return (PIMLocalAccessFlags)configuration_.localAccessFlags;
                }

                set
                {
                    try
                    {
                        configuration_.localAccessFlags = (PIMInterfaceAbstract.PIMLocalAccessFlags)value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            public string serverURL
            {
                get
                {
                    return configuration_.serverURL;
                }

                set
                {
                    try
                    {
                        configuration_.serverURL = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            /// <summary>
            /// The API client and key setters follow the same pattern: assignment inside a try,
            /// with any failure rethrown as COMException around the original.
            /// </summary>
            public string PIMAPIClient
            {
                get
                {
                    return configuration_.PIMAPIClient;
                }

                set
                {
                    try
                    {
                        configuration_.PIMAPIClient = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }

            public string PIMAPIKey
            {
                get
                {
                    return configuration_.PIMAPIKey;
                }

                set
                {
                    try
                    {
                        configuration_.PIMAPIKey = value;
                    }
                    catch (Exception e)
                    {
                        throw new COMException(e.Message, e);
                    }
                }
            }
        }
    }
}
