/*
 * Implements the client clipboard service on Windows by handing content to
 * ProxyDataObjectForWindows instances. Each Send method builds a fresh data object holding text or
 * one file and keeps it as the local clipboard, which CaptureLocalClipboard then returns.
 * GetClientClipboard works the other way: it fills a new data object from a
 * ClipboardMessageServer, renders only its text formats, records the resulting string and stores
 * the object back on that server. Several interface members give fixed replies: no transport
 * protocol is reported and delaying the rendering of a whole object is not supported.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using PrxCom = Proxy.Mono.Utility.PrxCom;
using PrxLog = Proxy.Mono.Utility.PrxLog;
using PrxDataObject = Proxy.Mono.Common.PrxDataObject;
using PrxNetClient = Proxy.Mono.Transport.PrxNetClient;
using PrxClipboard = Proxy.Mono.Common.PrxClipboard;
using PrxMsgServer = Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Transport.MsgServer;

namespace Proxy.Mono.Common.PrxClipboard
{
    /// <summary>
    /// Metadata for a file supplied as a stream; CollectFileByStream copies these fields into the
    /// file descriptor, with Length split into 32-bit halves.
    /// </summary>
    public class ClipboardFileInfo
    {
        public string Name { get; set; }
        public Int64 Length { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public DateTime LastAccessTimeUtc { get; set; }
        public DateTime CreationTimeUtc { get; set; }
        public FileAttributes Attributes { get; set; }
    }


    /// <summary>
    /// Windows clipboard services.
    /// </summary>
    public class ClipboardServicesForWindows : ClipboardServices, IClientClipboardServices
    {
        /// <summary>
        /// Data object built by the latest Send call; each call replaces it, and it stays null
        /// until the first one.
        /// </summary>
        ProxyDataObjectForWindows winObj_;
        private PrxLog.InstanceLogger instanceLogger;

        public Task<int> DelayRenderDataObject (PrxDataObject.ProxyDataObject dobj)
        {
            throw new NotSupportedException ();
        }

        public ClipboardServicesForWindows ()
        {
            ContentsChangedEventsEnabled = false;
            CurrentContentString = null;
        }

        public void SendClipboardString (string content)
        {
            // Keeps the text readable without rendering the object; the file sends reset it to
            // null.
            CurrentContentString = content;
            winObj_ = new ProxyDataObjectForWindows ();
            winObj_.CacheClipboardString (CurrentContentString);
        }

        public void SendClipboardFileByName(string filename)
        {
            CurrentContentString = null;
            winObj_ = new ProxyDataObjectForWindows();
            winObj_.CacheClipboardFileByName(filename);
        }

        public void SendClipboardFileByStream(PrxClipboard.ClipboardFileInfo info, Stream stream)
        {
            CurrentContentString = null;
            winObj_ = new ProxyDataObjectForWindows();
            winObj_.CacheClipboardFileByStream(info, stream);
        }

        bool ContentsChangedEventsEnabled { get; set;  }

        /// <summary>
        /// Plain-text view of the clipboard, set by SendClipboardString and GetClientClipboard;
        /// null after a file send or when no text format had data.
        /// </summary>
        public string CurrentContentString { get; private set; }
        public event   OnContentsChanged ContentsChanged;

        public void EnableContentsChangedEvents(bool enable)
        {
            ContentsChangedEventsEnabled = true;
        }

        /// <summary>
        /// Always reports no protocol: Unknown, port -1 and false.
        /// </summary>
        public bool GetClipboardProtocol(out PrxNetClient.TransportProtocols protocol, out int port)
        {
            protocol = PrxNetClient.TransportProtocols.Unknown;
            port = -1;
            return false;
        }

        public void SignalReverseConnection(string reference)
        {
        }

        public PrxDataObject.ProxyDataObject CreateDataObject ()
        {
            return new ProxyDataObjectForWindows ();
        }

        /// <summary>
        /// Returns the object cached by the last Send call, or null if none was made; nothing is
        /// read from the system clipboard here.
        /// </summary>
        public async Task<PrxDataObject.ProxyDataObject> CaptureLocalClipboard ()
        {
            return this.winObj_;
        }

        // Gets the current clipboard contents, and stuffs it into a message server, whose
        // main function is to transfer its message to a client reached by a port on the
        // Server.  In order to be more favorable to the port utilization philosophy of
        // this solution, calls to GetClientClipboard() should utilize the SAME instance
        // of MessageServer that the request arrived through.
        //
        async public Task<int> GetClientClipboard(PrxMsgServer.ClipboardMessageServer clsmsgserver)
        {
            // A fresh object per request keeps formats from earlier requests out;
            // DelayRenderDataset must finish filling its format list before enumeration starts.
            var dataset = new ProxyDataObjectForWindows ();

            await dataset.DelayRenderDataset (clsmsgserver);

            // can't do async inside of an iterator
            dataset.BeginEnumFormats();

            PrxDataObject.FormatEtc fmtetc = null;

            while (dataset.EnumNext(out fmtetc))
            {
                // Formats 1, 7 and 13 are CF_TEXT, CF_OEMTEXT and CF_UNICODETEXT; only these have
                // their bytes fetched here.
                switch (fmtetc.format_)
                {
                case 1:
                case 7:
                case 13:
                    await dataset.RenderDataViaDataset(fmtetc);
                    break;
                }
            }

            // Unicode text is preferred over ANSI text; the string is null when none of the three
            // formats received data.
            CurrentContentString = dataset.RenderToString();

            // Assigned only after every render has finished, so the server never gets a partly
            // rendered object.
            clsmsgserver.DataObject = dataset;

            // Every path that completes returns 0; failures in the awaited calls surface as
            // exceptions from the task.
            return 0;
        }

        public int StopClipboard ()
        {
            return 0;
        }

        /// <summary>
        /// Created on first use, wrapping the shared Debug.Log with this instance.
        /// </summary>
        private PrxLog.InstanceLogger Log {
            get {
                if (this.instanceLogger == null) {
                    this.instanceLogger = new PrxLog.InstanceLogger (Debug.Log, this);
                }

                return this.instanceLogger;
            }
        }
    }
}
