namespace Proxy.Mono.Host.PhServer
{
        /// <summary>
        /// States of the reporting module.
        /// </summary>
        public enum ReportingModuleStateEnum : int { 
                moduleStateInitializing = 0,
                /// <summary>
                /// Error is negative and OK positive, so a sign test separates them; zero means
                /// still initializing and is also the default value.
                /// </summary>
                moduleStateError = -1,
                modeulStateOK = 1,
    }
} 
