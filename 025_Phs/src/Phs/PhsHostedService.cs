/*
 * Runs a native screen-capture session on behalf of a remote peer, and PhsHostedService keeps at
 * most one RCMacNativeCapturing session. OnConstruction records the screen buffer size and
 * BeginDisplayCapture creates and starts the session with it. ProcessMessage, ReadScreenData and
 * the refresh and query members work on that session, and StopDisplayCapture stops and clears it.
 * Without a session those members do nothing or return a default or error value. PhsServiceImpl
 * adapts gRPC requests to these methods, allocating read buffers and wrapping results in reply
 * messages.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using System;
using System.Diagnostics;
using Proxy.Mono.Common.Host;
using Phd;
using Google.Protobuf;

namespace Phs
{
  public class PhsHostedService
  {
    private ServiceHost host_ = null;
    /// <summary>
    /// Set by OnConstruction and read only when a session is created, so it has to arrive before
    /// BeginDisplayCapture; otherwise the session is built with 0.
    /// </summary>
    private int screenBufferSize_ = 0;
    /// <summary>
    /// The one capture session: null until BeginDisplayCapture creates it, and null again after
    /// StopDisplayCapture.
    /// </summary>
    private RCMacNativeCapturing capture_ = null;


		public PhsHostedService (ServiceHost Host)
		{
			host_ = Host;
		}

    /// <summary>
    /// Sends Reason as the Scode of a request with a 10-second deadline and returns the remote
    /// reply; if the call fails, the caller gets Scode -1.
    /// </summary>
    public async Task<HResult> TerminateConnection (int Reason)
    {
      HResult replyTerminate = new HResult { Scode = -1 };
      try {
        PhdService.PhdServiceClient client = new PhdService.PhdServiceClient (host_.Channel);
        replyTerminate = await client.TerminateConnectionAsync (
          new HResult { Scode = Reason },
          null,
          DateTime.UtcNow.AddSeconds (10),
          default
        );

        string msg = string.Format ("PhsHostedService[{0}] TerminateConnection({1}", host_.Id, Reason);
        Proxy.Debug.Log.WriteInfo (msg);
      } catch (Exception e) {
        string msg = string.Format ("PhsHostedService[{0}] TerminateConnection({1}): caught exception {2}", host_.Id, Reason, e.Message);
        Proxy.Debug.Log.WriteInfo ("{0}", msg);
      }

      return replyTerminate;
    }

    public Task<Google.Protobuf.WellKnownTypes.Empty> OnConstruction (int ScreenBufferSize)
    {
      this.screenBufferSize_ = ScreenBufferSize;
      Proxy.Debug.Log.WriteInfo ("PhsHostedService.OnConstruction(ScreenBufferSize:{0}) [indicates new gRPC client constructed in Phd]", ScreenBufferSize);
			return Task.FromResult (new Google.Protobuf.WellKnownTypes.Empty ());
		}

		/// <summary>
		/// With no session, creates and starts one and replies 0 on success or the session's
		/// LastError on failure. If a session already exists, Profile and WakeScreen are ignored,
		/// and the reply is 1 while the host is sharing, else LastError. If creation throws before
		/// capture_ is set, LastError reads 1003.
		/// </summary>
		public Task<HResult> BeginDisplayCapture (CapturingProfile Profile, bool WakeScreen)
    {
      Proxy.Debug.Log.WriteInfo("PhsHostedService.BeginDisplayCapture({0}, {1})", Profile, WakeScreen);
      try {
				if (capture_ == null) {
					// Is this service running in user context or system?
					bool isSystemUser = String.IsNullOrEmpty (Environment.UserName) || Environment.UserName == Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.SystemUserName;

					// create a new native capture session
					capture_ = new RCMacNativeCapturing (screenBufferSize_);
					bool started = capture_.Start (Profile, WakeScreen, isSystemUser);

					return Task.FromResult (new HResult () { Scode = started ? 0 : LastError });
				}
			} catch (Exception x) {
				Proxy.Debug.Log.WriteException (x);
        LastError = x.HResult;
				return Task.FromResult (new HResult () { Scode = LastError });
			}
			return Task.FromResult (new HResult () { Scode = (host_.Sharing) ? 1 : LastError });
		}

		/// <summary>
		/// Reports the protocol chosen by the session, or 0 when there is none.
		/// </summary>
		public int ActualProtocol ()
		{
			int actualProtocol = 0;

			if (capture_ != null) {
				actualProtocol = capture_.ActualProtocol;
			}

			Proxy.Debug.Log.WriteInfo ("PhsHostedService.ActualProtocol {0}", actualProtocol);
			return actualProtocol;
		}


		/// <summary>
		/// Splits the range from shift to shift+size into framed messages and passes each whole one
		/// to the session. Each frame has header_size bytes of header, with bytes 1 and 2 holding
		/// the payload length little-endian, followed by the payload. With header_size 4 and those
		/// bytes 0x10 and 0x01, msgsize is 0x0110 = 272 and the frame spans 276 bytes. The result
		/// is PRXCAP_OP_NONE in every case.
		/// </summary>
		public prxcap_opcode_t ProcessMessage (byte [] buffer, int shift, int size, int header_size)
		{
			Proxy.Debug.Log.WriteInfo ("PhsHostedService.ProcessMessage size {0}", size);

			prxcap_opcode_t ret = prxcap_opcode_t.PRXCAP_OP_NONE;

			try {
				if (capture_ != null) {
					int offset = shift;
					int end = shift + size;
					while (offset + header_size <= end) {
						int msgsize = (int)(buffer [offset + 1] | (buffer [offset + 2] << 8));
						int total = header_size + msgsize;

						// A trailing partial frame is not passed on; the loop ends and those bytes
						// are dropped.
						if (offset + total > end) {
							break; 
						}

						capture_.ProcessMessage (buffer, offset, total, header_size);
						offset += total;
					}
				}
			} catch (Exception e) {
				Proxy.Debug.Log.WriteException (e);
			}
			return ret;
		}

		public void RefreshDisplayCapture ()
		{
			Proxy.Debug.Log.WriteInfo ("PhsHostedService.RefreshDisplayCapture");

			try {
				if (capture_ != null) {
					capture_.Refresh ();
				}
			} catch (Exception e) {
				Proxy.Debug.Log.WriteException (e);
			}
		}

		public CapturingProfile CurrentCapturingProfile {
			get {
				return capture_?.CurrentCapturingProfile;
			}
			private set {
			}
		}

		public void RefreshCapturingProfile (CapturingProfile profile)
		{
			Proxy.Debug.Log.WriteInfo ("PhsHostedService.RefreshCapturingProfile {0}", profile.Profile.Description);

			try {
				if (capture_ != null) {
					// Is this service running in user context or system?
					bool isSystemUser = string.IsNullOrEmpty (Environment.UserName) || Environment.UserName == Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.SystemUserName;

					capture_.RefreshCapturingProfile (profile, isSystemUser);
				}
			} catch (Exception e) {
				Proxy.Debug.Log.WriteException (e);
			}
		}

		/// <summary>
		/// Fills buffer from offset with up to space_avail bytes and sets data_read through the
		/// session. Without a session, or when the session call throws, the result is
		/// PRXCAP_OP_ERROR.
		/// </summary>
		public prxcap_opcode_t ReadScreenData (byte [] buffer, int offset, int space_avail, ref int data_read)
		{
			prxcap_opcode_t opcode = prxcap_opcode_t.PRXCAP_OP_ERROR;
			try {
				if (capture_ != null) {
					opcode = capture_.ReadScreenData (buffer, offset, space_avail, ref data_read);
				}
				if (opcode == prxcap_opcode_t.PRXCAP_OP_ERROR) {
					Proxy.Debug.Log.WriteError ("PhsHostedService.ReadScreenData space_avail {0}, data_read {1}, error {2}", space_avail, data_read, opcode);
				}
			} catch (Exception e) {
				Proxy.Debug.Log.WriteException (e);
			}

			return opcode;
		}

		/// <summary>
		/// 1003 is reported when no session exists; otherwise the session's own last error is
		/// reported.
		/// </summary>
		public int LastError {
			get {
				return capture_==null ? 1003 : capture_.LastError;
			}
			private set {
			}
		}

		public Task<Google.Protobuf.WellKnownTypes.Empty> StopDisplayCapture ()
		{
			Proxy.Debug.Log.WriteInfo ("PhsHostedService.StopDisplayCapture");

			try {
				if (capture_ != null) {
					// If Stop throws, capture_ is not cleared, so a later BeginDisplayCapture
					// keeps the old session instead of creating one.
					capture_.Stop ();
					capture_ = null;
				}
			} catch (Exception e) {
				Proxy.Debug.Log.WriteException (e);
			}
			return Task.FromResult (new Google.Protobuf.WellKnownTypes.Empty ());
		}

	}

  public class PhsServiceImpl : Phd.PhsService.PhsServiceBase
  {
    private PhsHostedService _service;

    public PhsServiceImpl (PhsHostedService service)
    {
      _service = service;
    }

		public override Task<Google.Protobuf.WellKnownTypes.Empty> OnConstruction (
			PhsServiceConstructMessage request, Grpc.Core.ServerCallContext context)
		{
			return _service.OnConstruction (request.ScreenBufferSize);
		}

		public override Task<HResult> BeginDisplayCapture (
      BeginDisplayCaptureMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.BeginDisplayCapture (Converter.CapturingProfile (request.Profile), request.WakeScreen);
    }

		public override Task<gRPCActualProtocol> ActualProtocol (
			Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
		{
			return Task.FromResult (new gRPCActualProtocol () { Protocol = _service.ActualProtocol () });
		}

		public override Task<gRPCProcessMessageResult> ProcessMessage (
			ProcessDisplayCaptureMessage request, Grpc.Core.ServerCallContext context)
		{
			// The buffer is copied out of the protobuf ByteString before framing, and the opcode
			// is cast straight into the wire error enum.
			return Task.FromResult (
				new gRPCProcessMessageResult {
					Result = (Phd.gRPCprxcap_errors)_service.ProcessMessage (
						request.Buffer.ToByteArray (),
						request.Shift,
						request.Size,
						request.HeaderSize
					)
				}
			);
		}

		public override Task<Google.Protobuf.WellKnownTypes.Empty> RefreshDisplayCapture (
			Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
		{
			_service.RefreshDisplayCapture ();
			return Task.FromResult (new Google.Protobuf.WellKnownTypes.Empty ());
		}

		public override Task<gRPCCapturingProfile> CurrentCapturingProfile (Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
		{
			return Task.FromResult (
				Converter.gRPCCapturingProfile(_service.CurrentCapturingProfile)
			);
		}

		public override Task<Google.Protobuf.WellKnownTypes.Empty> RefreshCapturingProfile (
			gRPCCapturingProfile request, Grpc.Core.ServerCallContext context)
		{
			_service.RefreshCapturingProfile (Converter.CapturingProfile (request));
			return Task.FromResult (new Google.Protobuf.WellKnownTypes.Empty ());
		}

		public override Task<ScreenDataMessage> ReadScreenData (
			ScreenDataRequest request, Grpc.Core.ServerCallContext context)
		{
			// The reply carries the whole buffer, and Size marks the valid part. With BufferSize
			// 65536 and data_read 1200, Data is 65536 bytes and Size is 1200.
			byte [] buffer = new byte [request.BufferSize];
			int data_read = 0;
			prxcap_opcode_t opcode = _service.ReadScreenData (buffer, 0, request.BufferSize, ref data_read);

			return Task.FromResult (
				new ScreenDataMessage {
				Opcode = (gRPCprxcap_opcode_t)opcode,
				Data = Google.Protobuf.ByteString.CopyFrom (buffer),
				Size = data_read
			}
			);
		}

		public override Task<gRPCProcessMessageResult> LastError (
			Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
		{
			return Task.FromResult (
				new gRPCProcessMessageResult {
					Result = (Phd.gRPCprxcap_errors)_service.LastError
				}
			);
		}

		public override Task<Google.Protobuf.WellKnownTypes.Empty> StopDisplayCapture (
			Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
		{
			return _service.StopDisplayCapture ();
		}
	}
}
