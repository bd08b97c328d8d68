/*
 * COM-visible contract for the mail sender: read-write properties supply the server, credentials
 * and message fields, Send delivers the message, and Logger is write-only for attaching a
 * diagnostic sink.
 */
using System.Runtime.InteropServices;
using Proxy.Interface.Log;

namespace Proxy.Utility.FenvoVan
{
	[Guid("F632356D-2910-11E2-A0AC-005056C00008")]
	[ComVisible(true)]
	public interface IEvvorioSendMail
	{
		string host
		{
			get;
			set;
		}

		int port
		{
			get;
			set;
		}

		string username
		{
			get;
			set;
		}

		string password
		{
			get;
			set;
		}

		string from
		{
			get;
			set;
		}

		string to
		{
			get;
			set;
		}

		string subject
		{
			get;
			set;
		}

		string body
		{
			get;
			set;
		}

		void Send();

		IParentDiagnosticLogSink Logger
		{
			set;
		}
	}
}
