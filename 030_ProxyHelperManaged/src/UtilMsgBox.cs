/*
 * Declares IMsi, the installer-host interface through which code shows error dialogs, reads and
 * sets installer properties, formats strings, logs and reports diagnostics, together with the
 * Win32 MessageBox result codes and style flags that ShowErrorDialog works with.
 */
using System;

namespace ProxyHelperManaged
{
	/// <summary>
	/// Enums and interfaces for CommonCA.dll
	/// </summary>
	public interface IMsi
	{
		uint ShowErrorDialog(MessageBoxFlags MBFlags, string Format, params object[] Arguments);
		string GetProperty(string PropertyName, bool Format = false);
		bool SetProperty(string PropertyName, string PropertyValue);
		String FormatString(String LineToWrite);
		void Log(System.Exception exc);
		void Log(String Format, params object[] Arguments);
		UInt32 GetInstallDiagnosticValue(String Name, UInt32 DefaultValue);
		void ReportDiagnostic(String Caption, String MessageFmt, params object[] Arguments);
	}
	public enum MessageBoxButtons
	{
		/// <summary>
		/// Values count up from IDOK = 1 as the Win32 MessageBox return codes do, so IDNO is 7 and
		/// IDHELP is 9.
		/// </summary>
		IDOK = 1,
		IDCANCEL,
		IDABORT,
		IDRETRY,
		IDIGNORE,
		IDYES,
		IDNO,
		IDCLOSE,
		IDHELP
	}

	[Flags]
	public enum MessageBoxFlags
	{
		/// <summary>
		/// The low nibble (MB_TYPEMASK) holds one button-set choice, so these values are
		/// alternatives rather than bits to OR together.
		/// </summary>
		MB_OK = 0x00000000,
		MB_OKCANCEL = 0x00000001,
		MB_ABORTRETRYIGNORE = 0x00000002,
		MB_YESNOCANCEL = 0x00000003,
		MB_YESNO = 0x00000004,
		MB_RETRYCANCEL = 0x00000005,
		MB_CANCELTRYCONTINUE = 0x00000006,

		MB_ICONHAND = 0x00000010,
		MB_ICONQUESTION = 0x00000020,
		MB_ICONEXCLAMATION = 0x00000030,
		MB_ICONASTERISK = 0x00000040,

		MB_USERICON = 0x00000080,
		MB_ICONWARNING = MB_ICONEXCLAMATION,
		MB_ICONERROR = MB_ICONHAND,
		MB_ICONINFORMATION = MB_ICONASTERISK,
		MB_ICONSTOP = MB_ICONHAND,

		MB_DEFBUTTON1 = 0x00000000,
		MB_DEFBUTTON2 = 0x00000100,
		MB_DEFBUTTON3 = 0x00000200,
		MB_DEFBUTTON4 = 0x00000300,

		MB_APPLMODAL = 0x00000000,
		MB_SYSTEMMODAL = 0x00001000,
		MB_TASKMODAL = 0x00002000,
		MB_HELP = 0x00004000,

		MB_NOFOCUS = 0x00008000,
		MB_SETFOREGROUND = 0x00010000,
		MB_DEFAULT_DESKTOP_ONLY = 0x00020000,

		MB_TOPMOST = 0x00040000,
		MB_RIGHT = 0x00080000,
		MB_RTLREADING = 0x00100000,

		MB_SERVICE_NOTIFICATION = 0x00200000,
		/// <summary>
		/// This shares 0x00040000 with MB_TOPMOST, so the two cannot be told apart in a combined
		/// value.
		/// </summary>
		MB_SERVICE_NOTIFICATION_NT3X = 0x00040000,

		MB_TYPEMASK = 0x0000000F,
		MB_ICONMASK = 0x000000F0,
		MB_DEFMASK = 0x00000F00,
		MB_MODEMASK = 0x00003000,
		MB_MISCMASK = 0x0000C000,

		/// <summary>
		/// None, OkButton and DefaultButton1 are all zero, so of these aliases only IsError sets a
		/// bit, MB_ICONHAND's 0x10.
		/// </summary>
		None = MB_OK,
		OkButton = MB_OK,
		IsError = MB_ICONERROR,
		DefaultButton1 = MB_DEFBUTTON1,
	}
}
