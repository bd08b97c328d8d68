/*
 * Defines the numeric message types of a client protocol and small message classes whose
 * constructors stamp the matching type code into the shared msg_type property. WebAppError turns
 * either an exception or a raw HRESULT into an error code and text, optionally carrying a string
 * dictionary. WebAppParams gathers stream, protocol version and buffer settings that callers must
 * supply in full. The three exception types signal session and processing-loop failures.
 */
using Proxy.Mono.Transport.PrxNetClient.Asf;
using System;
using System.Collections.Generic;
using Proxy.Mono.Utility.PrxCom;

namespace Proxy.WebApps.ClientSDK.WebApps
{
	public class ClientProtocol
	{
		/// <summary>
		/// Same text as the name of the msg_type property on CPMessage.
		/// </summary>
		public static string MSG_TYPE_NAME = "msg_type";

		public enum MSGTYPE
		{
			None = 0,
			FYIError = 1,
			ReqStart = 2,
			Start = 3,
			Stop = 4,
			ConnectionState = 5,

			Ping = 6,
			Pong = 7,

			/// <summary>
			/// Application data uses 50, set apart from the control types 0 through 7.
			/// </summary>
			AppData = 50
		}
	}

	public abstract class CPMessage
	{
		/// <summary>
		/// Held as an int rather than MSGTYPE, and set only in subclass constructors.
		/// </summary>
		public int msg_type { get; protected set; }
	}

	public class CPSimpleMessage : CPMessage
	{
		/// <summary>
		/// msgType is not checked against MSGTYPE, so any integer is accepted.
		/// </summary>
		public CPSimpleMessage( int msgType )
		{
			msg_type = msgType;
		}
	}

	public class CPConnectionState : CPMessage
	{
		public CPConnectionState( int state, int errorCode, string message, Dictionary<string,string> server_auth )
		{
			msg_type = (int)ClientProtocol.MSGTYPE.ConnectionState;
			this.state = state;
			this.error_code = errorCode;
			this.message = message;
			this.server_auth = server_auth;
		}

		public int state { get; private set; }
		public int error_code { get; private set; }
		public string message { get; private set; }
		public Dictionary<string,string> server_auth { get; private set; }
	}

	public class CPFYIError : CPMessage
	{
		public CPFYIError( int errorCode, string errorText )
		{
			msg_type = (int)ClientProtocol.MSGTYPE.FYIError;
			error_text = errorText;
			error_code = errorCode;
		}

		public int error_code { get; private set; }
		public string error_text { get; private set; }
	}


	public class CPReqStart : CPMessage
	{
		public CPReqStart( int decidedProtocolVersion )
		{
			msg_type = (int)ClientProtocol.MSGTYPE.ReqStart;
			decided_protocol_version = decidedProtocolVersion;
		}

		public int decided_protocol_version { get; private set; }
	}

	public class WebAppError
	{
		/// <summary>
		/// With a null exception ErrorCode stays 0 and ErrorMessage stays empty; otherwise the code
		/// is taken from the exception's HResult.
		/// </summary>
		public WebAppError( Exception ex, Dictionary<string,string> pimSignonInfo = null )
		{
			ErrorMessage = string.Empty;
			InnerException = ex;
			if( InnerException != null )
			{
				ErrorCode = InnerException.HResult;

				// A plain System.Exception carries its own message; use it
				// instead of a lookup by HRESULT.
				if( ErrorCode == unchecked((int)0x80131500) )
				{
					ErrorMessage = InnerException.Message;
				}
				else
				{
					ErrorMessage = HRESULT.GetProxyErrorString( InnerException.HResult );
				}
			}

			PimSignonInfo = pimSignonInfo;
		}

		/// <summary>
		/// InnerException stays null here, and the text comes only from the HRESULT lookup.
		/// </summary>
		public WebAppError( int HResult, Dictionary<string,string> pimSignonInfo = null )
		{
			ErrorCode = HResult;
			ErrorMessage = HRESULT.GetProxyErrorString( HResult );
			PimSignonInfo = pimSignonInfo;
		}

		/// <summary>
		/// Init accessors let an object initializer replace the values the constructors derive.
		/// </summary>
		public int ErrorCode { get; init; }

		public Exception InnerException	{ get; init; }

		public string ErrorMessage { get; init; }

		public Dictionary<string,string> PimSignonInfo { get; init; }
	}

	/// <summary>
	/// Every field is required, so creating an instance without setting all eight fails to compile.
	/// </summary>
	public class WebAppParams
	{
		public required string Application;

		public required MediumType ReadableStream;

		public required MediumType WritableStream;

		public required int ReadableStreamProtocolVersion;

		public required int MinAcceptedProtocolVersion;

		public required int MaxAcceptedProtocolVersion;

		public required int InputBufferSize;

		public required int OutputBufferSize;
	}

	public class SessionException : Exception
	{
		public SessionException (string Message) : base (Message) { }
	}

	public class SessionProtocolException : Exception
	{
		public SessionProtocolException (string Message) : base (Message) { }
	}

	/// <summary>
	/// Has only a parameterless constructor, so it carries the default exception message.
	/// </summary>
	public class ProcessingLoopCompletedException : Exception
	{
		public ProcessingLoopCompletedException() { }
	}

}
