using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Host.PhSettings;

namespace Proxy.Mono.Host.PhServer 
{
    /// <summary>
    /// StatusReport extensions for the management graph. 
    /// This interface is implemented by the StatusReport class but can be queried by the PhSettings module 
    /// to send asynchronously negotiated information to the DDB.
    /// </summary>
    public interface IStatusReportEx
    {

        /// <summary>
        /// Settings module has added a context. This context is pending for the production of the mapping table 
        /// the tocheck one. To be removed after it has been checked.
        /// </summary>
        /// <param name="ctx"></param>
        void ProcessSettingsContextAdded(SettingsContext ctx);


        /// <summary>
        /// Called when the settings module drops a context; an implementation should also drop any
        /// pending check kept for that context since ProcessSettingsContextAdded.
        /// </summary>
        void ProcessSettingsContextDeleted(SettingsContext ctx);


        /// <summary>
        /// Called when an existing context changes; the same SettingsContext instance may arrive
        /// here after it was first reported through ProcessSettingsContextAdded.
        /// </summary>
        void ProcessSettingsContextChanged(SettingsContext ctx);

    }

} /* end namsesapce */
