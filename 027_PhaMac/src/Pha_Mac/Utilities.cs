/*
 * Holds static helpers that classify a gateway configuration error and report the running OS X
 * version. The version is encoded as major*100+minor, which is the same encoding the OSX constants
 * use.
 */
using System;

using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;

using Proxy;
using Proxy.Debug;
using Proxy.Product;
using Proxy.Config;
using Proxy.Com.Service.Platform.Info;
using Proxy.Com.Client.Platform.Info;

using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Client.PhSettings;

namespace Pha_Mac
{
	public class Utilities
	{
		// OSX version constants
		public const int OSXSnowLeopard = 1006;
		public const int OSXLion = 1007;
		public const int OSXMountainLion = 1008;
		public const int OSXMavericks = 1009;
		public const int OSXYosemite = 1010;

		// Implement custom routine to grab error type...
		public static ConfigErrorType GetConfigErrorType (GatewayConfig config)
		{
			// A null config is reported as no error rather than failing.
			if (config == null)
				return ConfigErrorType.NoError;
			// It is a certificate error only when CertError exists and its Error is nonzero. Any
			// other non-null config counts as a regular error.
			if (config.CertError != null && config.CertError.Error != 0)
				return ConfigErrorType.CertError;

			return ConfigErrorType.RegularError;
		}

		/// <summary>
		/// Returns the major/minor (ex. 10.09) version of OS X running.
		/// </summary>
		/// <value>The OSX major/minor version.</value>
		public static int OSXMajorMinorVersion {
			// Worked example: "Version 10.9.5 (Build X)" loses its "Version" prefix, is cut at '('
			// to give "10.9.5", and is split into 10, 9 and 5. That yields 10*100+9 = 1009, which
			// is OSXMavericks. Any patch part is ignored.
			get {
				string verString = NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
				if (verString.StartsWith("Version")) {
					verString = verString.Substring("Version".Length);
				}
				int idx = verString.IndexOf('(');
				if (idx != -1) {
					verString = verString.Substring (0, idx);
				}
				string [] parts = verString.Trim().Split ('.');
				// Text without a dot, a non-numeric part or an overflow is logged, and the value
				// falls back to OSXSnowLeopard.
				if (parts.Length < 2) {
					Log.WriteError (2097152ul, "Utilities::OSXMajorMinorVersion {0}: Bad Format", NSProcessInfo.ProcessInfo.OperatingSystemVersionString);
					return OSXSnowLeopard;
				}
				try {
					return (int.Parse (parts[0].Trim()) * 100) + int.Parse (parts[1].Trim());
				}
				catch (FormatException) {
					Log.WriteError (2097152ul, "Utilities::OSXMajorMinorVersion {0}: Bad Format", NSProcessInfo.ProcessInfo.OperatingSystemVersionString);
					return OSXSnowLeopard;
				}
				catch (OverflowException) {
					Log.WriteError (2097152ul, "Utilities::OSXMajorMinorVersion {0}: Overflow", NSProcessInfo.ProcessInfo.OperatingSystemVersionString);
					return OSXSnowLeopard;					
				}
			}
		}
	}
}
