using AuthServer.CoreServices;

namespace AuthServer.Pages
{
    internal static class EventIds
    {
        /// <summary>
        /// UI Exceptions
        /// </summary>
        // ------------------------------
        private const int UIEventsStart = 10000;

        // ------------------------------
        // ConsentPageException
        // ------------------------------
        private const int ConsentEventsStart = 11000;

        /// <summary>
        /// This exception represents a bad programming error, as it is thrown when the controller fails
        /// to set the ViewModel.ClientId and ViewModel.ScopesConsents before rendering the view. 
        /// </summary>
        public const int InvalidId = ConsentEventsStart;

        /// <summary>
        /// This exception is thrown when consent is given to a different client ID than the one specified in the request.
        /// </summary>
        public const int NoConsentMatchingRequest = ConsentEventsStart + 1; // event id 11001        

        // ------------------------------
        // ExternalLogin/CallbackException
        // ------------------------------
        private const int ExternalLoginEventsStart = 12000;

        /// <summary>
        /// This exception is thrown when we don't receive the external id claims on callback from external login.
        /// </summary>
        public const int ExternalClaims = ExternalLoginEventsStart; // event id 12000        

        // ------------------------------
        // Ciba/IndexException
        // ------------------------------
        private const int CibaEventsStart = 13000;

        /// <summary>
        /// This exception is thrown when the request parameter is an invalid ID
        /// </summary>
        public const int InvalidBackchannelLoginId = CibaEventsStart;

        /// <summary>
        /// This exception is thrown when we can't find a matching ciba login request.
        /// </summary>
        public const int NoMatchingBackchannelLoginRequest = CibaEventsStart + 1; // event id 13001        
    }
}
