/*
 * Sends one mail over SMTP for a COM client. The caller sets the server, optional port and
 * credentials, addresses, subject and body through properties, then calls Send, which builds a
 * fresh MailMessage and SmtpClient on each call. The password is held in a SecureString and only
 * turned back into a plain string when read. Setting Logger changes the sink of the process-wide
 * LogManager logger, so it affects every instance and everything else that logs through it.
 */
using Proxy.Interface.Log;
using System;
using System.Net;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Security;

namespace Proxy.Utility.FenvoVan
{
    [Guid("F6323212-2910-11E2-A0AC-005056C00008")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    public class EvvorioSendMail : IEvvorioSendMail
    {

        #region Construction
        public EvvorioSendMail() 
        {
            // Send still needs from and to. MailMessage throws on empty addresses, and Send logs
            // that failure and throws it on.
            from = "";
            to = "";
            subject = "";
            body = "";
        }
        #endregion

        #region Methods
        public string host { get; set; }
        public int port { get; set; }
        public string username { get; set; }
        public string password
        {
            get
            {
                IntPtr valuePtr = IntPtr.Zero;
                try
                {
                    // Copies the secure text into an unmanaged BSTR to read it. The finally block
                    // zeroes and frees that buffer even if the conversion throws.
                    valuePtr = Marshal.SecureStringToBSTR(password_);
                    string value = Marshal.PtrToStringBSTR(valuePtr);
                    return value;
                }
                finally
                {
                    if (valuePtr != IntPtr.Zero)
                        Marshal.ZeroFreeBSTR(valuePtr);
                }
            }
            set
            {
                // Old characters are cleared first, then the new value is appended one character
                // at a time.
                password_.Clear();
                string str = value;
                for (int index = 0; index < str.Length; ++index)
                {
                    char c = str[index];
                    password_.AppendChar(c);
                }
            }
        }
        public string from { get; set; }
        public string to { get; set; }
        public string subject { get; set; }
        public string body { get; set; }

        /// <summary>
        /// Failures are logged and then thrown on, so the COM caller gets a failed HRESULT.
        /// </summary>
        public void Send()
        {
            try
            {
                MailMessage message = new MailMessage(this.from, this.to, this.subject, this.body);
                // A port of zero or below selects the SmtpClient(host) constructor, which keeps
                // the client's default port.
                client_ = this.port > 0 ? new SmtpClient(this.host, this.port) : new SmtpClient(this.host);
                // The body is always sent as HTML.
                message.IsBodyHtml = true;

                // Credentials are attached only when both username and password are non-empty;
                // otherwise the client sends without them.
                if (this.username?.Length > 0)
                {
                    if (this.password?.Length > 0)
                    {
                        NetworkCredential NetCred = new NetworkCredential(this.username, this.password);
                        client_.Credentials = NetCred;
                    }
                }

                client_.Send(message);
            }
            catch(SmtpException ex)
            {
                string exceptionMessage = ex.Message;
                LogManager.EvvorioLog.WriteException(ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            catch(Exception ex)
            {
                LogManager.EvvorioLog.WriteException(ex);
                throw;
            }
        }

        public IParentDiagnosticLogSink Logger { set { LogManager.SetParentLogger(value); } }
        #endregion

        #region Members
        private SmtpClient client_ = null;
        // Instead of a string
        private SecureString password_ = new SecureString();
        #endregion
    }
}
