/*
 * Maps between the Phd gRPC messages and the host's own profile, viewer-event and data-object
 * types, in both directions. Profile and format methods copy fields one for one, casting where the
 * two sides use different integer types. Capturing profiles reuse the user-mode profile mapping
 * for their single Profile field. Data objects go out as a list of their enumerated formats and
 * come back by registering each format for delayed rendering.
 */
using System;
using Google.Protobuf;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Common.PrxDataObject;

namespace Phs;

public static class Converter
{
	public static UserModeProfile UserModeProfile(Phd.gRPCUserModeProfile Profile)
	{
		return new UserModeProfile(Profile.Description,
							   Profile.ImageType,
							   Profile.ImageQuality,
							   Profile.ForegroundPollingFrequency,
							   Profile.BackgroundPollingFrequency,
							   Profile.CaptureFrequency,
							   Profile.BandwidthLimit,
							   Profile.Key);
	}

	public static Phd.gRPCUserModeProfile gRPCUserModeProfile(UserModeProfile p)
	{
		return new Phd.gRPCUserModeProfile()
		{
			Key = p.Key,
			ImageType = p.ImageType,
			ImageQuality = p.ImageQuality,
			BackgroundPollingFrequency = p.BackgroundPollingFrequency,
			ForegroundPollingFrequency = p.ForegroundPollingFrequency,
			CaptureFrequency = p.CaptureFrequency,
			BandwidthLimit = p.BandwidthLimit,
			Description = p.Description,
		};
	}

	public static CapturingProfile CapturingProfile(Phd.gRPCCapturingProfile c)
	{
		return new CapturingProfile(UserModeProfile(c.Profile));
	}

	public static Phd.gRPCCapturingProfile gRPCCapturingProfile(CapturingProfile c)
	{
		var x = new Phd.gRPCCapturingProfile();
		x.Profile = gRPCUserModeProfile(c.Profile);
		return x;
	}

	public static WireProtocolViewerEnteredJointArgs WireProtocolViewerEnteredJointArgs(Phd.ViewerJointMessage Viewer)
	{
		// The flag chooses whether the app id is read from GUID bytes or from a 64-bit integer,
		// and with it the constructor overload; the two overloads take TypeFlags at different
		// positions. In both branches WksId and ProcessId must hold exactly 16 bytes, or new Guid
		// throws.
		if (Viewer.AppIdIsGuid)
		{
			return new WireProtocolViewerEnteredJointArgs(new Guid(Viewer.AppIdGuid.ToByteArray()),
				   new Guid(Viewer.WksId.ToByteArray()),
				   new Guid(Viewer.ProcessId.ToByteArray()),
				   Viewer.TypeFlags,
				   Viewer.DisplayName,
				   Viewer.AuthenticatedName,
				   Viewer.Protocol,
				   Viewer.Address);
		}
		else
		{
			return new WireProtocolViewerEnteredJointArgs(
				   Viewer.AppIdI64,
				   Viewer.TypeFlags,
				   new Guid(Viewer.WksId.ToByteArray()),
				   new Guid(Viewer.ProcessId.ToByteArray()),
				   Viewer.DisplayName,
				   Viewer.AuthenticatedName,
				   Viewer.Protocol,
				   Viewer.Address);
		}
	}

	public static WireProtocolFyiControlIdEventArgs WireProtocolFyiControlIdEventArgs(Phd.FyiMedControlIdMessage ev)
	{
		if (ev.IsGuid)
			return new WireProtocolFyiControlIdEventArgs(new Guid(ev.ControlIdGuid.ToByteArray()));

		return new WireProtocolFyiControlIdEventArgs(ev.ControlId);
	}

	public static Phd.gRPCFormatEtc gRPCFormatEtc(Proxy.Mono.Common.PrxDataObject.FormatEtc fmt)
	{
		// Null data is sent as ByteString.Empty because protobuf message fields reject null.
		// FormatEtc turns empty data back into null, so both a null and an empty array arrive as
		// null.
		return new Phd.gRPCFormatEtc
		{
			Format = fmt.format_,
			Name = fmt.name_,
			Aspect = (int)fmt.aspect_,
			Tymed = (int)fmt.tymed_,
			Size = (int)fmt.size_,
			Data = fmt.data_ != null ? ByteString.CopyFrom(fmt.data_) : ByteString.Empty,
			Index = fmt.index_,
			Local = fmt.local_,
		};
	}

	public static Proxy.Mono.Common.PrxDataObject.FormatEtc FormatEtc(Phd.gRPCFormatEtc fmt)
	{
		// The casts are unchecked by default, so a negative Size wraps to a large uint, and Format
		// keeps only its low 16 bits, for example 65537 becomes 1.
		return new Proxy.Mono.Common.PrxDataObject.FormatEtc()
		{
			format_ = (ushort) fmt.Format,
			name_ = fmt.Name,
			aspect_ = (uint)fmt.Aspect,
			tymed_ = (uint)fmt.Tymed,
			size_ = (uint) fmt.Size,
			data_ = fmt.Data != null && !fmt.Data.IsEmpty ? fmt.Data.ToByteArray() : null,
			index_ = fmt.Index,
			local_ = fmt.Local
		};
	}

	public static Phd.gRPCDataObject gRPCDataObject(Proxy.Mono.Common.PrxDataObject.ProxyDataObject dobj)
	{
		var gobj = new Phd.gRPCDataObject();

		if(dobj is not null)
		{
			// BeginEnumFormats is called first, then EnumNext yields one format per call until it
			// returns false. A null dobj yields an empty message.
			dobj.BeginEnumFormats();

			while(dobj.EnumNext(out var fmt))
			{
				gobj.Formats.Add(gRPCFormatEtc(fmt));
			}
		}

		return gobj;
	}

	public static void CopyTo(Phd.gRPCDataObject gobj, Proxy.Mono.Common.PrxDataObject.ProxyDataObject dobj)
	{
		// A null gobj leaves dobj untouched, but dobj is dereferenced for each format, so it must
		// be non-null whenever gobj has formats.
		if( gobj != null)
		{
			foreach(var fmt in gobj.Formats)
			{
				dobj.DelayRenderData(FormatEtc(fmt));
			}
		}
	}
}
