/*
 * Bridges clipboard and file access between this process and a remote peer over gRPC.
 * PhClaHostedService makes outbound calls on the host's channel to announce clipboard changes and
 * to fetch delay-rendered data. PhClaServiceImpl receives inbound calls, unwraps each request and
 * forwards it to the matching PhClaHostedService method. Files are read through numeric stream
 * ids: GetReadStreamForFile hands them out, and ReadFromFileStream and CloseFileStream look them
 * up, all under one lock over a shared dictionary. Most failures are logged and swallowed, so
 * callers get a default reply instead of an exception.
 */
using Phd;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Utility.PrxCom;
using System.Diagnostics;

namespace Phs
{
  public class PhClaHostedService
  {
    /// <summary>
    /// Category mask passed as the first argument to each call on the Log property below; calls
    /// through Proxy.Debug.Log do not use it.
    /// </summary>
    private const ulong LogCategory = 0x80000000ul;

    private ServiceHost host_ = null;

		private PrxCriticalSection crit_ = null;
		/// <summary>
		/// Maps a stream id to the file name and its open stream, and is guarded by crit_ together
		/// with streamIds_. It is created on the first open, so readers treat null the same as an
		/// unknown id.
		/// </summary>
		private Dictionary<uint, Tuple<string, FileStream>> fileStreams_ = null;
		/// <summary>
		/// Incremented before use, so the first id handed out is 1 and 0 is left to signal a failed
		/// open.
		/// </summary>
		private uint streamIds_ = 0;

		public PhClaHostedService (ServiceHost Host)
		{
			host_ = Host;

			crit_ = new PrxCriticalSection ();
			streamIds_ = 0;
		}

		/// <summary>
		/// Tells the remote clipboard service that the local clipboard changed, with a 5-second
		/// deadline. A failed or timed-out call is only logged, so the error does not reach the
		/// caller.
		/// </summary>
		public async Task ClipboardContentsChanged ()
		{
			try {
				PhClsService.PhClsServiceClient client = new PhClsService.PhClsServiceClient (host_.Channel);
				await client.ClipboardContentsChangedAsync (
					new Google.Protobuf.WellKnownTypes.Empty (),
					null,
					DateTime.UtcNow.AddSeconds (5),
					default
				);
				string msg = string.Format ("PhClaHostedService[{0}] ClipboardContentsChanged()", host_.Id);
				Proxy.Debug.Log.WriteInfo (msg);
			} catch (Exception e) {
				string msg = string.Format ("PhClaHostedService[{0}] ClipboardContentsChanged(): caught exception {1}", host_.Id, e.Message);
				Proxy.Debug.Log.WriteInfo ("{0}", msg);
			}

			return;
		}

		/// <summary>
		/// Asks the remote side to render the format in fmt, waiting up to 600 seconds, and stores
		/// the bytes in fmt.data_, so the result travels back through the argument. It returns 0
		/// whether or not the call worked. If the call throws, fmt.data_ keeps its previous value,
		/// so callers must check that field rather than the return value.
		/// </summary>
		public async Task<int> RenderData (FormatEtc fmt)
		{
			try {
				PhClsService.PhClsServiceClient client = new PhClsService.PhClsServiceClient (host_.Channel);

				string msg = string.Format ("PhClaHostedService[{0}] RenderData({1})", host_.Id, fmt.name_);
				Proxy.Debug.Log.WriteInfo (msg);

				gRPCFormatEtc reply = await client.RenderDataAsync (
					Converter.gRPCFormatEtc (fmt),
					null,
					DateTime.UtcNow.AddSeconds(600),
					default
				);

				// An absent or empty payload is stored as null rather than a zero-length array,
				// and the log line then reports 0 bytes.
				fmt.data_ = reply.Data != null && !reply.Data.IsEmpty ? reply.Data.ToByteArray () : null;
				msg = string.Format ("PhClaHostedService[{0}] RenderData({1}) retrieved {2} bytes", host_.Id, fmt.name_, fmt.data_ != null ? fmt.data_.Length : 0);
				Proxy.Debug.Log.WriteInfo (msg);

			} catch (Exception e) {
				string msg = string.Format ("PhClaHostedService[{0}] RenderData({1}): caught exception {2}", host_.Id, fmt.name_, e.Message);
				Proxy.Debug.Log.WriteInfo ("{0}", msg);
			}

			return 0;
		}

		public Task<Google.Protobuf.WellKnownTypes.Empty> EnableContentsChangedEvents (bool Enable)
		{
			Log.WriteInfo (LogCategory, "PhClaHostedService.EnableContentsChangedEvents({0})", Enable);
			try {
				// only do this if we are not the system user
				bool isSystemUser = string.IsNullOrEmpty (Environment.UserName) || Environment.UserName == Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler.SystemUserName;

				// An empty user name counts as the system user too; in that case the request is
				// ignored but still answered with Empty.
				if (!isSystemUser) {
					host_.ClipboardServices.EnableContentsChangedEvents (Enable);
				}
			} catch (Exception x) {
				Proxy.Debug.Log.WriteException (x);
			}
			return Task.FromResult (new Google.Protobuf.WellKnownTypes.Empty ());
		}

		/// <summary>
		/// Starts from an empty gRPCDataObject and replaces it only when capture and conversion
		/// give a non-null result, so the caller always gets a message, possibly empty.
		/// </summary>
		public async Task<gRPCDataObject> CaptureLocalClipboard ()
		{
			Log.WriteInfo (LogCategory, "PhClaHostedService.CaptureLocalClipboard()");
			var result = new gRPCDataObject ();
			try {
				var d = await host_.ClipboardServices.CaptureLocalClipboard ();
				var r = Converter.gRPCDataObject (d);
				if (r != null) {
					result = r;
				}
			} catch (Exception x) {
				Proxy.Debug.Log.WriteException (x);
			}
			return result;
		}

		public async Task<Google.Protobuf.WellKnownTypes.Empty> DelayRenderDataObject (gRPCDataObject gobj)
		{
			Log.WriteInfo (LogCategory, "PhClaHostedService.DelayRenderDataObject()");
			try {
				var dobj = host_.ClipboardServices.CreateDataObject ();
				Converter.CopyTo (gobj, dobj);

				await host_.ClipboardServices.DelayRenderDataObject (dobj);

			} catch (Exception x) {
				Proxy.Debug.Log.WriteException (x);
			}
			return new Google.Protobuf.WellKnownTypes.Empty ();
		}

		public Task<gRPCFileSystemInfo> GetFileSystemInfo (string filename)
		{
			// Fallback length when the lookup fails. 4*1024*1024 stays in int range as 4194304,
			// and the final 1024L widens the product to long, giving 4294967296 without overflow.
			// A failed lookup is therefore reported with that length instead of an error.
			long filesize = 4*1024*1024*1024L;
			try {
				FileInfo info = new (filename);
				// A missing file is detected only when Length is read, which leaves the fallback
				// in place.
				filesize = info.Length;
			} catch (Exception x) {
				Log.WriteError (LogCategory, "PhClaHostedService.GetFileSystemInfo({0}): caught exception", filename);
				Log.WriteException(LogCategory, x);
			}

			Log.WriteInfo (LogCategory, "PhClaHostedService.GetFileSystemInfo({0}) returning length {1}", filename, filesize);
			return Task.FromResult (new gRPCFileSystemInfo { Length = filesize, Name = filename });
		}

		/// <summary>
		/// Opens the file before the counter moves and sets sid only after that, so a file that
		/// cannot be opened consumes no id and the reply carries 0.
		/// </summary>
		public Task<gRPCFileStream> GetReadStreamForFile (string filename)
		{
			uint sid = 0;
			try {
				using (new SimpleLock (ref crit_, true)) {
					if (this.fileStreams_ == null) {
						fileStreams_ = new Dictionary<uint, Tuple<string, FileStream>> ();
					}

					FileStream stream = File.OpenRead (filename);
					streamIds_++;
					fileStreams_ [sid = streamIds_] = new Tuple<string, FileStream> (filename, stream);
				}
			} catch (Exception x) {
				Log.WriteError (LogCategory, "PhClaHostedService.GetReadStreamForFile({0}): caught exception", filename);
				Log.WriteException(LogCategory, x);
			}

			Log.WriteInfo (LogCategory, "PhClaHostedService.GetReadStreamForFile({0}) returning stream Id {1}", filename, sid);
			return Task.FromResult (new gRPCFileStream { Id = sid });
		}

		/// <summary>
		/// Reads the next chunk of up to bufferSize bytes from the stream registered under id,
		/// continuing from where the previous read on that id stopped.
		/// </summary>
		public Task<FileDataMessage> ReadFromFileStream (uint id, uint bufferSize)
		{
			Log.WriteInfo (LogCategory, "PhClaHostedService.ReadFromFileStream({0}, {1})", id, bufferSize);

			// The reply always carries all bufferSize bytes, and Size says how many are valid.
			// With bufferSize 4096 and 100 bytes left, Data is 4096 bytes long and Size is 100. An
			// unknown id or end of file gives Size 0.
			byte [] buffer = new byte [bufferSize];
			int bytesRead = 0;
			using (new SimpleLock (ref crit_, true)) {
				if (fileStreams_ != null) {
					Tuple<string, FileStream> info;
					if (fileStreams_.TryGetValue (id, out info)) {
						try {
							FileStream stream = info.Item2;
							bytesRead = stream.Read (buffer, 0, (int)bufferSize);
						} catch (Exception x) {
							Log.WriteError (LogCategory, "PhClaHostedService.ReadFromFileStream: caught exception");
							Log.WriteException(LogCategory, x);
							// A stream that fails once is closed and dropped, so later reads and
							// closes on this id report it as not found.
							info.Item2.Close ();
							fileStreams_.Remove (id);
						}
						Log.WriteInfo (LogCategory, "PhClaHostedService.ReadFromFileStream({0}) read {1} bytes", id, bytesRead);
					} else {
						Log.WriteError (LogCategory, "PhClaHostedService.ReadFromFileStream({0}) Error: stream not found", id);
					}
				} else {
					Log.WriteError (LogCategory, "PhClaHostedService.ReadFromFileStream({0}) Error: stream not found", id);
				}
			}

			return Task.FromResult (new FileDataMessage { Data = Google.Protobuf.ByteString.CopyFrom (buffer), Size = bytesRead });
		}

		/// <summary>
		/// Closes and unregisters the stream for id; an unknown id is only logged, and the reply is
		/// Empty in both cases.
		/// </summary>
		public Task<Google.Protobuf.WellKnownTypes.Empty> CloseFileStream (uint id)
		{
			using (new SimpleLock (ref crit_, true)) {
				if (fileStreams_ != null) {
					Tuple<string, FileStream> info;
					if (fileStreams_.TryGetValue (id, out info)) {
						FileStream stream = info.Item2;
						stream.Close ();
						fileStreams_.Remove (id);
						Log.WriteInfo (LogCategory, "PhClaHostedService.CloseFileStream({0}) closed stream for {1}", id, info.Item1);
					} else {
						Log.WriteError (LogCategory, "PhClaHostedService.CloseFileStream({0}) Error: stream not found", id);
					}
				} else {
					Log.WriteError (LogCategory, "PhClaHostedService.CloseFileStream({0}) Error: stream not found", id);
				}
			}
			return Task.FromResult (new Google.Protobuf.WellKnownTypes.Empty ());
		}

		private Proxy.Mono.Utility.PrxLog.InstanceLogger instanceLogger = null;
		private Proxy.Mono.Utility.PrxLog.InstanceLogger Log {
			get {
				if (instanceLogger == null) {
					instanceLogger = new Proxy.Mono.Utility.PrxLog.InstanceLogger (Proxy.Debug.Log, this);
				}
				return instanceLogger;
			}
		}
  }

  /// <summary>
  /// Inbound gRPC endpoint whose overrides unwrap request fields and return the task of the
  /// matching PhClaHostedService method; it holds no other state.
  /// </summary>
  public class PhClaServiceImpl : Phd.PhClaService.PhClaServiceBase
  {
    private PhClaHostedService _service;

    public PhClaServiceImpl (PhClaHostedService service)
    {
      _service = service;
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> EnableContentsChangedEvents (Google.Protobuf.WellKnownTypes.BoolValue request, Grpc.Core.ServerCallContext context)
    {
      return _service.EnableContentsChangedEvents (
        request.Value);
    }

    public override Task<gRPCDataObject> CaptureLocalClipboard (Google.Protobuf.WellKnownTypes.Empty request, Grpc.Core.ServerCallContext context)
    {
      return _service.CaptureLocalClipboard ();
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> DelayRenderDataObject (gRPCDataObject request, Grpc.Core.ServerCallContext context)
    {
      return _service.DelayRenderDataObject (request);
    }

    public override Task<gRPCFileSystemInfo> GetFileSystemInfo (Google.Protobuf.WellKnownTypes.StringValue request, Grpc.Core.ServerCallContext context)
    {
      return _service.GetFileSystemInfo (
        request.Value);
    }

    public override Task<gRPCFileStream> GetReadStreamForFile (Google.Protobuf.WellKnownTypes.StringValue request, Grpc.Core.ServerCallContext context)
    {
      return _service.GetReadStreamForFile (
        request.Value);
    }

    public override Task<FileDataMessage> ReadFromFileStream (FileStreamReadMessage request, Grpc.Core.ServerCallContext context)
    {
      return _service.ReadFromFileStream (
        request.Stream.Id,
        request.BufferSize);
    }

    public override Task<Google.Protobuf.WellKnownTypes.Empty> CloseFileStream (gRPCFileStream request, Grpc.Core.ServerCallContext context)
    {
      return _service.CloseFileStream (
        request.Id);
    }

  }
}
