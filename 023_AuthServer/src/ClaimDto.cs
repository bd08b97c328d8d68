/*
 * Serializable string-only shape of a Claim, carrying its type, value, value type and both
 * issuers.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Claims;

namespace AuthServer
{
    /// <summary>
    /// DTO for serializing claims without complex objects
    /// </summary>
    public class ClaimDto
    {
        public string Type { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        /// <summary>
        /// These defaults stay when JSON omits a property; ToClaim passes them unchanged to the
        /// Claim constructor.
        /// </summary>
        public string ValueType { get; set; } = "http://www.w3.org/2001/XMLSchema#string";
        public string Issuer { get; set; } = "LOCAL AUTHORITY";
        public string OriginalIssuer { get; set; } = "LOCAL AUTHORITY";
    }
}
