namespace AuthServer.CoreServices
{
    public class AzureCloudEndpoints
    {
        /// <summary>
        ///     The default endpoint for Azure Cloud
        /// </summary>
        public static string AzureADEndpoint => "https://login.microsoftonline.com/";

        /// <summary>
        ///     The default endpoint for a Azure Cloud Graph Public
        /// </summary>
        public static string MicrosoftGraphEndpoint => "https://graph.microsoft.com/";
    }

}
