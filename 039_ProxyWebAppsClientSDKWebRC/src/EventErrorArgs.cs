/*
 * Error details for an event, built from an HRESULT code or from an exception whose HResult
 * supplies the code and message text.
 */
using Proxy.Mono.Utility.PrxCom;
using System;


namespace Proxy.WebApps.ClientSDK.WebRC
{
	public class EventErrorArgs
	{
		//Constructor with error code parameter
		public EventErrorArgs(int HResult)
		{
			ErrorCode = HResult;
			ErrorMessage = HRESULT.GetProxyErrorString(HResult);
		}

		//Constructor with exception parameter
		public EventErrorArgs(Exception ex)
		{
			InnerException = ex;
			// With a null exception, ErrorCode and ErrorMessage stay null.
			if (InnerException != null)
			{
				ErrorCode = InnerException.HResult;
				ErrorMessage = HRESULT.GetProxyErrorString(InnerException.HResult);
			}
		}

		public int? ErrorCode { get; protected set; }
		public Exception InnerException { get; protected set; }
		public string ErrorMessage { get; protected set; }


	}
}
