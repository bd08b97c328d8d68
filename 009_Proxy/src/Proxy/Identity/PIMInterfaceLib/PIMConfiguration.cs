/*
 * Adapts the abstract-layer PIMConfiguration to the IPIMConfiguration interface by forwarding each
 * interface property to the inherited one. Setting Logger attaches a sink to the process-wide
 * LogManager, so it affects all logging, not only this configuration.
 */
using Proxy.Interface.Log;
using Proxy.Identity.Log;
using Proxy.Identity.PIMInterfaceAbstract;

namespace Proxy.Identity.PIMInterfaceLib
{
    public class PIMConfiguration : Proxy.Identity.PIMInterfaceAbstract.PIMConfiguration, IPIMConfiguration
    {
        public IParentDiagnosticLogSink Logger
        {
            set
            {
                LogManager.SetParentLogger(value);
            }
        }

        PIMLocalAccessFlags IPIMConfiguration.localAccessFlags
        {
            get
            {
                // The two flag enums live in different namespaces, and the cast converts by
                // underlying numeric value, so their members must keep matching values.
                return (PIMLocalAccessFlags)base.localAccessFlags;
            }
            set
            {
                base.localAccessFlags = (Proxy.Identity.PIMInterfaceAbstract.PIMLocalAccessFlags)value;
            }
        }

        public PIMConfiguration() { }

        /// <summary>
        /// The explicit implementations read and write the inherited properties, so values set
        /// through the interface and through the base class are the same.
        /// </summary>
        string IPIMConfiguration.serverURL
        {
            get { return serverURL; }
            set { serverURL = value; }
        }

        string IPIMConfiguration.PIMAPIClient
        {
            get { return PIMAPIClient; }
            set { PIMAPIClient = value; }
        }

        string IPIMConfiguration.PIMAPIKey
        {
            get { return PIMAPIKey; }
            set { PIMAPIKey = value; }
        }
    }
}
