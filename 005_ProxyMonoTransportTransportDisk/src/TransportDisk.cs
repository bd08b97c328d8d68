/*
 * Opens a recording file from disk as a read-only transport for the VodNet protocol, registered
 * with TransportManager through a factory. OpenAsync opens the file and wraps it in an
 * AsfRecordingFileStream, which GetStream then hands out. Close sets IsClosing and closes that
 * wrapper stream. After that, Connected, GetStream and any further OpenAsync call throw. Dispose
 * is separate from Close and disposes only the underlying FileStream. A single lock guards the
 * stream fields and the closing flag.
 */
using Proxy.Mono.Transport.PrxNetClient;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Proxy.Mono.Transport.TransportDisk;

public class TransportDiskReaderFactory : ITransportFactory
{
    public ITransport? Create(TransportProtocols Protocol)
    {
        // Any other protocol yields null, so this factory never creates a reader for it.
        if (Protocol == TransportProtocols.VodNet)
        {
            return new TransportDiskReader();
        }

        return null;
    }
}

public class TransportDiskReader : ITransport, IDisposable
{
    private const ulong LogCategory = 256;

    private readonly object ThisLock = new();
    private InstanceLogger? instanceLogger;

    public static void Initialize()
    {
        // Must run before TransportManager can create a VodNet reader, since this is the only
        // place the factory is registered.
        TransportManager.Instance.RegisterTransportFactory(TransportProtocols.VodNet, new TransportDiskReaderFactory());
    }

    public TransportDiskReader()
    {
        Log.WriteInfo(LogCategory, "TransportDiskReader Created");
    }

    public void Dispose()
    {
        // Only the underlying FileStream is disposed here, and calls after the first do nothing.
        if (!IsDisposed)
        {
            FileStream?.Dispose();

            IsDisposed = true;
        }
    }

    public bool IsDisposed { get; private set; }

    public Task<TransportConnectionAttributes> OpenAsync(TransportProtocols protocol, string filePath, int flags, ProxyCertError certError, IProgress<NetSessionMgrDef.ProgressState>? onProgress = null, CancellationToken cancellationToken = default)
    {
        if (IsDisposed)
        {
            throw new ObjectDisposedException("TransportDiskReader");
        }

        Log.WriteInfo(LogCategory, "TransportDiskReader Protocol: {0}, FilePath: {1}, Flags: {2}", protocol, filePath, flags);

        // The requested protocol must equal TransportProtocol (VodNet). The whole open runs
        // synchronously, and the method returns an already completed task.
        if (protocol != TransportProtocol)
        {
            throw new UnknownProtocolException();
        }

        // The existence check happens before the lock is taken. If the file disappears before it
        // is opened, the failure surfaces through the catch below as a PrxNetClientException.
        if (!File.Exists(filePath))
        {
            Log.WriteError(LogCategory, "OpenAsync Recording file is not found: {0}", filePath);
            throw new PrxNetClientException("Recording file is not found.", -1073430527, true);
        }

        lock (ThisLock)
        {
            // A second OpenAsync on the same instance is rejected because the first successful
            // call has already set these fields.
            if (FileStream != null || RecordingFileStream != null)
            {
                Log.WriteError(LogCategory, "OpenAsync This instance is already connected or closing.");
                throw new PrxNetClientException("This instance is already connected or closing.", true);
            }
            if (IsClosing)
            {
                throw new PrxNetClientException("This instance is already closed.", true);
            }

            RecordingFilePath = filePath;
            Flags = flags;

            try
            {
                FileStream = new FileStream(RecordingFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                RecordingFileStream = new AsfRecordingFileStream(FileStream);
            }
            catch (Exception ex)
            {
                Log.WriteError(LogCategory, "OpenAsync Got exception: {0}.", ex.Message);
                throw new PrxNetClientException(ex.Message, true);
            }
        }
        // The peer address reuses its fields: Name carries the recording file path and Port
        // carries the flags value.
        return Task.FromResult(new TransportConnectionAttributes(new PeerConnection { Protocol = TransportProtocols.VodNet, Address = new PeerAddress { Name = RecordingFilePath, Port = Flags } }, (ProxyCertError?)null));
    }

    public void Close(bool Terminate = false)
    {
        Log.WriteInfo(LogCategory, "Close Called");
        // The stream reference is taken under the lock but closed outside it. A second Close
        // returns early because IsClosing is already set.
        AsfRecordingFileStream? FileStreamLocal = null;
        lock (ThisLock)
        {
            if (IsClosing)
            {
                return;
            }

            IsClosing = true;

            FileStreamLocal = RecordingFileStream;
        }

        if (FileStreamLocal != null)
        {
            FileStreamLocal.Close();
        }
    }

    public bool AllowUntrustedCertificate { get; set; }

    public bool Connected
    {
        get
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("TransportDiskReader");
            }

            lock (ThisLock)
            {
                if (IsClosing)
                {
                    throw new TransportClosedException();
                }
            }

            // This is read outside the lock and reports false until OpenAsync has set
            // RecordingFileStream.
            return RecordingFileStream?.Connected ?? false;
        }
    }

    public Stream GetStream()
    {
        if (IsDisposed)
        {
            throw new ObjectDisposedException("TransportDiskReader");
        }

        lock (ThisLock)
        {
            if (IsClosing)
            {
                throw new TransportClosedException();
            }

            // Returns null if OpenAsync has not yet succeeded, because only OpenAsync assigns
            // RecordingFileStream.
            return RecordingFileStream;
        }
    }

    public TransportProtocols TransportProtocol { get { return TransportProtocols.VodNet; } }

    public bool NeedFlush { get { return false; } }

    public bool FlushAfterEveryWrite { get; set; }

    public bool TrustedSSLCertificate { get; set; }

    public string SecurityLevelString { get { return "Local File System"; } }

    private string? RecordingFilePath { get; set; }
    private int Flags { get; set; }
    private Stream? FileStream { get; set; }
    private AsfRecordingFileStream? RecordingFileStream { get; set; }
    private bool IsClosing { get; set; }

    #region Log

    /// <summary>
    /// The logger is created on first use and bound to this instance.
    /// </summary>
    private InstanceLogger Log { get { return instanceLogger ??= new InstanceLogger(Debug.Log, this); } }

    #endregion Log
}
