// The rest of the AxImp output for the viewer control: the delegates and event-argument classes
// of the events that carry values, and the sink that turns the control's _ProxyViewerEvents
// callbacks into the wrapper's on* events. The argument lists follow ProxyCtlLib._ProxyViewerEvents.
using System.Runtime.InteropServices;
namespace AxProxyCtlLib
{
    public delegate void _ProxyViewerEvents_onConnectFailedEventHandler(object sender, _ProxyViewerEvents_onConnectFailedEvent e);
    public delegate void _ProxyViewerEvents_onDisconnectEventHandler(object sender, _ProxyViewerEvents_onDisconnectEvent e);
    public delegate void _ProxyViewerEvents_onHostMessageEventHandler(object sender, _ProxyViewerEvents_onHostMessageEvent e);
    public delegate void _ProxyViewerEvents_onMarkCompleteEventHandler(object sender, _ProxyViewerEvents_onMarkCompleteEvent e);
    public delegate void _ProxyViewerEvents_onSeekCompleteEventHandler(object sender, _ProxyViewerEvents_onSeekCompleteEvent e);
    public delegate void _ProxyViewerEvents_onPlaybackProgressEventHandler(object sender, _ProxyViewerEvents_onPlaybackProgressEvent e);
    public delegate void _ProxyViewerEvents_onNewPaletteEventHandler(object sender, _ProxyViewerEvents_onNewPaletteEvent e);
    public delegate void _ProxyViewerEvents_onConnectProgressEventHandler(object sender, _ProxyViewerEvents_onConnectProgressEvent e);
    public delegate void _ProxyViewerEvents_onClipboardResultEventHandler(object sender, _ProxyViewerEvents_onClipboardResultEvent e);
    public delegate void _ProxyViewerEvents_onClipboardBusyEventHandler(object sender, _ProxyViewerEvents_onClipboardBusyEvent e);
    public delegate void _ProxyViewerEvents_onFeaturesAllowedEventHandler(object sender, _ProxyViewerEvents_onFeaturesAllowedEvent e);

    public class _ProxyViewerEvents_onConnectFailedEvent
    {
        public int hr;

        public _ProxyViewerEvents_onConnectFailedEvent(int hr)
        {
            this.hr = hr;
        }
    }

    public class _ProxyViewerEvents_onDisconnectEvent
    {
        public int hrResult;

        public _ProxyViewerEvents_onDisconnectEvent(int hrResult)
        {
            this.hrResult = hrResult;
        }
    }

    public class _ProxyViewerEvents_onHostMessageEvent
    {
        public int nInfo;
        public string bstrMessage;

        public _ProxyViewerEvents_onHostMessageEvent(int nInfo, string bstrMessage)
        {
            this.nInfo = nInfo;
            this.bstrMessage = bstrMessage;
        }
    }

    public class _ProxyViewerEvents_onMarkCompleteEvent
    {
        public int x1;
        public int y1;
        public int x2;
        public int y2;

        public _ProxyViewerEvents_onMarkCompleteEvent(int x1, int y1, int x2, int y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }
    }

    public class _ProxyViewerEvents_onSeekCompleteEvent
    {
        public double dPosition;

        public _ProxyViewerEvents_onSeekCompleteEvent(double dPosition)
        {
            this.dPosition = dPosition;
        }
    }

    public class _ProxyViewerEvents_onPlaybackProgressEvent
    {
        public double dPosition;

        public _ProxyViewerEvents_onPlaybackProgressEvent(double dPosition)
        {
            this.dPosition = dPosition;
        }
    }

    public class _ProxyViewerEvents_onNewPaletteEvent
    {
        public object varPalette;

        public _ProxyViewerEvents_onNewPaletteEvent(object varPalette)
        {
            this.varPalette = varPalette;
        }
    }

    public class _ProxyViewerEvents_onConnectProgressEvent
    {
        public int nProgress;

        public _ProxyViewerEvents_onConnectProgressEvent(int nProgress)
        {
            this.nProgress = nProgress;
        }
    }

    public class _ProxyViewerEvents_onClipboardResultEvent
    {
        public int hrResult;

        public _ProxyViewerEvents_onClipboardResultEvent(int hrResult)
        {
            this.hrResult = hrResult;
        }
    }

    public class _ProxyViewerEvents_onClipboardBusyEvent
    {
        public int bBusy;

        public _ProxyViewerEvents_onClipboardBusyEvent(int bBusy)
        {
            this.bBusy = bBusy;
        }
    }

    public class _ProxyViewerEvents_onFeaturesAllowedEvent
    {
        public int lFeatures;

        public _ProxyViewerEvents_onFeaturesAllowedEvent(int lFeatures)
        {
            this.lFeatures = lFeatures;
        }
    }

    /// <summary>
    /// Sink for the events of the viewer control. Each callback wraps its arguments in the matching
    /// event object and raises it with the wrapper, not this sink, as sender.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxProxyViewerEventMulticaster : ProxyCtlLib._ProxyViewerEvents
    {
        private AxProxyViewer parent;

        public AxProxyViewerEventMulticaster(AxProxyViewer parent)
        {
            this.parent = parent;
        }

        public virtual void onConnectSucceeded()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonConnectSucceeded(this.parent, e);
        }

        public virtual void onConnectFailed(int hr)
        {
            _ProxyViewerEvents_onConnectFailedEvent e = new _ProxyViewerEvents_onConnectFailedEvent(hr);
            this.parent.RaiseOnonConnectFailed(this.parent, e);
        }

        public virtual void onDisconnect(int hrResult)
        {
            _ProxyViewerEvents_onDisconnectEvent e = new _ProxyViewerEvents_onDisconnectEvent(hrResult);
            this.parent.RaiseOnonDisconnect(this.parent, e);
        }

        public virtual void onHostModeSwitch()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonHostModeSwitch(this.parent, e);
        }

        public virtual void onHostMessage(int nInfo, string bstrMessage)
        {
            _ProxyViewerEvents_onHostMessageEvent e = new _ProxyViewerEvents_onHostMessageEvent(nInfo, bstrMessage);
            this.parent.RaiseOnonHostMessage(this.parent, e);
        }

        public virtual void onClearHostMessage()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonClearHostMessage(this.parent, e);
        }

        public virtual void onMarkComplete(int x1, int y1, int x2, int y2)
        {
            _ProxyViewerEvents_onMarkCompleteEvent e = new _ProxyViewerEvents_onMarkCompleteEvent(x1, y1, x2, y2);
            this.parent.RaiseOnonMarkComplete(this.parent, e);
        }

        public virtual void onCancelMarkMode()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonCancelMarkMode(this.parent, e);
        }

        public virtual void onSeekComplete(double dPosition)
        {
            _ProxyViewerEvents_onSeekCompleteEvent e = new _ProxyViewerEvents_onSeekCompleteEvent(dPosition);
            this.parent.RaiseOnonSeekComplete(this.parent, e);
        }

        public virtual void onPlaybackProgress(double dPosition)
        {
            _ProxyViewerEvents_onPlaybackProgressEvent e = new _ProxyViewerEvents_onPlaybackProgressEvent(dPosition);
            this.parent.RaiseOnonPlaybackProgress(this.parent, e);
        }

        public virtual void onEndOfSession()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonEndOfSession(this.parent, e);
        }

        public virtual void onInputControlChanged()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonInputControlChanged(this.parent, e);
        }

        public virtual void onNewPalette(object varPalette)
        {
            _ProxyViewerEvents_onNewPaletteEvent e = new _ProxyViewerEvents_onNewPaletteEvent(varPalette);
            this.parent.RaiseOnonNewPalette(this.parent, e);
        }

        public virtual void onConnectProgress(int nProgress)
        {
            _ProxyViewerEvents_onConnectProgressEvent e = new _ProxyViewerEvents_onConnectProgressEvent(nProgress);
            this.parent.RaiseOnonConnectProgress(this.parent, e);
        }

        public virtual void onConnectClipboard()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonConnectClipboard(this.parent, e);
        }

        public virtual void onDisconnectClipboard()
        {
            System.EventArgs e = new System.EventArgs();
            this.parent.RaiseOnonDisconnectClipboard(this.parent, e);
        }

        public virtual void onClipboardResult(int hrResult)
        {
            _ProxyViewerEvents_onClipboardResultEvent e = new _ProxyViewerEvents_onClipboardResultEvent(hrResult);
            this.parent.RaiseOnonClipboardResult(this.parent, e);
        }

        public virtual void onClipboardBusy(int bBusy)
        {
            _ProxyViewerEvents_onClipboardBusyEvent e = new _ProxyViewerEvents_onClipboardBusyEvent(bBusy);
            this.parent.RaiseOnonClipboardBusy(this.parent, e);
        }

        public virtual void onFeaturesAllowed(int lFeatures)
        {
            _ProxyViewerEvents_onFeaturesAllowedEvent e = new _ProxyViewerEvents_onFeaturesAllowedEvent(lFeatures);
            this.parent.RaiseOnonFeaturesAllowed(this.parent, e);
        }
    }
}
