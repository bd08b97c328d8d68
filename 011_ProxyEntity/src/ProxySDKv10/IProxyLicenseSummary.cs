/*
 * Declares a COM interface for reading license state and adding licenses: validity, trial status
 * and expiry, FIPS mode, capability checks and the active license list. ComImport and
 * TypeIdentifier let the runtime match this type to the COM interface by its Guid. Each member's
 * DispId fixes the dispatch number used to call it, so these numbers must match the COM server's.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ProxySDKv10
{
	[ComImport]
	[Guid("F6323360-2910-11E2-A0AC-005056C00008")]
	[TypeIdentifier]
	public interface IProxyLicenseSummary
	{
		/// <summary>
		/// The flag comes back as an int, not a bool, so callers compare against the value the COM
		/// object returns.
		/// </summary>
		[DispId(4)]
		int isLicenseValid
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(4)]
			get;
		}

		[DispId(5)]
		int isTrialLicense
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(5)]
			get;
		}

		/// <summary>
		/// Marshalled as a VARIANT, so it arrives as a boxed object whose runtime type depends on
		/// what the COM side stores.
		/// </summary>
		[DispId(6)]
		object trialExpiration
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
		}

		[DispId(7)]
		string trialInfo
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(100)]
		int checkCapability([In] int lType);

		[DispId(9)]
		int isFIPSMode
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(9)]
			get;
		}

		/// <summary>
		/// The license text is passed as a BSTR. A failing HRESULT from this call surfaces as a
		/// COMException.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(101)]
		void addLicense([In, MarshalAs(UnmanagedType.BStr)] string bstrLicense);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(102)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IActiveSummaryLicenses getLicenses();
	}
}
