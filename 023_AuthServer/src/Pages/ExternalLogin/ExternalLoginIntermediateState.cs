/*
 * Holds the state of an external login between steps: the local user, whether the client is
 * native, the external provider and the user's id there, extra local claims, the sign-in
 * properties and the return URL. Every property must be set when the object is built, and each is
 * also marked for data-annotation validation.
 */
using AuthServer.Providers;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authentication;

namespace AuthServer.Pages.ExternalLogin
{
    public class ExternalLoginIntermediateState
    {
        #region jsonized properties
        [Required]
        public required ApplicationUser User { get; set; }
        [Required]
        public required bool IsNativeClient { get; set; }
        [Required]
        public required string Provider { get; set; }
        [Required]
        public required string ProviderUserId { get; set; }
        /// <summary>
        /// The claims list is read and written through ClaimListJsonConverter rather than the
        /// default JSON handling.
        /// </summary>
        [Required]
        [JsonConverter(typeof(ClaimListJsonConverter))]
        public required List<Claim> AdditionalLocalClaims { get; set; }
        [Required]
        public required AuthenticationProperties LocalSignInProps { get; set; }
        [Required]
        public required string ReturnUrl { get; set; }
        #endregion
    }
}
