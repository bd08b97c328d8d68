/*
 * Watches the macOS pasteboard and moves data between it and the remote-control session. While
 * events are enabled, a background loop compares the pasteboard change count every 500 ms and
 * raises ContentsChanged when it differs from the stored value. CaptureLocalClipboard caches the
 * local contents into a ProxyDataObjectForMac. GetClientClipboard places the remote formats on the
 * pasteboard for delayed rendering and stores the resulting change count, so the host's own write
 * is not reported as a local change. critsec_ guards only the enable flag transitions.
 */
using Pha_Mac;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Common.PrxCommon;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Common.PrxMessaging.MsgTypes;
using Proxy.Mono.Transport.PrxNetSecurity;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Common.PrxClipboard
{
    public class ClipboardServicesForMac : ClipboardServices
    {
        const int checkChangeCountInterval = 500;
        private PrxCriticalSection critsec_;
        private nint changeCount_;
        private bool enableEvents_;
        private bool settingClipboardContents_;
        public ClipboardServicesForMac() : base()
        {
            this.critsec_ = new PrxCriticalSection();
            this.changeCount_ = ProxyDataObjectForMac.GetChangeCount();
        }
        public event OnContentsChanged? ContentsChanged;
        public void EnableContentsChangedEvents(bool enable)
        {
            bool restart = false;

            // The lock makes only one caller see the false-to-true transition, so one enable
            // starts one poll loop.
            using (new SimpleLock(ref this.critsec_, true))
            {
                if (enable)
                {
                    if (!this.enableEvents_)
                    {
                        this.enableEvents_ = true;
                        restart = true;
                        // Resyncs the baseline, so pasteboard changes made while events were off
                        // do not fire on the first poll.
                        this.changeCount_ = ProxyDataObjectForMac.GetChangeCount();
                    }
                }
                else
                    this.enableEvents_ = false;
            }
            // The loop is started after the lock is released.
            if (restart)
                this.StartTimer();

        }
        private void StartTimer()
        {
            _ = Task.Factory.StartNew(() => this.RunTimer());
        }
        private async Task RunTimer()
        {
            // The loop ends at its next check after EnableContentsChangedEvents(false) clears the
            // flag.
            while (this.enableEvents_)
            {
                this.CheckChangeCount();
                await Task.Delay(checkChangeCountInterval).ConfigureAwait(false);
            }
        }
        private void CheckChangeCount()
        {
            // Polls are skipped while GetClientClipboard is writing to the pasteboard.
            if (!this.settingClipboardContents_)
            {
                var nchange_count = ProxyDataObjectForMac.GetChangeCount();
                // With a stored count of 7 and a pasteboard count of 8, the count becomes 8 and
                // the event fires once, and the next poll that still reads 8 does nothing.
                if (nchange_count != this.changeCount_)
                {
                    // The baseline is updated even when there are no subscribers, so a later
                    // subscriber is not told about an old change.
                    this.changeCount_ = nchange_count;
                    if (this.ContentsChanged != null)
                    {
                        this.Log.WriteInfo(Severity.LOGTYPE_CLIPBOARD, "ClipboardServicesForMac detected local change");
                        this.ContentsChanged();
                    }
                }
            }
        }
        public bool GetClipboardProtocol(out Proxy.Mono.Transport.PrxNetClient.TransportProtocols protocol, out int port)
        {
            // Always reports no separate clipboard channel: false, with a port of -1.
            protocol = default;
            port = -1;
            return false;
        }
        public void SignalReverseConnection(string reference)
        {
        }
        public ProxyDataObject CreateDataObject()
        {
            return new ProxyDataObjectForMac();
        }
        public async Task<ProxyDataObject?> CaptureLocalClipboard()
        {
            this.Log.WriteInfo(Severity.LOGTYPE_CLIPBOARD, "CaptureLocalClipboard cacheing local contents");
            var macobj = new ProxyDataObjectForMac();
            await macobj.CacheClipboard().ConfigureAwait(false);
            return macobj;
        }
        public async Task<int> GetClientClipboard(ClipboardMessageServer clsmsgserver)
        {
            this.Log.WriteInfo(Severity.LOGTYPE_CLIPBOARD, "GetClientClipboard about to retrieve remote formats");
            var macobj = new ProxyDataObjectForMac();
            // The remote formats are fetched before anything is written to the pasteboard.
            await macobj.DelayRenderDataset(clsmsgserver);
            // While the flag is set the poll loop stays quiet, and the count returned by the write
            // becomes the new baseline.
            this.settingClipboardContents_ = true;
            this.changeCount_ = macobj.DelayRenderDataObject();
            this.settingClipboardContents_ = false;
            // The message server keeps the data object that now backs the pasteboard.
            clsmsgserver.DataObject = macobj;
            clsmsgserver.DataObjectUsesMessageServer = true;

            return 0;
        }
        public int StopClipboard()
        {
            return 0;
        }

        private InstanceLogger? instanceLogger;
        private InstanceLogger Log => this.instanceLogger ??= new InstanceLogger(Proxy.Debug.Log, this);
    }
}
