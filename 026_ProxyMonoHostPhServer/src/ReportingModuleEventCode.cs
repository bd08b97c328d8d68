/*
 * Numbers the reporting module's events from zero to five, pairing name resolution and connection
 * requests with their result codes.
 */
namespace Proxy.Mono.Host.PhServer
{
        /// <summary>
        /// Events handled by the reporting module.
        /// </summary>
        public enum ReportingModuleEventCode :int 
        {    
                   idle = 0,
                   resolvename = 1,
                   resolvename_result = 2,
                   connectto = 3,
                   connectto_result = 4,
                   ping = 5,
                   /// <summary>
                   /// last aliases ping's value 5, marking the highest code.
                   /// </summary>
                   last = ping,
                } 
} 
