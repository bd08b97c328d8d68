/*
 * Converts between Claim and ClaimDto, singly and for lists, copying the five string fields; the
 * list forms map each element in order and turn a null list into an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace AuthServer
{
    /// <summary>
    /// Extension methods for claim serialization
    /// </summary>
    public static class ClaimSerializationExtensions
    {
        public static ClaimDto ToDto(this Claim claim)
        {
            return new ClaimDto
            {
                Type = claim.Type,
                Value = claim.Value,
                ValueType = claim.ValueType,
                Issuer = claim.Issuer,
                OriginalIssuer = claim.OriginalIssuer
            };
        }

        public static Claim ToClaim(this ClaimDto dto)
        {
            // Only these five fields survive a round trip; the claim's Subject and Properties are
            // not carried into the DTO.
            return new Claim(dto.Type, dto.Value, dto.ValueType, dto.Issuer, dto.OriginalIssuer);
        }

        public static List<ClaimDto> ToDtos(this List<Claim>? claims)
        {
            return claims?.Select(c => c.ToDto()).ToList() ?? new List<ClaimDto>();
        }

        public static List<Claim> ToClaims(this List<ClaimDto>? dtos)
        {
            return dtos?.Select(dto => dto.ToClaim()).ToList() ?? new List<Claim>();
        }
    }
}
