using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Claims;

namespace AuthServer
{
    /// <summary>
    /// JSON converter for List&lt;Claim&gt; that serializes as a list of simple claim objects
    /// instead of attempting to serialize complex ClaimsIdentity objects
    /// </summary>
    public class ClaimListJsonConverter : JsonConverter<List<Claim>>
    {
        public override List<Claim> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Handle case where JSON is null
            if (reader.TokenType == JsonTokenType.Null)
            {
                // JSON null reads back as an empty list, not null, so a written null does not
                // round-trip exactly.
                return new List<Claim>();
            }

            // Create a copy of options without this converter to avoid infinite recursion
            var cleanOptions = new JsonSerializerOptions(options);
            // Only the first matching converter is removed; the copied options keep all other
            // converters and settings.
            var converterToRemove = cleanOptions.Converters.FirstOrDefault(c => c is ClaimListJsonConverter);
            if (converterToRemove != null)
            {
                cleanOptions.Converters.Remove(converterToRemove);
            }

            // Must read the array from the current token; the DTO list converts with default
            // handling, avoiding recursion into this converter.
            var dtos = JsonSerializer.Deserialize<List<ClaimDto>>(ref reader, cleanOptions);
            // If the DTO list comes back null this still yields an empty list.
            return dtos.ToClaims();
        }

        public override void Write(Utf8JsonWriter writer, List<Claim> value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Create a copy of options without this converter to avoid infinite recursion
            var cleanOptions = new JsonSerializerOptions(options);
            var converterToRemove = cleanOptions.Converters.FirstOrDefault(c => c is ClaimListJsonConverter);
            if (converterToRemove != null)
            {
                cleanOptions.Converters.Remove(converterToRemove);
            }

            // Converted to DTOs first so only the five plain fields are written, never identity or
            // subject objects.
            var dtos = value.ToDtos();
            JsonSerializer.Serialize(writer, dtos, cleanOptions);
        }
    }
}
