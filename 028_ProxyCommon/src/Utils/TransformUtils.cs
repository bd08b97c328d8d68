using static Proxy.Log.LogManager;
using System;
using System.Globalization;

namespace Proxy.Common.Utils
{
  /// <summary>
  /// Contains Utility methods to support custom converstion of numerical types
  /// </summary>
  public static class TransformUtils
  {
    /// <summary>
    /// this method will take a string date format and convert it to a DateTime object
    /// </summary>
    /// <param name="dateString">representation of date to be parsed</param>
    /// <returns>
    /// a DateTime object regardless of the recieved format converted to 
    /// the local time zone indicated by the server
    /// </returns>
    public static DateTime? ParseDateTime(string dateString)
    {
      // Null or empty input returns null and is not logged.
      DateTime? result = null; //default value return nullable

      //If String is empty or null return null
      if (string.IsNullOrEmpty(dateString))
      {
        return result;
      }

      PrxLog.WriteInfo("Parsing Date string: " + dateString);

      //Parse DateTime String
      DateTime tmpDate;
      // The formats are tried in order with the invariant culture. The custom patterns read "UTC"
      // as literal text, so RoundtripKind leaves those results Unspecified instead of Utc.
      string[] formats = new[]{"ddd, dd MMM yyyy HH:mm:ss UTC", //Fixes bug in Console Servers that changed to using 
                                                                //a custom , but not standard, header string
                               "ddd, d MMM yyyy HH:mm:ss UTC",  //When day of month is single digit
                               "o",                           // standard for acceptable format
                               "r", //standard for acceptable format
                               "R"}; //standard for acceptable format


      if (DateTime.TryParseExact(dateString, formats, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out tmpDate))
      {
        result = tmpDate;
      }
      else if(DateTime.TryParse(dateString, out tmpDate))
      {
        result = tmpDate;
      }
      else
      {
        // Last attempt treats the input as UTC; unparsable text leaves the result null.
        if (DateTime.TryParse(dateString, null, DateTimeStyles.AssumeUniversal, out tmpDate))
        {
          result = tmpDate;
        }
      }

      //ensure final value was parsed and return DateTime object
      if (result == null)
      {
        PrxLog.WriteError("Error parsing date with string: " + dateString);
      }

      return result;
    }
  }
}
