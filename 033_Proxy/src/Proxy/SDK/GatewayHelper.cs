/*
 * Looks up readable text for a proxy error code through the ProxySDKv10 error-info object, keeping
 * a fixed fallback message when the lookup throws.
 */
using System;

using System.Runtime.InteropServices;

namespace Proxy.SDK
{
    /// <summary>
    /// GatewayHelper是一个工具类，提供了与代理网关（ProxyGateway）相关的方法，用于获取代理错误信息。
    /// </summary>
    public class GatewayHelper : HelperBase
    {
        /// <summary>
        /// 获取代理错误信息。
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetProxyErrorInfo(int code)
        {
            string ret = "Unknown error";

            try
            {
                ProxySDKv10.ProxyErrorInfo errorInfo = new ProxySDKv10.ProxyErrorInfo();
                // Negative codes wrap under the uint cast, so -1 is looked up as 4294967295.
                ret = errorInfo.MessageForID((uint)code);
                // Turns each CRLF into a space, giving a one-line message.
                ret = ret.Replace("\r\n", " ");
            }
            catch (Exception ex)
            {

            }

            return ret;
        }
    }
}
