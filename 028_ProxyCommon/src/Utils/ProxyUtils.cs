using Newtonsoft.Json;
using Proxy.Common;
using Proxy.Common.Enums;
using Proxy.Common.Utils;
using static Proxy.Log.LogManager;
using ProxySDKv10;
using HostTransience = Proxy.Common.Enums.HostTransience;
using ProxyAccountType = Proxy.Common.Enums.ProxyAccountType;
using UserCategoryEnum = Proxy.Common.Enums.UserCategoryEnum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Proxy.Common.Utils
{
  /// <summary>
  /// Implements all proxy common anonymous utility methods
  /// </summary>
  public static class ProxyUtils
  {
    /// <summary>
    /// lock object to create MD5 hash instance that is shared across request threads
    /// </summary>
    static Object syncObj = new Object();

    /// <summary>
    /// MD5 hash instance shared across request thread threads
    /// Create shared instance on first call.
    /// </summary>
    private static MD5 hasher;

    /// <summary>
    /// Double-checked lazy creation: the outer null test skips the lock once the instance exists,
    /// and the inner test stops two threads that both saw null from each creating one.
    /// </summary>
    public static MD5 Hasher
    {
      get
      {
        if (hasher == null)
        {
          lock (syncObj)
          {
            if (hasher == null)
              hasher = MD5.Create();
          }
        }

        return hasher;
      }
    }

    /// <summary>
    /// Method to get user category display name form user category enum
    /// </summary>
    /// <param name="UserCategory">User category type</param>
    /// <param name="IsOperationModeHosted">Indicates whether app is in hosted mode</param>
    /// <returns>user category display name</returns>
    public static string GetUserCategoryDisplay(UserCategoryEnum UserCategory, bool IsOperationModeHosted)
    {
      // The administrator and master categories change their label with the hosted flag; every
      // other category has a single label.
      switch (UserCategory)
      {
        case UserCategoryEnum.usercatAdministrator:
          return IsOperationModeHosted ? "Global Administrator" : "Administrative User";
        case UserCategoryEnum.usercatMaster:
          return IsOperationModeHosted ? "Subscription User" : "Standard User";
        case UserCategoryEnum.usercatPersonal:
          return "Personal User";
        case UserCategoryEnum.usercatSystem:
          return "System";
        case UserCategoryEnum.usercatLimitedAdmin:
          return "Limited Administrator";
        case UserCategoryEnum.usercatGlobalUser:
          return "Global User";
        case UserCategoryEnum.usercatSubscriptionAdmin:
          return "Subscription Administrator";
        case UserCategoryEnum.usercatServerAdmin:
          return "Server Administrator";
        case UserCategoryEnum.usercatLimitedSubAdmin:
          return "Limited Subscription Administrator";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Method to get account type display name from account type enum
    /// </summary>
    /// <param name="accountType">Account type</param>
    /// <returns>account type display name</returns>
    public static string GetAccountTypeDisplay(ProxyAccountType accountType)
    {
      switch (accountType)
      {
        case ProxyAccountType.acctypeUser:
          return "User";
        case ProxyAccountType.acctypeGroup:
          return "Group";
        default:
          return "Unknown";
      }
    }

    /// <summary>
    /// Extract account name and domain from unique account name
    /// </summary>
    /// <param name="accountName">Unique account name</param>
    /// <param name="uName">account name</param>
    /// <param name="uDomain">account domain</param>
    public static void ParseUserName(string accountName, out string uName, out string uDomain)
    {
      // Only a separator after the first character counts, so "@domain" or "\name" is returned
      // whole as the name with an empty domain.
      if (accountName.IndexOf("@") > 0)
      {
        // Only the first two pieces are kept, so "a@b@c" gives name "a" and domain "b". A null
        // accountName throws here.
        uName = accountName.Split('@')[0];
        uDomain = accountName.Split('@')[1];
      }
      else if (accountName.IndexOf(@"\") > 0)
      {
        // The backslash form is domain\name, so the domain comes first. Only the first two pieces
        // are kept.
        uName = accountName.Split('\\')[1];
        uDomain = accountName.Split('\\')[0];
      }
      else
      {
        uName = accountName;
        uDomain = string.Empty;
      }
    }

    /// <summary>
    /// Extract port number from protocol string
    /// </summary>
    /// <param name="protocol">protocol string</param>
    /// <returns>port number</returns>
    public static int GetPort(string protocol)
    {
      if (protocol != null)
      {
        if (protocol.IndexOf("|") > 0)
        {
          // Expects "protocol|port", e.g. "tcp|0x1F90" gives 8080 and "tcp|8080" gives 8080. A
          // port that is not numeric throws FormatException to the caller.
          string portStr = protocol.Split('|')[1];
          // Any "0x" in the port text selects base 16; Convert.ToInt32 with base 16 accepts the
          // "0x" prefix.
          if (portStr.IndexOf(@"0x") >= 0)
            return Convert.ToInt32(portStr, 16);
          else
            return Convert.ToInt32(portStr);
        }
      }
      // Null input, or input with no '|' after the first character, yields port 0.
      return 0;
    }

    /// <summary>
    /// Extract protocol string from protocol string that contains port
    /// </summary>
    /// <param name="protocol">protocol string</param>
    /// <returns>protocol string</returns>
    public static string GetProtocol(string protocol)
    {
      if (protocol != null)
      {
        if (protocol.IndexOf("|") > 0)
        {
          // Drops everything from the first '|' onward; a string with no separator is returned as
          // it is.
          return protocol.Split('|')[0];
        }
        else
          return protocol;
      }
      return string.Empty;
    }

    /// <summary>
    /// Convert hex id to long value
    /// </summary>
    /// <param name="hexId">Hex id string</param>
    /// <returns>id in long form</returns>
    public static long ConvertIdToLong(string hexId)
    {
      try
      {
        // An empty id maps to 0. A null id throws NullReferenceException, which the catch below
        // also absorbs.
        return (hexId.Equals(string.Empty) ? 0 : Convert.ToInt64(hexId, 16));
      }
      catch (Exception)
      {
        // On bad hex, null input or overflow, the result is the current UTC file time rather than
        // an error value, so callers cannot tell a failure apart from a real id.
        return DateTime.Now.ToFileTimeUtc();
      }
    }

    /// <summary>
    /// converts id of type long to hex string
    /// </summary>
    /// <param name="id">id to be converted to hex string</param>
    /// <returns>id in hex string form</returns>
    public static string ConvertIdToHex(long id)
    {
      try
      {
        // The "x" format already yields lowercase digits; negative ids come out as two's
        // complement, e.g. -1 becomes "ffffffffffffffff".
        return id.ToString("x").ToLower();
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Evaluate if the input string conforms to IPV4 address format
    /// </summary>
    /// <param name="ipAddress">Input IP address</param>
    /// <returns>True if input conforms to ipv4 format, else false</returns>
    public static bool IsValidIPV4Address(string ipAddress)
    {
      // A null address throws here. Input with no dot is refused before IPAddress.TryParse, which
      // would otherwise accept shorthand forms such as "1" or "0x7f000001".
      if (ipAddress.IndexOf('.') == -1)
      {
        return false;
      }

      // check for standard IP address dotted notation: nn.nn.nn.nn
      if (ipAddress.IndexOf('.') != -1)
      {
        // Exactly three dots are required, so "10.1.1" and "10.1.1.1." are both refused.
        int count = ipAddress.Count(c => c == '.');
        if (count != 3)
          return false;
      }

      // Windows can interpret numbers in octal or hexadecimal format, so can browser.
      // To avoid confusion, we will not accept host names that contain leading zeros
      if (ipAddress.StartsWith("0"))
        return false;

      // check for hexadecimal literal
      if (ipAddress.IndexOf("0x") != -1)
        return false;

      // checks if the given address is in a valid IPv4 format
      IPAddress parsedIPAddress;
      // TryParse can still map an IPv4-compatible string to another family, so the family is
      // checked as well.
      if (IPAddress.TryParse(ipAddress, out parsedIPAddress) && parsedIPAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Evaluate if the input string conforms to IPV6 address format
    /// </summary>
    /// <param name="ipAddress">Input IP address</param>
    /// <returns>True if input conforms to ipv6 format, else false</returns>
    public static bool IsValidIPV6Address(string ipAddress)
    {
      // Requiring a ':' keeps dotted IPv4 text out, and refusing '%' rejects scoped addresses such
      // as "fe80::1%4".
      if (ipAddress.IndexOf(':') == -1 ||
        (ipAddress.IndexOf('%') != -1))
      {
        return false;
      }

      // checks if the given address is in a valid IPv6 format
      try
      {
        IPAddress parsedIPAddress;
        // IPAddress.TryParse reports failure by returning false, so the catch covers only
        // unexpected errors.
        if (IPAddress.TryParse(ipAddress, out parsedIPAddress) && parsedIPAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
        {
          return true;
        }
      }
      catch (Exception e)
      {
        PrxLog.WriteWarning("ProxyUtils::IsValidIPV6Address - Error evaluating IPV6 address, input{0}", ipAddress);
        PrxLog.WriteException(e);
        return false;
      }
      return false;
    }

    /// <summary>
    /// Clean a proposed station file name by removing characters not permitted in a Windows folder or file name
    /// </summary>
    /// <param name="inVal">Input value to be cleaned for folder/file name using</param>
    /// <returns>Proposed folder/file name cleaned of invalid characters</returns>
    public static string StationFileName(string inVal)
    {
      string outVal = inVal;

      // Null and empty input are returned unchanged.
      if (!String.IsNullOrEmpty(inVal))
      {
        const char chrReplace = '-';
        char[] invalid = inVal.ToCharArray();
        var sb = new StringBuilder();
        foreach (char ch in invalid)
        {
          // Every listed character becomes '-' one for one, so the length is kept: "a:b/c" becomes
          // "a-b-c".
          switch (ch)
          {
            case '*': //asterisk (certain usages in SQL)
            case '?': //question mark (certain usages in SQL)
            case '|': //pipe
            case ':': //colon
            case '/': //forward slash
            case '\\': //backslash
            case '"': //double quote
            case '<': //less than
            case '>': //greater than
              sb.Append(chrReplace);
              break;
            default:
              sb.Append(ch);
              break;
          }
        }
        outVal = sb.ToString();
      }

      return outVal;
    }

    /// <summary>
    /// Escapes certain characters in the input string so that all characters are used literally
    /// </summary>
    /// <param name="inVal">Input value to be escaped</param>
    /// <returns>escaped value</returns>
    public static string EscapeInputString(string inVal) //converts to a format that is fit for LIKE in query
    {
      string outVal = inVal;

      if (!String.IsNullOrEmpty(inVal))
      {

        // '[' has to be escaped first; running this after the other replacements would escape the
        // brackets they add.
        outVal = outVal.Replace("[", "[[]");
        outVal = outVal.Replace("_", "[_]");
        outVal = outVal.Replace("%", "[%]");
        // The space is wrapped too, so "a_b c" becomes "a[_]b[ ]c".
        outVal = outVal.Replace(" ", "[ ]");
      }

      return outVal;
    }

    /// <summary>
    /// Escapes certain characters in the input string so that all characters are used literally
    /// </summary>
    /// <param name="inVal">Input value to be escaped</param>
    /// <returns>escaped value</returns>
    public static string EscapeInputStringQuery(string inVal) //converts to a format that is fit for LIKE in query
    {
      string outVal = inVal;

      if (!String.IsNullOrEmpty(inVal))
      {

        // Same order rule as EscapeInputString: '[' is escaped before the bracket forms added
        // below.
        outVal = outVal.Replace("[", "[[]");
        outVal = outVal.Replace("_", "[_]");
        outVal = outVal.Replace("%", "[%]");
        outVal = outVal.Replace(" ", "[ ]");
      }

      return outVal;
    }

    /// <summary>
    /// Method to convert input HostService enum to display name
    /// </summary>
    /// <param name="enumService">Input HostService enum</param>
    /// <returns>display name correponding to input HostService enum</returns>
    public static string ServiceDisplay(HostService enumService)
    {
      // Services with no display name give an empty string, not "Unknown" as the user and account
      // lookups do.
      switch (enumService)
      {
        case HostService.hostserviceAD:
          return "Remote Management";

        case HostService.hostserviceCH:
          return "Chat";

        case HostService.hostserviceCL:
          return "Clipboard";

        case HostService.hostserviceFT:
          return "File Transfer";

        case HostService.hostserviceMP4:
          return "Remote Screen";

        case HostService.hostserviceRC:
          return "Remote Control";

        case HostService.hostserviceRP:
          return "Remote Printing";

        case HostService.hostserviceSP:
          return "Remote Speaker";

        case HostService.hostserviceTM:
          return "Remote Terminal";

        case HostService.hostserviceSD:
          return "Software Deployment";

        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// Encode input string
    /// </summary>
    /// <param name="input">to be encoded input string</param>
    /// <returns>encoded input string</returns>
    public static string EncodeString(string input)
    {
      if (String.IsNullOrEmpty(input))
      {
        return input;
      }

      // Null and empty input skip the encoder and are returned unchanged. The false argument is
      // the AntiXSS option controlling named entities.
      return Microsoft.Security.Application.Encoder.HtmlEncode(input, false);
    }

    /// <summary>
    /// Escape input string
    /// </summary>
    /// <param name="input">Input string to be escaped</param>
    /// <returns>escaped input string</returns>
    public static string EscapeString(string input)
    {
      if (String.IsNullOrEmpty(input))
      {
        return input;
      }
      // The backslash is doubled first; doing it later would double the backslashes added for the
      // quotes.
      return input.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\'");
    }

    /// <summary>
    /// Decode input string
    /// </summary>
    /// <param name="input">input string to be decoded</param>
    /// <returns>decoded input string</returns>
    public static string DecodeString(string input)
    {
      return HttpUtility.HtmlDecode(input);
    }

    /// <summary>
    /// Decode input values e.g. querystring parameter values, ajax post data etc
    /// </summary>
    /// <param name="val">Input value to be decoded</param>
    /// <returns>decoded value</returns>
    public static string DecodeInput(string val)
    {
      if (!String.IsNullOrEmpty(val))
      {
        // URL decoding runs only when a '%' is present, so a literal '+' survives in values that
        // were never URL encoded. HTML decoding always runs afterwards.
        if (val.IndexOf("%") != -1)
          return HttpUtility.HtmlDecode(HttpUtility.UrlDecode(val, System.Text.Encoding.UTF8));
        else
          return HttpUtility.HtmlDecode(val);
      }
      return val;
    }

    /// <summary>
    /// Encode input values e.g. querystring parameter values, ajax post data etc
    /// </summary>
    /// <param name="val">Input value to be encoded</param>
    /// <returns>encoded value</returns>
    public static string EncodeInput(string val)
    {
      // URL encoding runs first and HTML encoding second; DecodeInput undoes them in the reverse
      // order. A space is written as "%20", not "+", as DecodeInput URL-decodes only on a '%'.
      return HttpUtility.HtmlEncode(HttpUtility.UrlEncode(val)?.Replace("+", "%20"));
    }

    /// <summary>
    /// Get MD5 hash of the input string
    /// </summary>
    /// <param name="input">Input value for which MD5 hash has to be computed</param>
    /// <returns>MD5 hash of input value</returns>
    public static string GetMd5Hash(string input)
    {
      // Every thread uses the one shared Hasher instance, one at a time. A null input throws in
      // GetBytes.
      byte[] hash;
      lock (syncObj)
        hash = Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < hash.Length; i++)
      {
        // Two lowercase hex digits per byte, so the 16-byte MD5 result gives 32 characters.
        sb.Append(hash[i].ToString("x2"));
      }
      return sb.ToString();
    }

    /// <summary>
    /// Convert input DateTime to string using the input DateTime format
    /// </summary>
    /// <param name="dt">Input DateTime value</param>
    /// <param name="dateTimeFormat">Format DateTime should be converted to string in</param>
    /// <returns>DateTime converted to string</returns>
    public static string ToDateTimeString(this DateTime dt, string dateTimeFormat)
    {
      return dt.ToString(dateTimeFormat);
    }

    /// <summary>
    /// Convert input string array to comma separated string
    /// </summary>
    /// <param name="strArray">Input string array</param>
    /// <returns>comma separated string</returns>
    public static string ConvertToCommaDelStr(string[] strArray)
    {
      return string.Join(",", strArray);
    }

    /// <summary>
    /// Method to trim scheme from path
    /// </summary>
    /// <param name="path">path to evaluate</param>
    /// <returns>path without scheme</returns>
    public static string TrimUrlScheme(string path)
    {
      // assumes URL scheme to be http or https only.

      if (!string.IsNullOrEmpty(path))
      {
        if (path.StartsWith("https", StringComparison.CurrentCultureIgnoreCase))
          return path.Substring(5);
        else if (path.StartsWith("http", StringComparison.CurrentCultureIgnoreCase))
          return path.Substring(4);
        else
          return path;
      }

      return path;
    }

    /// <summary>
    /// Method to extract name from name value pair
    /// </summary>
    /// <param name="input">string containing name value pair</param>
    /// <returns>name portion of name value pair</returns>
    public static string ExtractTagName(string input)
    {
      if (!string.IsNullOrEmpty(input) && input.IndexOf("=", 0) != -1)
      {
        // Only the text before the first '='; input with no '=' is returned whole, null included.
        return input.Split('=')[0];
      }
      else
        return input;
    }

    /// <summary>
    /// Method to extract value from name value pair
    /// </summary>
    /// <param name="input">string containing name value pair</param>
    /// <returns>value portion of name value pair</returns>
    public static string ExtractTagValue(string input)
    {
      if (!string.IsNullOrEmpty(input) && input.IndexOf("=", 0) != -1)
      {
        // Everything after the first '=', so "a=b=c" gives "b=c". Input with no '=' gives an empty
        // string.
        return input.Substring(input.IndexOf("=", 0) + 1);
      }
      else
        return string.Empty;
    }

    /// <summary>
    /// Method to validate input key value against defined patttern
    /// </summary>
    /// <param name="keyVal">Input key value to be validated</param>
    /// <returns>true if input key matches, false otherwise</returns>
    public static bool ValidateKeyPattern(string keyVal)
    {
      // Null input throws ArgumentNullException from Regex.IsMatch; empty input is refused because
      // at least one character is required.
      return Regex.IsMatch(keyVal, "^[A-Za-z0-9{}=_\\-]+$");
    }

    /// <summary>
    /// Method to validate input newtowrk value against defined patttern
    /// </summary>
    /// <param name="networkValue">Input network value to be validated</param>
    /// <returns>true if input network matches, false otherwise</returns>
    public static bool ValidateNetworksValue(string networkValue)
    {
      // Allows the brackets, colons, dots, '/' and '%' found in IPv4 and IPv6 addresses, masks and
      // scope ids.
      return Regex.IsMatch(networkValue, "^[\\[\\]A-Za-z0-9/():.%]+$");
    }

    /// <summary>
    /// Method to validate subscription name against defined pattern
    /// </summary>
    /// <param name="subscriptionName">Subscription name</param>
    /// <returns>true if subscription name is valid, false otherwise</returns>
    public static bool ValidateHostedSubscriptionName(string subscriptionName)
    {
      return Regex.IsMatch(subscriptionName, "^[A-Za-z0-9 ]+$");
    }

    /// <summary>
    /// Method to validate uniqueId against pattern
    /// </summary>
    /// <param name="uniqueId"></param>
    /// <returns></returns>
    public static bool ValidateUniqueId(string uniqueId, string target)
    {
      // Only the targets "gwy" and "hst" are recognised, compared case-sensitively; any other
      // target is refused.
      if (string.IsNullOrEmpty(uniqueId) || string.IsNullOrEmpty(target))
        return false;

      // Checking only the Unique account id and verifying whether the other characters are valid or not.

      if (target.Equals("gwy")) //forgateway setting
      {
        // Gateway Unique account name format:  <IsTrusted UserAuth>|<Gateway name>|<Network name>|[Optional] <Applicable only when IsTrusted UserAuth is False> <Subscription GUID>.<Globally unique name>
        if (uniqueId.StartsWith("False", StringComparison.CurrentCultureIgnoreCase))
        {
          // Untrusted user's account id is Globally unique account name
          var subParts = uniqueId.Split('|');
          // Split never returns null; the length test refuses input that has no '|' at all.
          if (subParts == null || subParts.Length < 2)
            return false;
          // Only the second field is checked against the id pattern; the other fields may hold any
          // characters.
          return ValidateAccountIdValue(subParts[1]);
        }
        else if (uniqueId.StartsWith("True", StringComparison.CurrentCultureIgnoreCase))
        {
          // Trusted user's account id is prefix(local or local) + uniqueID
          var subParts = uniqueId.Split('|');
          if (subParts == null || subParts.Length < 2)
            return false;
          return ValidateAccountIdValue(subParts[1]);
        }

        // Reached when the text starts with neither "True" nor "False", and the whole string must
        // then match the id pattern.
        return (!string.IsNullOrEmpty(uniqueId) && ValidateAccountIdValue(uniqueId));
      }

      if (target.Equals("hst")) //forhost setting
      {
        // Host unique id format: <IsUntrusted>|<Network Name>|<Id> or <Id>
        if (uniqueId.Contains("|"))
        {
          var subParts = uniqueId.Split('|');
          // The piped host form must have exactly three fields, and only the middle one is
          // checked.
          if (subParts.Length != 3)
            return false;
          return ValidateAccountIdValue(subParts[1]); 
        }
        return ValidateAccountIdValue(uniqueId);              
      }

      return false; //default
    }

    /// <summary>
    /// Letters, digits and '-' only, with at least one character.
    /// </summary>
    private static bool ValidateAccountIdValue(string accountId)
    {
      return Regex.IsMatch(accountId, "^[A-Za-z0-9\\-]+$");
    }

    /// <summary>
    /// Evaluate Client IpAddress
    /// </summary>
    /// <param name="xForwardedFor">X forwarded for</param>
    /// <param name="remoteAddr">remote address</param>
    /// <param name="netAddrList">Network addr list</param>
    /// <param name="netAddrExcepList">Network addr exception list</param>
    /// <param name="trustedDeviceList">Trusted device list</param>
    /// <returns>Client Ip address</returns>
    public static string EvaluateClientIpAddress(string xForwardedFor, string remoteAddr, string netAddrList,
      string netAddrExcepList, string trustedDeviceList)
    {
      string clientIpAddress = string.Empty;
      string lastIpAddress = string.Empty;
      bool isNonLocal = false;
      bool isTrusted = false;
      bool isExcepted = false;
      try
      {
        PrxLog.WriteInfo(
          "ProxyUtils::EvaluateClientIpAddress - xForwardedFor: {0}, remoteAddr: {1}, netAddrList: {2}, netAddrExcepList: {3}, trustedDeviceList: {4}",
          xForwardedFor, remoteAddr, netAddrList, netAddrExcepList, trustedDeviceList);

        // If there is no xForwardedFor header available then there is no need to evaluate rest
        // As per agreed implementation, use simple evaluation rules if X-Forwarded-For value is empty
        if (string.IsNullOrEmpty(xForwardedFor))
        {
          PrxLog.WriteInfo(
            "ProxyUtils::EvaluateClientIpAddress - empty xForwardedFor value, selecting remoteAddr as ClientIpAddress");
          // With no forwarding header the connecting address is taken as it is, with no trust
          // checks.
          clientIpAddress = remoteAddr;
        }
        else
        {
          ProxyNetworkUtilities networkUtilitesWebservice = new ProxyNetworkUtilities();

          // Remote Address is from last hop and appears at the last index
          // Going forward in the string to locate the first valid and public Client Ip Address
          string rawIpAddressList = string.Concat(xForwardedFor, ",", remoteAddr);

          PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - IPAddresslist before reversing {0}", rawIpAddressList);
          // Splitting after reversal starts at remoteAddr, the nearest hop, and moves back toward
          // the claimed origin. Entries are trimmed, so "a, b" gives "b" without its leading space.
          var finalIpAdressList = new List<string>(rawIpAddressList.Split(',').Select(s => s.Trim()));

          // Reverse the order of IP addresses so we can evaluate from last hop to orignial service
          // Comparison can be stopped as soon as we get a valid, public client ip address
          finalIpAdressList.Reverse();
          string ipAddress;
          // Walk rule: trusted devices are stepped over. The first untrusted entry right after the
          // last trusted one is kept only if it lies outside the local ranges or is excepted from
          // them. Any other untrusted entry is taken as the client at once.
          foreach (var address in finalIpAdressList)
          {
            //NOTE: if port is not provided for IPV6 address, we will not have neccesary [] in XFF header
            if (address.StartsWith("["))
              ipAddress = (address.Substring(1, (address.IndexOf("]")) - 1));
            else if (address.Count(c => c.Equals(char.Parse(":"))) == 1)
              //Remove port number from the IP Address, if any.
              ipAddress = address.Substring(0, address.IndexOf(":"));
            else
              ipAddress = address;

            // Both flags are reset on each pass so a result from an earlier hop cannot carry over.
            isTrusted = false;
            isExcepted = false;
            try
            {
              // evaluating if this Ip Address is in trusted device list
              isTrusted =
                (networkUtilitesWebservice.EvaluateLocalNetworkAddressWithExceptions(ipAddress, trustedDeviceList,
                  string.Empty) != 0);
            }
            catch (Exception)
            {
              PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
              PrxLog.WriteWarning(
                string.Format(
                  "EvaluateLocalNetworkAddressWithExceptions threw exception for IpAddress{0} with TrustedDeviceList {1}",
                  ipAddress, trustedDeviceList));
              // An entry that cannot be evaluated is skipped and leaves isNonLocal as it was.
              continue;
            }

            //Assuming user nevers tries to misconfigure his network
            // So remote address wins, to evaluate client IP address
            if (ipAddress.Equals(remoteAddr) && !isTrusted)
            {
              clientIpAddress = ipAddress;
              break;
            }

            // Assigned this value, in case none of the other ipaddress have nonlocal or unexcepted addresses
            if (isTrusted)
            {
              // isNonLocal marks that the previous hop was a trusted device. The trusted address
              // is kept as a fallback in case no later entry qualifies.
              isNonLocal = true;
              lastIpAddress = ipAddress;
              continue;
            }

            // once last proxy is reached, return the last value (which hopefully would be local)
            // If none are local, then it may make no difference
            if (isNonLocal)
            {
              // The flag is cleared here, so only one untrusted entry after a trusted run gets the
              // local-network test.
              isNonLocal = false;
            }
            else
            {
              // An untrusted hop not directly after a trusted device ends the walk.
              clientIpAddress = ipAddress;
              break;
            }

            try
            {
              // Evaluating if this Ip Address is a local network address
              isExcepted = (networkUtilitesWebservice.EvaluateLocalNetworkAddressWithExceptions(ipAddress, netAddrList,
                netAddrExcepList) != 0);
            }
            catch (Exception)
            {
              PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
              PrxLog.WriteWarning(
                string.Format(
                  "EvaluateLocalNetworkAddressWithExceptions threw exception for IpAddress{0} with LocalNetworkAddress {1} & LocalNetworkAddressException {2}",
                  ipAddress, netAddrList, netAddrExcepList));
              continue;
            }

            // Zero from the network check means the address is outside the local list or excepted
            // from it, so it is taken as the client.
            if (!isExcepted)
            {
              clientIpAddress = ipAddress;
              break;
            }
            // A local address just behind a proxy is kept as the fallback and the walk goes on.
            lastIpAddress = ipAddress;
          }

          // Fallback order: the last trusted or local address, then remoteAddr.
          if (string.IsNullOrEmpty(clientIpAddress) && !string.IsNullOrEmpty(lastIpAddress))
          {
            clientIpAddress = lastIpAddress;
          }

          if (string.IsNullOrEmpty(clientIpAddress))
          {
            clientIpAddress = remoteAddr;
          }
        }
      }
      catch (Exception exp)
      {
        // On an unexpected error the value found so far is returned, which may be empty.
        PrxLog.WriteWarning("ProxyUtils::EvaluateClientIpAddress");
        PrxLog.WriteException(exp);
      }

      PrxLog.WriteInfo("ProxyUtils::EvaluateClientIpAddress - Computed Client IpAddress: {0}", clientIpAddress);
      return clientIpAddress;
    }

    /// <summary>
    /// Get transience description string
    /// </summary>
    /// <param name="transience">Host transience value</param>
    /// <returns>corresponding transience descriptive string</returns>
    public static string GetTransienceDescriptionString(int transience)
    {
      // Named values are matched exactly; any other negative value is treated as a recording and
      // any other positive value as a plain host.
      switch (transience)
      {
        case (int)HostTransience.hostDeletedHostRecordingID:
          return "Deleted Host Recordings";
        case (int)HostTransience.hostSubscriptionRecordingID:
          return "Subscription Host Recordings";
        case (int)HostTransience.hostMobileHostRecordingID:
          return "Mobile Host Recordings";
        case (int)HostTransience.hostTransientVDIRecordingID:
          return "Host for Transient VDI Recordings";
        case (int)HostTransience.hostLoadTestSimulationRecordingID:
          return "Load Test Recordings";
        case (int)HostTransience.hostHostOnDemandRecordingID:
          return "Host on Demand Recordings";
        case (int)HostTransience.hostTerminalServicesRecordingID:
          return "Host for Terminal Service Recordings";
        case (int)HostTransience.hostNormal:
          return "Installed Host";
        case (int)HostTransience.hostTerminalServicesSession:
          return "Host for RDS";
        case (int)HostTransience.hostHostOnDemand:
          return "Session Host on Demand";
        case (int)HostTransience.hostLoadTestSimulation:
          return "Load Test Simulation";
        case (int)HostTransience.hostHostOnDemandPinned:
          return "Pinned Host on Demand";
        case (int)HostTransience.hostTransientVDI:
          return "Host for Transient VDI";
        case (int)HostTransience.hostMobileHost:
          return "Mobile Host";
        default:
          return transience < 0 ? "Transient Host Recordings" : "Host";
      }
    }

    /// <summary>
    /// Get last status description string
    /// </summary>
    /// <param name="lastStatus">Last status of the host</param>
    /// <param name="bLastStatusIsControlConnection"></param>
    /// <returns></returns>
    public static string GetLastStatusString(int lastStatus, bool bLastStatusIsControlConnection)
    {
      // Several native codes share one label. The unreachable codes read as "No Reverse
      // Connection" when the status came from a control connection.
      switch (lastStatus)
      {
        case (int)LastHostStatus.Ok:
          return "OK";
        case (int)LastHostStatus.New:
          return "New";
        case (int)LastHostStatus.Unreachable01:
        case (int)LastHostStatus.Unreachable4D:
        case (int)LastHostStatus.Unreachable4E:
        case (int)LastHostStatus.Unreachable50:
        case (int)LastHostStatus.Unreachable2C:
          return bLastStatusIsControlConnection ? "No Reverse Connection" : "Unreachable";
        case (int)LastHostStatus.Offline:
          return "Offline";
        case (int)LastHostStatus.AuthError09:
        case (int)LastHostStatus.AuthError0A:
        case (int)LastHostStatus.AuthError18:
        case (int)LastHostStatus.AuthError1C:
          return "Authentication Error";
        case (int)LastHostStatus.NotAtHome:
          return "Not at last address";
        case (int)LastHostStatus.NoReverseConnection:
          return "No Reverse Connection";
        case (int)LastHostStatus.ApplicationTimeout:
          return "Application Timeout";
        default:
          // Unknown codes are shown in hex, e.g. -1 gives "Error 0xffffffff".
          return string.Format("Error 0x" + lastStatus.ToString("x"));
      }
    }

    /// <summary>
    /// HRESULT rule: the high sign bit marks failure, so any negative int is FAILED and zero or
    /// positive is SUCCEEDED.
    /// </summary>
    public static bool SUCCEEDED(int hr)
    {
      return ((hr) & 0x80000000) == 0;
    }

    public static bool FAILED(int hr)
    {
      return !SUCCEEDED(hr);
    }
  }
}
