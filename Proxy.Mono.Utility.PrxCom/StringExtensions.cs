using System;
using System.Collections.Generic;

namespace Proxy.Mono.Utility
{
    public static class StringExtensions
    {
        public static bool EqualsNoCase(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Workstation IDs travel in the braced GUID form "{...}": a bare GUID gets its braces,
        /// anything else is returned as it is (null as "").
        /// </summary>
        public static string EnsureWorkstationIDPrefix(this string id)
        {
            Guid guid;
            if (string.IsNullOrEmpty(id))
                return "";
            if (id.StartsWith("{") || !Guid.TryParse(id, out guid))
                return id;
            return "{" + guid + "}";
        }
    }

    /// <summary>
    /// Compares strings ordinally, ignoring case.
    /// </summary>
    public class NoCaseComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            return obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }
    }
}
