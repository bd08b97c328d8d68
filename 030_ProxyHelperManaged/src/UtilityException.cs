using System;
using System.Linq;

namespace ProxyHelperManaged
{
	/// <summary>
	/// Carries the utility's exit code and captured output for error reporting; the message holds
	/// only the exit code, not the output.
	/// </summary>
	public class UtilityException : Exception
	{
		/// <summary>
		/// Retain the exit code and output from a command line utility
		/// launched from MSI-driven Custom Action, so we can 
		/// generate a human readable message box.
		/// </summary>
		public UtilityException(int UtilityExitCode, String UtilityOutput) : 
				base(String.Format("A command line utility returned exit code {0}", UtilityExitCode))
		{
			ExitCode = UtilityExitCode;
			Output = UtilityOutput;
		}
		public UtilityException(string UtilityName, int UtilityExitCode, String UtilityOutput) : 
				base(String.Format("Utility '{0}' returned exit code {1}", UtilityName, UtilityExitCode))
		{
			ExitCode = UtilityExitCode;
			Output = UtilityOutput;
		}
		public int ExitCode { get; protected set; }
		public String Output { get; protected set; }
	}
}
