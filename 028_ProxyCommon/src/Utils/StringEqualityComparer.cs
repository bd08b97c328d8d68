using System.Collections.Generic;

namespace Proxy.Common.Utils
{
  /// <summary>
  /// class implementing case insensitive IEqualityComparer<string>
  /// </summary>
  public class StringEqualityComparer : IEqualityComparer<string>
  {
    /// <summary>
    /// Method to compare equality of two strings ignoring case
    /// </summary>
    /// <param name="s1">string to compare</param>
    /// <param name="s2">string to compare against</param>
    /// <returns>true if instances are considered equal, else false</returns>
    public bool Equals(string s1, string s2)
    {
      // Lowercasing uses the current culture; both sides must be non-null or this throws.
      return (s1.ToLower().Equals(s2.ToLower()));
    }

    /// <summary>
    /// Method to compute hash code of the string
    /// </summary>
    /// <param name="s">string to compute hash for</param>
    /// <returns>computed hash code for input instance</returns>
    public int GetHashCode(string s)
    {
      // Uses the same lowercasing as Equals, so strings that compare equal also get the same hash.
      return s.ToLower().GetHashCode();
    }

  }
}
