using System;
using System.Collections.Generic;
using System.Linq;

namespace ProxyHelperManaged
{
	public static class UtilExt
	{
		/// <summary>
		/// Create a comma-delimited string from items in a
		/// List<T>.
		/// </summary>
		public static string ToCommaDelimitedString<T>(this List<T> L)
		{
			// Items are joined in list order with no spaces, e.g. [50,100,25] gives "50,100,25";
			// an empty list gives "". A null item makes ToString throw.
			string Result = "";
			foreach (T s in L)
			{
				if (Result != "")
				{
					Result += ",";
				}
				Result += s.ToString();
			}
			return Result;
		}

		/// <summary>
		/// Create a List<long> from a string of form "50,100,25"
		/// </summary>
		public static List<long> CommaDelimitedToLongList(this string S)
		{
			List<long> result = new List<long>();
			String[] Elements = S.Split(',');
			foreach (string Element in Elements)
			{
				long Parsed;
				// Elements that do not parse, including blanks, are dropped silently, so
				// "50,,x,25" yields [50,25].
				if (long.TryParse(Element, out Parsed))
				{
					result.Add(Parsed);
				}
			}
			return result;
		}

	}
}
