#region " Usings "
using System;
using Proxy.Log;
using ProxyHelperManaged;
using System.Windows.Forms;
using System.Diagnostics;
#endregion

#region " Namespace "

namespace ProxyInstallerWizardUI
{
	#region " MsiToBurnLogging "

	/// <summary>
	/// Implements IMsi on top of the bootstrapper log, so code written against IMsi can log through
	/// Proxy.Log.LogManager.PrxLog.
	/// </summary>
	internal class MsiToBurnLogging : IMsi
	{
		#region " Constructors "
		public MsiToBurnLogging()
		{
		}
		#endregion

		#region " IMsi Interface "
		public string FormatString(string LineToWrite)
		{
			throw new NotImplementedException();
		}

		public uint GetInstallDiagnosticValue(string Name, uint DefaultValue)
		{
			throw new NotImplementedException();
		}

		public string GetProperty(string PropertyName, bool Format = false)
		{
			throw new NotImplementedException();
		}

		public void Log(Exception exc)
		{
			// Log the exception message and type.  Note that we are getting the name of the calling function
			// using reflection below (StackTrace).  Can't access the frames array directly since it is from an indirect call,
			// so it messes up the index.
			Log(string.Format("{0}: Exception {1} generated: {2}\nCall stack:\n{3}", new object[] { this.FindCallingMethod(), exc.Message, exc.GetType().FullName, exc.StackTrace }));

			// Log the inner exceptions (if any)
			while (null != exc.InnerException)
			{
				// Each inner exception gets its own line, innermost last. The loop stops at the
				// first null InnerException.
				exc = exc.InnerException;
				Log(string.Format("-- Exception {0} generated: {1}\nCall stack:\n{2}", new object[] { exc.Message, exc.GetType().FullName, exc.StackTrace }));
			}
		}

		public void Log(string Format, params object[] Arguments)
		{

			// Log the format string passed in using the bootstrapper logging (Burn).
			Format = FindCallingMethod() + ": " + Format;
			// The message is prefixed with the caller's name: a caller named Run logs "Run: "
			// followed by the message. Arguments are filled in by WriteInfo, not here.
			Proxy.Log.LogManager.PrxLog.WriteInfo(Format, Arguments);

		}

		public void ReportDiagnostic(string Caption, string MessageFmt, params object[] Arguments)
		{
			throw new NotImplementedException();
		}

		public bool SetProperty(string PropertyName, string PropertyValue)
		{
			throw new NotImplementedException();
		}

		public uint ShowErrorDialog(MessageBoxFlags MBFlags, string Format, params object[] Arguments)
		{
			throw new NotImplementedException();
		}
		#endregion

		#region " Private Helper Functions "
        /// <summary>
        /// This function retrieves the calling methods name.
        /// </summary>
        /// <returns>The calling method name as a string.</returns>
        private string FindCallingMethod()
        {
            // Define the variables.
            StackFrame[] FrameArray = new StackTrace().GetFrames();

            // Find the first frame whose method is not declared by this class.
            foreach (StackFrame CurrentFrame in FrameArray)
            {
                // Frames of this class are skipped, so Log(Exception) reports the method that
                // called it even though it adds frames by going through Log(string).
                if (CurrentFrame.GetMethod().DeclaringType != this.GetType())
                {
                    return CurrentFrame.GetMethod().Name;
                }
            }

            // Returned only when every frame belongs to this class.
            return "*****";
        } 
        #endregion

	}
	#endregion
}

#endregion
