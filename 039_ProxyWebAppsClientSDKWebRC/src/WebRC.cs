/*
 * Connects a web client to a remote-control session. The session pushes screen modes, bitmaps,
 * JPEGs, rectangle moves, text screens and cursor data into this display. The display draws them
 * onto an aggregated renderer surface and queues them. The web side pulls encoded frames, cursor
 * state and screen geometry back out, and its keyboard, mouse, clipboard and playback requests are
 * forwarded to the session. One instance takes one connection through NotConnected, Connecting,
 * optionally WaitForPermission, Connected and a closing state, and cannot be reused. StateSync
 * guards the connection state and ScreenUpdatesSync guards drawing, the queue, cursor data and
 * geometry; StateSync is taken inside ScreenUpdatesSync through OperationalState and never the
 * reverse, and events are raised only after locks are released.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Proxy.Mono.ClientSDK.PrxRC;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;
using static Proxy.Mono.ClientSDK.PrxRC.SSP2007Protocol;
using MouseKeyState = Proxy.Mono.ClientSDK.PrxRC.MouseKeyState;
using Point = System.Drawing.Point;

using Proxy.Mono.Utility.PrxLog;

namespace Proxy.WebApps.ClientSDK.WebRC
{
    public class WebRC : PrxGraphicsDisplay
    {
        /// <summary>
        /// Cap on queued pending updates. Once it is reached, QueuePendingUpdate draws the oldest
        /// update straight onto the surface and marks its rectangle dirty, instead of keeping it
        /// for per-update encoding.
        /// </summary>
        private const int MaxLenghtOfRecentUpdates = 20;
        /// <summary>
        /// Horizontal margin in pixels on each side of the text-mode screen. SetTextMode adds it
        /// twice to the screen width, and SetTextScreenData offsets every column by it.
        /// </summary>
        private static int TextPadding = 4;

        /// <summary>
        /// Only records identity values and resets the display state; no connection is made until
        /// one of the Connect methods runs. The renderer surface created here is the one that
        /// SetGraphicsMode or SetTextMode later sizes.
        /// </summary>
        public WebRC(string programName, string enduserClientAddr,
                     Guid? appSpecificProcessId = null)
        {
            this.ProgramName = programName;
            this.EnduserClientAddr = enduserClientAddr;
            this.AppSpecificProcessId = appSpecificProcessId ?? new Guid();

            State = ConnectionState.NotConnected;
            ScreenSize = Size.Empty;
            ScreenRectangle = Rectangle.Empty;
            // Cursor shapes are stored by id through DefineCursor and looked up by the id most
            // recently given to SetCurrentCursor.
            CursorCache = new Dictionary<int, CursorCacheEntry>();
            RenderingDisabled = false;
            // Stays false until the first ScreenComplete, so GetEncodedUpdates returns null until
            // one full screen has been drawn.
            GotScreenComplete = false;
            RememberToSendScreenParams = false;
            RendererSurface = new AggregatedWebRendererSurface();

            IdentityMatrix = new Matrix();
            IdentityMatrix.Reset();

            // Shared carrier for all three clipboard methods: text or file data is placed in or
            // read from this service, and ClipboardMsgServer moves it to or from the host.
            ClipboardService = new Proxy.Mono.Common.PrxClipboard.ClipboardServicesForWindows();
            Proxy.Mono.Common.PrxClipboard.ClipboardServer.Instance.Init();
        }

        /// <param name="protocol">pcsockets-ssl, pcsockets</param>
        public void ConnectToHostViaGateway(string protocol,
                                            string gateway,
                                            int port,
                                            string hostKey,
                                            string username,
                                            string password,
                                            bool allowUntrustedCertificate,
                                            bool? viewonly,
                                            string sdkRuntimeLicensekey,
                                            string displayName)
        {            
            // The state check and the move to Connecting happen under one lock, so two concurrent
            // connect calls cannot both pass. Any instance that has left NotConnected, even one
            // that has since disconnected, throws here.
            lock (StateSync)
            {
                if (State != ConnectionState.NotConnected)
                {
                   
                    throw new InvalidOperationException("WebRC's instance cannot be reused.");
                }
                State = ConnectionState.Connecting;
            }

            Log.WriteInfo("ConnectToHostViaGateway(Protocol: {0}, Gateway: {1}, Port: {2}, HostKey: {3}, Username: {4}, AllowUntrustedCertificate: {5})",
                protocol, gateway, port, hostKey, username, allowUntrustedCertificate);

            // Kept because SessionConnectSucceeded reuses the same protocol, gateway, port, host
            // key and credentials to open the clipboard connection.
            CurrentConnectionParams = new ConnectionParams(protocol, gateway, port, hostKey, username, password, allowUntrustedCertificate);

            IsPlayback = false;
            HostKey = hostKey;
            ViewOnly = (viewonly == null) ? false : (bool)viewonly;
            // SetupSession must run first: it creates RCSession, which the lines below configure
            // and subscribe to.
            SetupSession(allowUntrustedCertificate, displayName);

            RCSession.ViewOnly = true;
            // These host-side handlers are attached only for live sessions. CleanSession detaches
            // the same set when IsPlayback is false, so the two lists must stay in step.
            RCSession.InputControlChanged += SessionInputControlChanged;
            RCSession.ManagedVisualEffectsChanged += SessionManagedVisualEffectsChanged;
            RCSession.SuppressHostConsoleInputChanged += SessionSuppressHostConsoleInputChanged;
            RCSession.BlankHostScreenChanged += SessionBlankHostScreenChanged;
            RCSession.HostServiceFeaturesChanged += SessionHostServiceFeaturesChanged;
            RCSession.HostMessage += SessionHostMessage;
            RCSession.InitialVisualEffects = Proxy.Mono.Common.Host.VisualEffectsFlags.AllEffects;

            // A non-empty license key is turned into one interoperability id by the native
            // utilities. Zero means the key gave no id: the error is logged and the connection
            // still proceeds without setting OverriddenInteroperabilityIds.
            if (sdkRuntimeLicensekey != null && sdkRuntimeLicensekey != "")
            {
                NativeWebRendererUtilsInterface nativeUtils = new NativeWebRendererUtilsInterface();
                int InteroperabilityId = nativeUtils.LicenseEvaluateInteroperability(sdkRuntimeLicensekey);

                if (InteroperabilityId != 0)
                {
                    ushort[] OverriddenInteroperabilityIds = new ushort[] { (ushort)InteroperabilityId };
                    RCSession.OverriddenInteroperabilityIds = OverriddenInteroperabilityIds;
                    // The clipboard server gets the same override because it opens its own
                    // connection to the host once the main session succeeds.
                    ClipboardMsgServer.OverriddenInteroperabilityIds = OverriddenInteroperabilityIds;
                }
                else
                {
                    Log.WriteError("ConnectToHostViaGateway Error getting Interoperability ID from License key");
                }
            }

            // Starts the connection. Success, failure and progress come back through the handlers
            // wired above and in SetupSession.
            RCSession.ConnectToHostViaGateway(protocol, gateway, port, hostKey, username, password);
        }

        /// <param name="protocol">"pcsockets-ssl" or "pcsockets"</param>
        public void ConnectToRecordingSessionViaGateway(string protocol,
                                                        string gateway,
                                                        int port,
                                                        string sessionKey,
                                                        string username,
                                                        string password,
                                                        bool allowUntrustedCertificate,
                                                        string sdkRuntimeLicensekey,
                                                        string displayName)
        {
            lock (StateSync)
            {
                if (State != ConnectionState.NotConnected)
                {
                    throw new InvalidOperationException("WebRC's instance cannot be reused.");
                }
                State = ConnectionState.Connecting;
            }

            Log.WriteInfo("ConnectToRecordingSessionViaGateway(Protocol: {0}, Gateway: {1}, Port: {2}, SessionKey: {3}, Username: {4}, AllowUntrustedCertificate: {5})",
                protocol, gateway, port, sessionKey, username, allowUntrustedCertificate);

            // Playback uses the recording key instead of a host key. It subscribes to playback
            // events rather than the input, visual-effect and host-message events of a live
            // session.
            IsPlayback = true;
            SessionKey = sessionKey;
            SetupSession(allowUntrustedCertificate, displayName);

            RCSession.PlaybackStateChanged += SessionPlaybackStateChanged;
            RCSession.PlaybackProgress += SessionPlaybackProgress;
            RCSession.SeekComplete += SessionSeekComplete;

            // Same license handling as the live connection, but no clipboard override is set,
            // because SessionConnectSucceeded opens a clipboard connection only when IsPlayback is
            // false.
            if (sdkRuntimeLicensekey != null && sdkRuntimeLicensekey != "")
            {
                NativeWebRendererUtilsInterface nativeUtils = new NativeWebRendererUtilsInterface();
                int InteroperabilityId = nativeUtils.LicenseEvaluateInteroperability(sdkRuntimeLicensekey);

                if (InteroperabilityId != 0)
                {
                    ushort[] OverriddenInteroperabilityIds = new ushort[] { (ushort)InteroperabilityId };
                    RCSession.OverriddenInteroperabilityIds = OverriddenInteroperabilityIds;
                }
                else
                {
                    Log.WriteError("ConnectToHostViaGateway Error getting Interoperability ID from License key");
                }
            }

            RCSession.ConnectToRecordingSessionViaGateway(protocol, gateway, port, sessionKey, username, password);
        }

        public void ConnectToRecordingSessionOnDisk(string recordingSessionPath)
        {
            lock (StateSync)
            {
                if (State != ConnectionState.NotConnected)
                {
                    throw new InvalidOperationException("WebRC's instance cannot be reused.");
                }
                State = ConnectionState.Connecting;
            }

            Log.WriteInfo("ConnectToRecordingSessionOnDisk(Path: {0})", recordingSessionPath);

            // The file path is kept in SessionKey. Untrusted certificates are passed as allowed
            // and the display name as null, because no gateway parameters exist for a file.
            IsPlayback = true;
            SessionKey = recordingSessionPath;
            SetupSession(true, null);

            RCSession.PlaybackStateChanged += SessionPlaybackStateChanged;
            RCSession.PlaybackProgress += SessionPlaybackProgress;
            RCSession.SeekComplete += SessionSeekComplete;

            RCSession.ConnectToRecordingSessionOnDisk(recordingSessionPath);
        }

        /// <summary>
        /// Builds a fresh RemoteControlApplication and ClipboardMessageServer and attaches the
        /// handlers shared by live and playback modes. The clipboard server starts with AutoStart
        /// and AutoShareClipboard turned off. This class calls its Connect itself in
        /// SessionConnectSucceeded, and calls EnableClipboard when input control allows it.
        /// </summary>
        private void SetupSession(bool allowUntrustedCertificate, string displayName)
        {
            RCSession = new RemoteControlApplication(new Proxy.Mono.Transport.Security.CryptoV6(new DiffieHellmanFactoryImpl(), null), AppSpecificProcessId);
            // Registers this object as the display the session renders into; the
            // PrxGraphicsDisplay methods further down are its entry points.
            RCSession.Display = this;
            RCSession.Session.AllowUntrustedCertificate = allowUntrustedCertificate;
            RCSession.ProgramName = ProgramName;
            RCSession.DisplayName = displayName;
            RCSession.EnduserClientAddr = EnduserClientAddr;
            RCSession.ConnectSucceeded += SessionConnectSucceeded;
            RCSession.ConnectFailed += SessionConnectionError;
            RCSession.Disconnected += SessionDisconnected;
            RCSession.GeneralFailureError += SessionGeneralFailureError;
            RCSession.ConnectionProgress += SessionConnectionProgress;
            RCSession.HostVersionAvailable += SessionHostVersionAvailable;

            ClipboardMsgServer = new Proxy.Mono.Transport.MsgServer.ClipboardMessageServer(AppSpecificProcessId);
            ClipboardMsgServer.AutoStart = false;
            ClipboardMsgServer.AutoShareClipboard = false;
            ClipboardMsgServer.ConnectSucceeded += ClipboardMsgServerConnectSucceeded;
            ClipboardMsgServer.Disconnected += ClipboardMsgServerDisconnected;
            ClipboardMsgServer.AllowUntrustedCertificate = allowUntrustedCertificate;
            ClipboardMsgServer.ProgramName = this.ProgramName;
            ClipboardMsgServer.DisplayName = displayName;
            ClipboardMsgServer.EnduserClientAddr = this.EnduserClientAddr;
        }

        /// <summary>
        /// Detaches every handler attached by SetupSession and by the connect method used, drops
        /// the session and clipboard server, and disposes the surface under the drawing lock so no
        /// encode or render is halfway through it. Each caller first moves the state to a
        /// non-operational value, so the public methods that check OperationalState stop before
        /// reaching the null surface.
        /// </summary>
        private void CleanSession()
        {
            Log.WriteInfo("CleanSession Called");

            if (RCSession != null)
            {
                RCSession.ConnectSucceeded -= SessionConnectSucceeded;
                RCSession.ConnectFailed -= SessionConnectionError;
                RCSession.Disconnected -= SessionDisconnected;
                RCSession.GeneralFailureError -= SessionGeneralFailureError;
                RCSession.ConnectionProgress -= SessionConnectionProgress;
                RCSession.HostVersionAvailable -= SessionHostVersionAvailable;
                // IsPlayback tells which mode-specific handler set the connect method attached.
                if (!IsPlayback)
                {
                    RCSession.InputControlChanged -= SessionInputControlChanged;
                    RCSession.ManagedVisualEffectsChanged -= SessionManagedVisualEffectsChanged;
                    RCSession.SuppressHostConsoleInputChanged -= SessionSuppressHostConsoleInputChanged;
                    RCSession.BlankHostScreenChanged -= SessionBlankHostScreenChanged;
                    RCSession.HostServiceFeaturesChanged -= SessionHostServiceFeaturesChanged;
                    RCSession.HostMessage -= SessionHostMessage;
                }
                else
                {
                    RCSession.PlaybackStateChanged -= SessionPlaybackStateChanged;
                    RCSession.PlaybackProgress -= SessionPlaybackProgress;
                    RCSession.SeekComplete -= SessionSeekComplete;
                }
                RCSession = null;
            }

            if (ClipboardMsgServer != null)
            {
                ClipboardMsgServer.ConnectSucceeded -= ClipboardMsgServerConnectSucceeded;
                ClipboardMsgServer.Disconnected -= ClipboardMsgServerDisconnected;
                ClipboardMsgServer = null;
            }

            lock (ScreenUpdatesSync)
            {
                if (RendererSurface != null)
                {
                    RendererSurface.Dispose();
                    RendererSurface = null;
                }
            }
        }

        /// <summary>
        /// An active connection is only asked to close: the state becomes Disconnecting, and
        /// cleanup is left to SessionDisconnected, which stays subscribed. If nothing was active,
        /// for example NotConnected or already Disconnected, resources are released at once.
        /// </summary>
        public void Close()
        {
            Log.WriteInfo("Close Called");

            bool wasConnected = false;
            lock (StateSync)
            {
                if (State == ConnectionState.Connecting || State == ConnectionState.WaitForPermission || State == ConnectionState.Connected)
                {
                    State = ConnectionState.Disconnecting;
                    wasConnected = true;
                }
            }

            if (wasConnected)
            {
                // The clipboard link is closed first. Its success handler is detached so that a
                // clipboard connect finishing now cannot mark the clipboard connected again.
                if (ClipboardMsgServer != null && HasClipboardConnection)
                {
                    ClipboardMsgServer.ConnectSucceeded -= ClipboardMsgServerConnectSucceeded;
                    ClipboardMsgServer.Disconnect();
                }

                if (RCSession != null)
                {
                    // Detaching ConnectSucceeded stops a connect that completes during closing
                    // from raising the public event. SessionConnectSucceeded would also reject it,
                    // because the state is now Disconnecting.
                    RCSession.ConnectSucceeded -= SessionConnectSucceeded;
                    RCSession.Close(false);
                }
            }
            else
            {
                CleanSession();
            }
        }

        /// <summary>
        /// Snapshot of the screen geometry handed to ScreenParametersChanged subscribers and to
        /// GetScreenParams callers. The public constructor clones the region and copies the monitor
        /// list, so later changes by SetDesktopClipRegion or SetTextMode do not reach an existing
        /// snapshot.
        /// </summary>
        public class ScreenParams
        {
            private ScreenParams()
            {
                ScreenSize = System.Drawing.Size.Empty;
            }

            public ScreenParams(System.Drawing.Size screenSize, Region screenRegion, System.Drawing.Rectangle screenRectangle, List<System.Drawing.Rectangle> monitors)
            {
                ScreenSize = screenSize;
                // Without a region, one is built from the screen rectangle, so a snapshot always
                // has a region.
                ScreenRegion = screenRegion != null ? screenRegion.Clone() : new Region(screenRectangle);
                ScreenRectangle = screenRectangle;
                Monitors = monitors != null ? new List<System.Drawing.Rectangle>(monitors) : new List<System.Drawing.Rectangle>();
            }

            /// <summary>
            /// Two snapshots whose sizes are both empty compare equal whatever else they hold; this
            /// is how Empty matches any snapshot that has no size yet. Otherwise equality needs the
            /// same screen rectangle and the same monitors in the same order.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as ScreenParams;

                if (other == null)
                    return false;

                if ((other.ScreenSize == System.Drawing.Size.Empty && ScreenSize == System.Drawing.Size.Empty))
                    return true;

                return other.ScreenRectangle == ScreenRectangle && other.Monitors.SequenceEqual(Monitors);
            }

            public override int GetHashCode()
            {
                return ScreenRectangle.GetHashCode();
            }

            public System.Drawing.Size ScreenSize { get; private set; }
            public Region ScreenRegion { get; private set; }
            public System.Drawing.Rectangle ScreenRectangle { get; private set; }
            public List<System.Drawing.Rectangle> Monitors { get; private set; }
            
            public static readonly ScreenParams Empty = new ScreenParams();
        }

        /// <summary>
        /// The copy is taken under the drawing lock, so size, region, rectangle and monitor list
        /// all come from the same geometry update.
        /// </summary>
        public ScreenParams GetScreenParams()
        {
            lock (ScreenUpdatesSync)
            {
                return new ScreenParams(ScreenSize, ScreenRegion, ScreenRectangle, Monitors);
            }
        }

        /// <summary>
        /// DoRefresh draws all queued updates onto the surface, drops the queue and calls
        /// ClientState.DoRefresh. GetEncodedUpdates sends the whole view as tiles whenever
        /// ClientState's diff reports Refresh. Nothing happens while disconnected or while
        /// rendering is disabled.
        /// </summary>
        public void RequestKeyFrame()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return;

                DoRefresh();
            }
        }

        /// <summary>
        /// Monitor numbers are 1-based indexes into Monitors, which SetDesktopClipRegion sorts left
        /// to right. 0 or any out-of-range number is passed on as 0 with an empty rectangle.
        /// Example: with monitors at left 0 and 1920, SetView(2) selects the one at 1920 and
        /// SetView(3) becomes 0.
        /// </summary>
        public void SetView(int monitor)
        {
            lock (ScreenUpdatesSync)
            {
                Rectangle currentViewRectangle = Rectangle.Empty;
                if (monitor > 0 && monitor <= Monitors.Count)
                    currentViewRectangle = Monitors[monitor - 1];
                else
                    monitor = 0;

                ClientState.SetView(monitor, currentViewRectangle);
            }
        }

        /// <summary>
        /// Result of one GetEncodedUpdates call: the encoded chunks, whether they form a key frame,
        /// and the monitor number and desktop rectangle they are relative to, so the client can
        /// place them.
        /// </summary>
        public class EncodedUpdates
        {
            public EncodedUpdates(List<byte[]> updates, bool keyFrame, int currentMonitor, System.Drawing.Rectangle currentRectangle)
            {
                this.Updates = updates;
                this.KeyFrame = keyFrame;
                this.CurrentMonitor = currentMonitor;
                this.CurrentRectangle = currentRectangle;
            }

            public List<byte[]> Updates { get; protected set; }
            public bool KeyFrame { get; protected set; }
            public int CurrentMonitor { get; protected set; }
            public System.Drawing.Rectangle CurrentRectangle { get; protected set; }
        }

        /// <summary>
        /// Returns null while disconnected, while rendering is disabled, or before the first
        /// complete screen. The view is the whole desktop rectangle, or ClientState's current
        /// monitor rectangle when the view is limited to one monitor. If the diff has Refresh set,
        /// the whole view is encoded as tiles; otherwise only changed rectangles and queued updates
        /// are. Everything runs under the drawing lock, so rendering and encoding see one surface
        /// state.
        /// </summary>
        public EncodedUpdates GetEncodedUpdates(IImageEncoder encoder)
        {
            List<byte[]> updates = null;
            bool isKeyFrame = false;
            int currentMonitor = 0;
            Rectangle currentViewRectangle = Rectangle.Empty;
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled || !GotScreenComplete)
                    return null;

                currentViewRectangle = ScreenRectangle;
                // currentMonitor stays 0 when the whole desktop is shown.
                if (!ClientState.ShowEntireDesktop)
                {
                    currentViewRectangle = ClientState.CurrentViewRectangle;
                    currentMonitor = ClientState.CurrentViewMonitor;
                }
                ClientState.ImageDiff diff = ClientState.GetImageDiff();
                if (diff.Refresh)
                {
                    // The view rectangle is passed both as the area and as the reference frame, so
                    // EncodeLargeBitmap tiles it from the view's own origin.
                    updates = EncodeLargeBitmap(currentViewRectangle, currentViewRectangle, encoder);
                    isKeyFrame = true;
                }
                else
                {
                    updates = GetEncodedDiffs(currentViewRectangle, diff, encoder);
                    isKeyFrame = false;
                }
            }

            return new EncodedUpdates(updates, isKeyFrame, currentMonitor, currentViewRectangle);
        }

        /// <summary>
        /// Requires that ScreenUpdatesSync lock is held by the caller.
        /// </summary>
        private List<byte[]> GetEncodedDiffs(System.Drawing.Rectangle viewRectangle,
                                             ClientState.ImageDiff diff,
                                             IImageEncoder encoder)
        {
            // Output comes in two groups. The rectangles listed in the diff come first, then each
            // still-queued update in arrival order. Anything that does not intersect the view is
            // dropped.
            List<byte[]> diffs = new List<byte[]>();

            if (diff.UpdatedRegionRectangles != null)
            {
                foreach (System.Drawing.Rectangle updatedRegionRectangle in diff.UpdatedRegionRectangles)
                {
                    var intersect = updatedRegionRectangle;
                    // Intersect on the copy clips it to the view; a zero width or height means the
                    // change lies outside the monitor being shown.
                    intersect.Intersect(viewRectangle);
                    if (intersect.Width != 0 && intersect.Height != 0)
                        diffs.Add(EncodeBitmap(intersect, viewRectangle, encoder));
                }
            }

            if (PendingUpdates != null)
            {
                while (PendingUpdates.Count != 0)
                {
                    var update = PendingUpdates.Dequeue();
                    // Each update is drawn onto the surface before encoding. updateRenderedImage
                    // is true so that a bitmap update keeps the drawn image for EncodeCachedImage
                    // to reuse.
                    RenderUpdate(update, updateRenderedImage: true);
                    if (update.UpdateType == PendingUpdateType.IMAGE_BMP || update.UpdateType == PendingUpdateType.IMAGE_JPEG)
                    {
                        var intersect = System.Drawing.Rectangle.Intersect(update.UpdateRect, viewRectangle);
                        if (intersect.Width != 0 && intersect.Height != 0)
                        {
                            // An image lying wholly inside the view is encoded from the update's
                            // own image; a partly visible one is cut from the surface at the
                            // clipped rectangle. Example: a 100x100 update at (1900,0) against a
                            // view starting at (1920,0) clips to 80x100 and takes the surface
                            // path.
                            if (intersect.Equals(update.UpdateRect))
                                diffs.Add(EncodeCachedImage(intersect, viewRectangle, update as IEncodingWebSurface, encoder));
                            else
                                diffs.Add(EncodeBitmap(intersect, viewRectangle, encoder));
                        }
                    }
                    else
                    {
                        var intersect = System.Drawing.Rectangle.Intersect(update.UpdateRect, viewRectangle);
                        if (intersect.Width != 0 && intersect.Height != 0)
                        {
                            // Updates that are not images are rectangle moves. A move is sent as a
                            // move command only when both its source and its destination lie
                            // wholly inside the view, because a source partly outside the view
                            // cannot be replayed from the view's pixels. Otherwise the visible
                            // part of the destination is sent as pixels.
                            var moveUpdate = update as PendingUpdateMoverect;
                            // The source rectangle has the destination's size, placed at
                            // FromPoint. Example: a move from (10,10) to a 50x20 rectangle at
                            // (100,200) has the source (10,10,50,20).
                            var moveRect = new System.Drawing.Rectangle(moveUpdate.FromPoint.X, moveUpdate.FromPoint.Y, moveUpdate.ToRect.Width, moveUpdate.ToRect.Height);
                            var moveIntersect = System.Drawing.Rectangle.Intersect(moveRect, viewRectangle);
                            if (intersect.Equals(moveUpdate.UpdateRect) && moveIntersect.Equals(moveRect))
                                diffs.Add(encoder.EncodeMoveRect(new System.Drawing.Point(moveUpdate.FromPoint.X, moveUpdate.FromPoint.Y), moveUpdate.UpdateRect, viewRectangle));
                            else
                                diffs.Add(EncodeBitmap(intersect, viewRectangle, encoder));
                        }
                    }
                }
            }

            return diffs;
        }

        /// <summary>
        /// Reads from the live renderer surface, so the pixels are whatever has been drawn up to
        /// now, not a snapshot of one update.
        /// </summary>
        public byte[] EncodeBitmap(System.Drawing.Rectangle rect, System.Drawing.Rectangle viewRectangle, IImageEncoder encoder)
        {
            return encoder.EncodeImage(rect, viewRectangle, RendererSurface);
        }

        /// <summary>
        /// Encodes an update's own rendered image instead of the surface, which GetEncodedDiffs
        /// uses only when the whole update lies inside the view.
        /// </summary>
        public byte[] EncodeCachedImage(System.Drawing.Rectangle rect,
                                        System.Drawing.Rectangle viewRectangle,
                                        IEncodingWebSurface img,
                                        IImageEncoder encoder)
        {
            return encoder.EncodeImage(rect, viewRectangle, img);
        }

        /// <summary>
        /// Splits an area into 400x300 tiles measured from the area's origin, then moves each tile
        /// by the view's location before encoding it from the surface. A leftover strip narrower
        /// than 130 pixels, or shorter than 100, is merged into the last column or row instead of
        /// becoming its own thin tile.
        /// </summary>
        public List<byte[]> EncodeLargeBitmap(System.Drawing.Rectangle rect, System.Drawing.Rectangle viewRectangle, IImageEncoder encoder)
        {
            List<byte[]> chunks = new List<byte[]>();
            int smallWidthPart = rect.Width % 400;
            int smallHeightPart = rect.Height % 300;
            bool lastColumnIsSmallLaterally = smallWidthPart < 130;
            bool lastRowIsSmallVertically = smallHeightPart < 100;
            // Example: width 1920 leaves 320, which is at least 130, so there are 4 full columns
            // plus a fifth of 320. Width 1250 leaves 50, so there are 3 columns and the last one
            // spans 450. Rows follow the same rule with 300 and 100.
            int columns = rect.Width / 400 + (smallWidthPart > 0 && !lastColumnIsSmallLaterally ? 1 : 0);
            int rows = rect.Height / 300 + (smallHeightPart > 0 && !lastRowIsSmallVertically ? 1 : 0);

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    int left = column * 400;
                    int top = row * 300;
                    // The last column or row gets the merged strip added. Clamping keeps every
                    // tile inside the area: for width 1920 the fifth column spans 1600 to 2000
                    // before the clamp and 1600 to 1920 after it.
                    int right = column == (columns - 1) && lastColumnIsSmallLaterally ? left + 400 + smallWidthPart : left + 400;
                    int bottom = row == (rows - 1) && lastRowIsSmallVertically ? top + 300 + smallHeightPart : top + 300;

                    right = Math.Min(right, rect.Width);
                    bottom = Math.Min(bottom, rect.Height);

                    var block = System.Drawing.Rectangle.FromLTRB(left, top, right, bottom);

                    // Tiles are computed relative to the area, so adding the view's location puts
                    // them in desktop coordinates.
                    block.Offset(viewRectangle.Location);
                    chunks.Add(EncodeBitmap(block, viewRectangle, encoder));
                }
            }
            return chunks;
        }

        /// <summary>
        /// Returns null while disconnected, while rendering is disabled, or before any MoveCursor.
        /// Otherwise it gives the cursor in view coordinates: unchanged when the whole desktop is
        /// shown, else minus the view's top-left. Example: cursor (2000,50) with the view at
        /// (1920,0) gives (80,50).
        /// </summary>
        public CursorPos? GetCursorPosition()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return null;

                if (CurrentCursorPos == null)
                    return null;

                if (ClientState.ShowEntireDesktop)
                    return CurrentCursorPos;

                int viewX = CurrentCursorPos.Value.X - ClientState.CurrentViewRectangle.Left;
                int viewY = CurrentCursorPos.Value.Y - ClientState.CurrentViewRectangle.Top;
                return new CursorPos(viewX, viewY, CurrentCursorPos.Value.FlagSameAsMaster);
            }
        }

        /// <summary>
        /// Returns null until a shape has been both selected by SetCurrentCursor and defined by
        /// DefineCursor. The two can arrive in either order, and the lookup succeeds once both have
        /// happened.
        /// </summary>
        public CursorCacheEntry GetCursorShape()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return null;

                if (CurrentCursorShape == null)
                    return null;

                if (!CursorCache.ContainsKey(CurrentCursorShape.Value))
                    return null;

                return CursorCache[CurrentCursorShape.Value];
            }
        }

        /// <summary>
        /// Reports false whenever the connection is not operational, whatever the session last said
        /// about input control.
        /// </summary>
        public bool HasInputControl()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return false;

                return RCSession != null ? RCSession.HasInputControl : false;
            }
        }

        /// <summary>
        /// Clipboard use needs both input control on the main session and an established clipboard
        /// connection.
        /// </summary>
        public bool HasClipboard()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return false;

                return RCSession != null ? RCSession.HasInputControl && HasClipboardConnection : false;
            }
        }

        /// <summary>
        /// Like the other host requests below, this returns silently unless the connection is
        /// operational and this viewer holds input control. The checks run under the lock, but the
        /// request is sent after the lock is released. true requests AllEffects and false
        /// NoEffects, without forcing.
        /// </summary>
        public void SetManageVisualEffects(bool manage)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl)
                    return;
            }

            RCSession.RequestDisableVisualEffects(
                (manage ? Proxy.Mono.Common.Host.VisualEffectsFlags.AllEffects : Proxy.Mono.Common.Host.VisualEffectsFlags.NoEffects),
                Force: false);
        }

        public void RequestSuppressHostConsoleInput(bool suppress)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl)
                    return;
            }

            RCSession.RequestSuppressHostConsoleInput(suppress);
        }

        public void RequestBlankHostScreen(bool blank)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl)
                    return;
            }

            RCSession.RequestBlankHostScreen(blank);
        }

        /// <summary>
        /// The request is skipped when input control is already held. The outcome arrives later
        /// through SessionInputControlChanged.
        /// </summary>
        public void TakeInputControl(bool Unconditional)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (RCSession.HasInputControl)
                    return;
            }

            RCSession.TakeInputControl(Unconditional);
        }

        public void ReleaseInputControl()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl)
                    return;
            }

            RCSession.ReleaseInputControl();
        }

        /// <summary>
        /// Pulls the host clipboard into ClipboardService, then reports the text with line endings
        /// reduced to \n, or an empty string when there is no text. ClipboardOperationFinished is
        /// raised before ClipboardGotString. Without a connection, input control or clipboard link,
        /// it returns without raising either event.
        /// </summary>
        public async Task GetClipboardString()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl || !HasClipboardConnection)
                    return;
            }

            await ClipboardMsgServer.GetClipboard(ClipboardService);

            string clipboardString = ClipboardService.CurrentContentString != null ?
                FormatMacLineEndings(ClipboardService.CurrentContentString) :
                "";

            var op = ClipboardOperationFinished;
            if (op != null)
                op.Invoke(this, EventArgs.Empty);

            var str = ClipboardGotString;
            if (str != null)
                str.Invoke(this, clipboardString);
        }

        public async Task SendClipboardString(string clipboardString)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl || !HasClipboardConnection)
                    return;
            }

            // The text is first reduced to single \n endings and then expanded to \r\n, so mixed
            // input comes out uniform. Example: "a\r\nb\rc" becomes "a\nb\nc" and then
            // "a\r\nb\r\nc".
            clipboardString = FormatWindowsLineEndings(FormatMacLineEndings(clipboardString));

            ClipboardService.SendClipboardString(clipboardString);

            await ClipboardMsgServer.PutClipboard(ClipboardService);

            var op = ClipboardOperationFinished;
            if (op != null)
                op.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends the stream as one clipboard file whose length is stream.Length, so the stream must
        /// support Length. All three timestamps are set to the moment of the call, and attributes
        /// is cast directly to FileAttributes.
        /// </summary>
        public async Task SendClipboardFile(System.IO.Stream stream, string filename, uint attributes)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl || !HasClipboardConnection)
                    return;
            }

            var info = new Proxy.Mono.Common.PrxClipboard.ClipboardFileInfo();
            info.Name = filename;
            info.Length = stream.Length;
            info.Attributes = (System.IO.FileAttributes)attributes;
            info.CreationTimeUtc = DateTime.Now;
            info.LastAccessTimeUtc = DateTime.Now;
            info.LastWriteTimeUtc = DateTime.Now;

            ClipboardService.SendClipboardFileByStream(info, stream);

            await ClipboardMsgServer.PutClipboard(ClipboardService);

            var op = ClipboardOperationFinished;
            if (op != null)
                op.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Order matters: \r\n and \n\r pairs are collapsed first so each pair becomes one \n
        /// rather than two; the remaining lone \r characters are converted after that. Example:
        /// "a\n\rb\rc" becomes "a\nb\nc".
        /// </summary>
        private string FormatMacLineEndings(string str)
        {
            return str.Replace("\r\n", "\n").Replace("\n\r", "\n").Replace("\r", "\n");
        }

        private string FormatWindowsLineEndings(string str)
        {
            // Normalizing first prevents an existing \r\n from turning into \r\r\n.
            return FormatMacLineEndings(str).Replace("\n", "\r\n");
        }

        public enum KeyboardEventType
        {
            Down,
            Up
        }

        /// <summary>
        /// Key events are sent only while input control is held. keyCode and scanCode are passed
        /// through unchanged, with 0 as the middle argument.
        /// </summary>
        public void OnKeyboardEvent(KeyboardEventType etype, byte keyCode, ushort scanCode)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl)
                    return;
            }

            switch (etype)
            {
                case KeyboardEventType.Down:
                    {
                        RCSession.Outbound.OnKeyDown(keyCode, 0, scanCode);
                        break;
                    }
                case KeyboardEventType.Up:
                    {
                        RCSession.Outbound.OnKeyUp(keyCode, 0, scanCode);
                        break;
                    }
            }
        }

        public enum MouseEventType
        {
            Move,
            Down,
            Up,
            DblClick,
            Wheel
        }

        public enum MouseButton
        {
            None,
            Left,
            Right,
            Middle
        }

        /// <summary>
        /// Coordinates arrive relative to the shown view and are shifted into desktop coordinates
        /// when a single monitor is shown, the inverse of GetCursorPosition. Example: x=100 on a
        /// view at (1920,0) is sent as 2020. flags is cast to MouseKeyState unchanged. Move and
        /// Wheel ignore ebutton, and MouseButton.None sends nothing for Down, Up and DblClick.
        /// </summary>
        public void OnMouseEvent(MouseEventType etype, MouseButton ebutton, int x, int y, int delta, int flags)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return;

                if (!RCSession.HasInputControl)
                    return;

                if (!ClientState.ShowEntireDesktop)
                {
                    x += ClientState.CurrentViewRectangle.Left;
                    y += ClientState.CurrentViewRectangle.Top;
                }
            }

            switch (etype)
            {
                case MouseEventType.Move:
                    RCSession.Outbound.OnMouseMove((MouseKeyState)flags, new Point(x, y));
                    break;
                case MouseEventType.Down:
                    switch (ebutton)
                    {
                        case MouseButton.Left:
                            RCSession.Outbound.OnLButtonDown((MouseKeyState)flags, new Point(x, y));
                            break;
                        case MouseButton.Right:
                            RCSession.Outbound.OnRButtonDown((MouseKeyState)flags, new Point(x, y));
                            break;
                        case MouseButton.Middle:
                            RCSession.Outbound.OnMButtonDown((MouseKeyState)flags, new Point(x, y));
                            break;
                    }
                    break;
                case MouseEventType.Up:
                    switch (ebutton)
                    {
                        case MouseButton.Left:
                            RCSession.Outbound.OnLButtonUp((MouseKeyState)flags, new Point(x, y));
                            break;
                        case MouseButton.Right:
                            RCSession.Outbound.OnRButtonUp((MouseKeyState)flags, new Point(x, y));
                            break;
                        case MouseButton.Middle:
                            RCSession.Outbound.OnMButtonUp((MouseKeyState)flags, new Point(x, y));
                            break;
                    }
                    break;
                case MouseEventType.DblClick:
                    switch (ebutton)
                    {
                        case MouseButton.Left:
                            RCSession.Outbound.OnLButtonDblClk((MouseKeyState)flags, new Point(x, y));
                            break;
                        case MouseButton.Right:
                            RCSession.Outbound.OnRButtonDblClk((MouseKeyState)flags, new Point(x, y));
                            break;
                        case MouseButton.Middle:
                            RCSession.Outbound.OnMButtonDblClk((MouseKeyState)flags, new Point(x, y));
                            break;
                    }
                    break;
                case MouseEventType.Wheel:
                    RCSession.Outbound.OnMouseWheel((MouseKeyState)flags, new Point(x, y), delta);
                    break;
            }
        }

        /// <summary>
        /// Returns 0 while not operational; otherwise it returns the session's recording length.
        /// </summary>
        public uint GetRecordingSessionLength()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState)
                    return 0; 
            }

            return RCSession.RecordingSessionLength;
        }

        /// <summary>
        /// This and the playback controls below are ignored while disconnected or while rendering
        /// is disabled; the session call itself is made outside the lock.
        /// </summary>
        public void Pause()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return;
            }

            RCSession.Pause();
        }

        public void Resume()
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return;
            }

            RCSession.Resume();
        }

        public void ChangePlaybackSpeed(double newSpeed)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return;
            }

            RCSession.ChangePlaybackSpeed(newSpeed);
        }

        /// <summary>
        /// Seek pauses playback before moving, whereas SeekWithoutPause moves without pausing
        /// first. Completion is reported through SeekComplete.
        /// </summary>
        public void Seek(double newPosition)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return;
            }

            RCSession.Pause();
            RCSession.Seek(newPosition);
        }

        public void SeekWithoutPause(double newPosition)
        {
            lock (ScreenUpdatesSync)
            {
                if (!OperationalState || RenderingDisabled)
                    return;
            }

            RCSession.Seek(newPosition);
        }

        /// <summary>
        /// StateSync guards State. ScreenUpdatesSync guards the surface, the pending queue,
        /// ClientState, cursor data and screen geometry. StateSync may be taken while
        /// ScreenUpdatesSync is held, as OperationalState does, but not the reverse.
        /// </summary>
        private object StateSync = new object();
        private object ScreenUpdatesSync = new object();
        /// <summary>
        /// Holds the selected view and the accumulated changes. Its diff decides in
        /// GetEncodedUpdates between a key frame and incremental updates.
        /// </summary>
        private ClientState ClientState = new ClientState();
        private AggregatedWebRendererSurface RendererSurface;
        private ConnectionParams CurrentConnectionParams { get; set; }

        public bool IsPlayback { get; private set; }
        public PlaybackState CurrentPlaybackState { get; private set; }
        public Guid? AppSpecificProcessId { get; private set; }
        public string ProgramName { get; private set; }
        public string DisplayName { get; private set; }
        public string EnduserClientAddr { get; private set; }
        public string HostKey { get; private set; }
        public string SessionKey { get; private set; }
        public bool ViewOnly { get; private set; }
        public ConnectionState State { get; private set; }
        public bool IsMac { get; private set; }
        /// <summary>
        /// HasClipboardConnection is set by the clipboard connect handler and cleared by its
        /// disconnect handler, both under ScreenUpdatesSync. ConnectingClipboard is true from the
        /// moment SessionConnectSucceeded starts the clipboard connection until one of those
        /// handlers runs.
        /// </summary>
        private bool HasClipboardConnection { get; set; }
        private bool ConnectingClipboard { get; set; }
        private RemoteControlApplication RCSession { get; set; }
        private Proxy.Mono.Transport.MsgServer.ClipboardMessageServer ClipboardMsgServer { get; set; }
        private Proxy.Mono.Common.PrxClipboard.ClipboardServicesForWindows ClipboardService { get; set; }

        /// <summary>
        /// Each host feature has a supported flag and an allowed flag.
        /// SessionHostServiceFeaturesChanged fills all six from one bit mask.
        /// </summary>
        public class HostServiceFeatures
        {
            public bool VisualeffectsSupported { get; set; }
            public bool VisualeffectsAllowed { get; set; }
            public bool SuppressinputSupported { get; set; }
            public bool SuppressinputAllowed { get; set; }
            public bool BlankscreenSupported { get; set; }
            public bool BlankscreenAllowed { get; set; }
        }

        public event EventHandler<EventErrorArgs> ConnectionError;
        public event EventHandler<EventErrorArgs> GeneralFailureError;
        public event EventHandler<EventErrorArgs> Disconnected;
        public event EventHandler ConnectSucceeded;
        public event EventHandler<ScreenParams> ScreenParametersChanged;
        public event EventHandler ImageUpdatesAvailable;
        public event EventHandler MoveCursorEvent;
        public event EventHandler<int> CursorShapeEvent;
        public event EventHandler<bool> InputControlChanged;
        public event EventHandler<bool> ClipboardStateChanged;
        public event EventHandler ClipboardOperationFinished;
        public event EventHandler<string> ClipboardGotString;
        public event EventHandler<bool> ManagedVisualEffectsChanged;
        public event EventHandler<bool> SuppressHostConsoleInputChanged;
        public event EventHandler<bool> BlankHostScreenChanged;
        public event EventHandler<HostServiceFeatures> HostServiceFeaturesChanged;

        /// <summary>
        /// Maps the session's playback enum onto the public one; any value not listed is reported
        /// as Stopped.
        /// </summary>
        private PlaybackState GetPlaybackState(PlaybackStateEnum playbackState)
        {
            switch (playbackState)
            {
            case PlaybackStateEnum.PlaybackStateNoConnection:
                    return PlaybackState.NoConnection;
            case PlaybackStateEnum.PlaybackStateStopped:
                    return PlaybackState.Stopped;
            case PlaybackStateEnum.PlaybackStatePlaying:
                    return PlaybackState.Playing;
            case PlaybackStateEnum.PlaybackStatePaused:
                    return PlaybackState.Paused;
            case PlaybackStateEnum.PlaybackStateSeeking:
                    return PlaybackState.Seeking;
            default:
                    return PlaybackState.Stopped;
            }
        }

        public event EventHandler<PlaybackState> PlaybackStateChanged;
        public event EventHandler<double> PlaybackSessionLength;
        public event EventHandler<double> PlaybackProgress;
        public event EventHandler SeekComplete;

        public class HostMessageEventArgs : EventArgs
        {
            public HostMessageEventArgs(bool AllowDisconnect, bool WaitForConnection, bool WaitForPermission)
            {
                this.AllowDisconnect = AllowDisconnect;
                this.WaitForConnection = WaitForConnection;
                this.WaitForPermission = WaitForPermission;
            }

            public bool AllowDisconnect { get; protected set; }
            public bool WaitForConnection { get; protected set; }
            public bool WaitForPermission { get; protected set; }
        }

        /// <summary>
        /// Success is accepted only from Connecting or WaitForPermission, so a late success after
        /// Close or after an error is ignored. The public event is raised before the clipboard
        /// connection starts. Only live sessions open one, reusing the stored parameters with
        /// ClipboardApp as the medium.
        /// </summary>
        private void SessionConnectSucceeded(object sender, RemoteControlApplication.ConnectedEventArgs e)
        {
            Log.WriteInfo("{0} HostKey: {1}", "SessionConnectSucceeded", HostKey);

            bool hasExpectedState = false;
            lock (StateSync)
            {
                if (State == ConnectionState.Connecting || State == ConnectionState.WaitForPermission)
                {
                    State = ConnectionState.Connected;
                    hasExpectedState = true;
                }
            }
            if (!hasExpectedState)
                return;

            if (ConnectSucceeded != null)
                ConnectSucceeded.Invoke(this, EventArgs.Empty);

            if (!IsPlayback)
            {
                // Marks the clipboard as connecting so SessionInputControlChanged does not enable
                // it before the clipboard server reports success.
                ConnectingClipboard = true;

                ClipboardMsgServer.Connect(CurrentConnectionParams.Protocol,
                                           CurrentConnectionParams.Port,
                                           "cCL",
                                           CurrentConnectionParams.Gateway,
                                           Proxy.Mono.Transport.PrxNetClient.Asf.ItemNameType.Proxyport,
                                           CurrentConnectionParams.HostKey,
                                           CurrentConnectionParams.Username,
                                           CurrentConnectionParams.Password,
                                           Proxy.Mono.Transport.PrxNetClient.Asf.MediumType.Runtime,
                                           Proxy.Mono.Transport.PrxNetClient.Asf.MediumType.ClipboardApp,
                                           4);
            }
        }

        private void SessionConnectionProgress(object sender, RemoteControlApplication.ConnectionProgressEventArgs e)
        {
            Log.WriteInfo("{0} Hostkey: {1}, Progress: {2}", "SessionConnectionProgress", HostKey, (int)e.Progress);
        }

        /// <summary>
        /// Sets ConnectError whatever the previous state was, releases the session, and then raises
        /// ConnectionError with the session's exception.
        /// </summary>
        private void SessionConnectionError(object sender, RemoteControlApplication.ErrorEventArgs e)
        {
            Log.WriteError("{0} HostKey: {1}, Error: {2}", "SessionConnectionError", HostKey, e.Exception);

            bool wasConnected = false;
            lock (StateSync)
            {
                State = ConnectionState.ConnectError;
                wasConnected = true;
            }

            if (wasConnected)
                CleanSession();
            if (ConnectionError != null)
                ConnectionError.Invoke(this, new EventErrorArgs(e.Exception));
        }

        /// <summary>
        /// Runs the cleanup that Close left pending. The state becomes Disconnected, the clipboard
        /// link is closed if it was up, resources are released, and Disconnected is raised with the
        /// session's error code. The state is set first so OperationalState is already false when
        /// the surface is disposed.
        /// </summary>
        private void SessionDisconnected(object sender, RemoteControlApplication.DisconnectedEventArgs e)
        {
            Log.WriteInfo("{0} HostKey: {1}, Error: {2}", "SessionDisconnected", HostKey, e.ErrorCode);

            lock (StateSync)
            {
                State = ConnectionState.Disconnected;
            }

            if (ClipboardMsgServer != null && HasClipboardConnection)
            {
                ClipboardMsgServer.ConnectSucceeded -= ClipboardMsgServerConnectSucceeded;
                ClipboardMsgServer.Disconnect();
            }

            CleanSession();

            if (Disconnected != null)
                Disconnected.Invoke(this, new EventErrorArgs(e.ErrorCode));
        }

        /// <summary>
        /// Forwarded without changing the state; unlike a connect error, it does not release the
        /// session here.
        /// </summary>
        private void SessionGeneralFailureError(object sender, RemoteControlApplication.ErrorEventArgs e)
        {
            Log.WriteError("{0} HostKey: {1}, Error: {2}", "SessionGeneralFailureError", HostKey, e.Exception);
            
            if (GeneralFailureError != null)
                GeneralFailureError.Invoke(this, new EventErrorArgs(e.Exception));
        }
        private void SessionHostVersionAvailable(object sender, RemoteControlApplication.HostVersionAvailableEventArgs e)
        {
            IsMac = e.Version.IsMac();
        }

        /// <summary>
        /// Ignored unless Connected. The clipboard is touched only when its connection is up and no
        /// longer connecting. It is then enabled exactly while this viewer holds input control, and
        /// ClipboardStateChanged reports the same value. InputControlChanged is raised whenever the
        /// state is Connected.
        /// </summary>
        private void SessionInputControlChanged(object sender, EventArgs e)
        {
            Log.WriteInfo("{0} Hostkey: {1}, HasInputControl: {2}", "SessionInputControlChanged", HostKey, RCSession.HasInputControl);

            lock (StateSync)
            {
                if (State != ConnectionState.Connected)
                    return;
            }

            bool clipboardEnabled = false;
            bool hasClipboardConnection = false;
            lock (ScreenUpdatesSync)
            {
                hasClipboardConnection = !ConnectingClipboard && HasClipboardConnection;
                clipboardEnabled = !ConnectingClipboard && HasClipboardConnection && RCSession.HasInputControl;
            }

            if (InputControlChanged != null)
                InputControlChanged.Invoke(this, RCSession.HasInputControl);
            if (hasClipboardConnection)
            {
                ClipboardMsgServer.EnableClipboard(clipboardEnabled);
                if (ClipboardStateChanged != null)
                    ClipboardStateChanged.Invoke(this, clipboardEnabled);
            }
        }

        /// <summary>
        /// Any flags other than NoEffects are reported as true, the same bool that
        /// SetManageVisualEffects takes.
        /// </summary>
        private void SessionManagedVisualEffectsChanged(object sender, RemoteControlApplication.ManagedVisualEffectsChangedEventArgs e)
        {
            Log.WriteInfo("{0} Hostkey: {1}, Flags: {2}", "SessionManagedVisualEffectsChanged", HostKey, e.Flags);

            if (ManagedVisualEffectsChanged != null)
                ManagedVisualEffectsChanged.Invoke(this, (e.Flags != Proxy.Mono.Common.Host.VisualEffectsFlags.NoEffects));
        }

        private void SessionSuppressHostConsoleInputChanged(object sender, RemoteControlApplication.SuppressHostConsoleInputChangedEventArgs e)
        {
            Log.WriteInfo("{0} Hostkey: {1}, Suppress: {2}", "SessionSuppressHostConsoleInputChanged", HostKey, e.Suppress);

            if (SuppressHostConsoleInputChanged != null)
                SuppressHostConsoleInputChanged.Invoke(this, e.Suppress);
        }

        private void SessionBlankHostScreenChanged(object sender, RemoteControlApplication.BlankHostScreenChangedEventArgs e)
        {
            Log.WriteInfo("{0} Hostkey: {1}, Blank: {2}", "SessionBlankHostScreenChanged", HostKey, e.Blank);

            if (BlankHostScreenChanged != null)
                BlankHostScreenChanged.Invoke(this, e.Blank);
        }

        /// <summary>
        /// Bits 0x1, 0x2 and 0x4 give the allowed flags, and 0x10000, 0x20000 and 0x40000 the
        /// matching supported flags. Example: a mask of 0x10001 yields visual effects supported and
        /// allowed, with input suppression and screen blanking all false.
        /// </summary>
        private void SessionHostServiceFeaturesChanged(object sender, RemoteControlApplication.HostServiceFeaturesChangedEventArgs e)
        {
            Log.WriteInfo("{0} Hostkey: {1}, Features: {2}", "SessionHostServiceFeaturesChanged", HostKey, e.ServiceFeatures);

            var features = new HostServiceFeatures()
            {
                VisualeffectsSupported = (e.ServiceFeatures & 0x10000u) != 0,
                VisualeffectsAllowed = (e.ServiceFeatures & 0x1u) != 0,
                SuppressinputSupported = (e.ServiceFeatures & 0x20000u) != 0,
                SuppressinputAllowed = (e.ServiceFeatures & 0x2u) != 0,
                BlankscreenSupported = (e.ServiceFeatures & 0x40000u) != 0,
                BlankscreenAllowed = (e.ServiceFeatures & 0x4u) != 0,
            };

            if (HostServiceFeaturesChanged != null)
                HostServiceFeaturesChanged.Invoke(this, features);
        }

        /// <summary>
        /// Only the WaitForPermission flag has an effect: it moves Connecting to WaitForPermission.
        /// OperationalState still counts that state as active, and SessionConnectSucceeded can
        /// still complete from it. The other fields are only logged.
        /// </summary>
        private void SessionHostMessage(object sender, RemoteControlApplication.HostMessageEventArgs e)
        {
            Log.WriteInfo("{0} AllowOk: {1}, e.AllowDisconnect: {2}, e.WaitForConnection: {3}, e.WaitForPermission: {4}, e.Message: {5}",
                "SessionHostMessage", e.AllowOk, e.AllowDisconnect, e.WaitForConnection, e.WaitForPermission, e.Message);

            if (e.WaitForPermission)
            {
                lock (StateSync)
                {
                    if (State == ConnectionState.Connecting)
                        State = ConnectionState.WaitForPermission;
                }
            }
        }

        /// <summary>
        /// Repeated reports of the same state are dropped. On entering Playing from any other
        /// state, the recording length is published first, so subscribers have it before
        /// PlaybackStateChanged says Playing.
        /// </summary>
        private void SessionPlaybackStateChanged(object sender, RemoteControlApplication.PlaybackStateChangeEventArgs e)
        {
            var playbackState = GetPlaybackState(e.PlaybackState);
            if (CurrentPlaybackState != playbackState)
            {
                if (CurrentPlaybackState != PlaybackState.Playing &&
                    playbackState == PlaybackState.Playing &&
                    PlaybackSessionLength != null)
                {
                    PlaybackSessionLength.Invoke(this, RCSession.RecordingSessionLength);
                }

                CurrentPlaybackState = playbackState;
                if (PlaybackStateChanged != null)
                    PlaybackStateChanged.Invoke(this, playbackState);
            }
        }

        private void SessionPlaybackProgress(object sender, RemoteControlApplication.PlaybackProgressEventArgs e)
        {
            if (PlaybackProgress != null)
                PlaybackProgress.Invoke(this, e.Position);
        }

        private void SessionSeekComplete(object sender, EventArgs e)
        {
            if (SeekComplete != null)
                SeekComplete.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the connecting flag and enables sharing at once if input control is already held;
        /// otherwise SessionInputControlChanged enables it later. ClipboardStateChanged reports
        /// whether sharing is now on.
        /// </summary>
        private void ClipboardMsgServerConnectSucceeded(object sender, Proxy.Mono.Transport.PrxNetClient.ConnectedEventArgs e)
        {
            bool clipboardEnabled = false;

            lock (ScreenUpdatesSync)
            {
                ConnectingClipboard = false;
                HasClipboardConnection = true;
                clipboardEnabled = RCSession.HasInputControl;
            }

            if (clipboardEnabled)
                ClipboardMsgServer.EnableClipboard(true);

            if (ClipboardStateChanged != null)
                ClipboardStateChanged.Invoke(this, clipboardEnabled);
        }

        /// <summary>
        /// The flags are cleared in every case. ClipboardStateChanged(false) is raised only while
        /// the main connection is still active, so teardown during Close or after disconnection
        /// stays quiet.
        /// </summary>
        private void ClipboardMsgServerDisconnected(object sender, Proxy.Mono.Transport.PrxNetClient.DisconnectedEventArgs e)
        {
            bool valid = false;

            lock (ScreenUpdatesSync)
            {
                ConnectingClipboard = false;
                HasClipboardConnection = false;
            }

            lock (StateSync)
            {
                valid = State == ConnectionState.Connecting || State == ConnectionState.WaitForPermission || State == ConnectionState.Connected;
            }

            if (valid)
            {
                if (ClipboardStateChanged != null)
                    ClipboardStateChanged.Invoke(this, false);
            }
        }

        /// <summary>
        /// A redefined id replaces its earlier entry; the entry is built before the lock is taken,
        /// so only the dictionary write is inside it. No event is raised, so a shape defined after
        /// SetCurrentCursor selected it is picked up at the next GetCursorShape call.
        /// </summary>
        public void DefineCursor(int nID, CURSORSHAPE16 CursorShape, bool IsAlphaBlended, int CursorVersion)
        {
            CursorCacheEntry entry = new CursorCacheEntry(nID, CursorShape, IsAlphaBlended, CursorVersion);
            lock (ScreenUpdatesSync)
            {
                CursorCache[nID] = entry;
            }
        }

        public void Render()
        {
        }

        /// <summary>
        /// While rendering is disabled, image, cursor and screen-parameter notifications are
        /// suppressed, and GetEncodedUpdates returns null.
        /// </summary>
        public void DisableRender()
        {
            lock (ScreenUpdatesSync)
            {
                RenderingDisabled = true;
            }
        }

        /// <summary>
        /// Re-announces the cursor position and shape, plus any screen-parameter change held back
        /// while rendering was disabled. Image-update notifications missed in that time are not
        /// replayed.
        /// </summary>
        public void EnableRender()
        {
            bool sendScreenParams = false;

            lock (ScreenUpdatesSync)
            {
                RenderingDisabled = false;
                if (RememberToSendScreenParams)
                {
                    sendScreenParams = true;
                    RememberToSendScreenParams = false;
                }
            }

            NotifyMoveCursorEvent();
            NotifyCursorShapeEvent();
            if (sendScreenParams)
                NotifyScreenParametersChanged();
        }

        /// <summary>
        /// GotScreenComplete is reached once per graphics mode, because SetGraphicsMode clears it
        /// again.
        /// </summary>
        public void ScreenComplete()
        {
            bool firstComplete;
            lock (ScreenUpdatesSync)
            {
                firstComplete = !GotScreenComplete;
                GotScreenComplete = true;
            }

            // The updates announced before the first complete screen could not be encoded yet.
            if (firstComplete)
                NotifyImageUpdatesAvailable();
        }

        /// <summary>
        /// Bytes per pixel map to formats: 2 to 565, 3 to 888 and 4 to ARGB. Any other depth
        /// throws.
        /// </summary>
        public BitmapFormatEnum GetBitmapFormat(int BytesPerPixel)
        {
            switch (BytesPerPixel)
            {
                case 2:
                    return BitmapFormatEnum.BitmapFormat565;
                case 3:
                    return BitmapFormatEnum.BitmapFormat888;
                case 4:
                    return BitmapFormatEnum.BitmapFormatARGB;
                default:
                    throw new ArgumentOutOfRangeException("BytesPerPixel will should be one of: 2 - 16bit, 3 - 24bit, 4 - 32bit");
            }
        }

        /// <summary>
        /// Positions are stored in desktop coordinates and converted to view coordinates only when
        /// GetCursorPosition is called.
        /// </summary>
        public void MoveCursor(int X, int Y, bool FlagSameAsMaster)
        {
            lock (ScreenUpdatesSync)
            {
                CurrentCursorPos = new CursorPos(X, Y, FlagSameAsMaster);
            }

            NotifyMoveCursorEvent();
        }

        public void SetCurrentCursor(int ShapeID)
        {
            lock (ScreenUpdatesSync)
            {
                CurrentCursorShape = ShapeID;
            }

            NotifyCursorShapeEvent();
        }

        /// <summary>
        /// Rebuilds the screen geometry. The bounds become ScreenRectangle, and each clip rectangle
        /// is added to ScreenRegion and becomes a monitor. It also applies a pending
        /// SetGraphicsMode, which only records its parameters, so the surface resize and the
        /// ClientState reset take effect here with the new bounds.
        /// </summary>
        public void SetDesktopClipRegion(RECT ScreenBoundsRectangle, List<RECT> ClipRegionRectangles)
        {
            lock (ScreenUpdatesSync)
            {
                if (Monitors == null)
                    Monitors = new List<System.Drawing.Rectangle>();
                else
                    Monitors.Clear();

                ScreenRectangle = new System.Drawing.Rectangle(
                    ScreenBoundsRectangle.Left,
                    ScreenBoundsRectangle.Top,
                    ScreenBoundsRectangle.Width,
                    ScreenBoundsRectangle.Height);

                ScreenRegion = new Region();
                foreach (RECT r in ClipRegionRectangles)
                {
                    var rect = new System.Drawing.Rectangle(r.Left, r.Top, r.Width, r.Height);
                    ScreenRegion.Union(rect);
                    Monitors.Add(rect);
                }

                // Sorting by left edge makes monitor numbers run left to right. Example: clip
                // rectangles at left 1920 and 0 become monitor 1 at 0 and monitor 2 at 1920.
                if (Monitors.Count > 0)
                    Monitors = Monitors.OrderBy(m => m.Left).ToList();

                // DoReset drops queued updates without drawing them onto the resized surface, and
                // GotScreenComplete is already false from SetGraphicsMode.
                if (SetGraphicsModeWasCalled)
                {
                    SetGraphicsModeWasCalled = false;
                    ScreenSize = new Size(SetGraphicsModeParams.Width,
                                          SetGraphicsModeParams.Height);
                    RendererSurface.SetGraphicsMode(SetGraphicsModeParams.Width,
                                                    SetGraphicsModeParams.Height,
                                                    SetGraphicsModeParams.BytesPerPixel);
                    ClientState.SetGraphicsMode(ScreenRectangle);
                    DoReset();
                }

                // With a single monitor, a single-monitor view falls back to monitor 0 with an
                // empty rectangle. If the selected monitor no longer exists the last one is
                // chosen; otherwise the same number is kept with its new rectangle. Example:
                // monitor 3 selected with two monitors left selects monitor 2.
                if (!ClientState.ShowEntireDesktop)
                {
                    if (Monitors.Count == 1)
                        ClientState.SetView(0, Rectangle.Empty);
                    else if (ClientState.CurrentViewMonitor > Monitors.Count)
                        ClientState.SetView(Monitors.Count, Monitors[Monitors.Count - 1]);
                    else
                        ClientState.SetView(ClientState.CurrentViewMonitor, Monitors[ClientState.CurrentViewMonitor - 1]);
                }
            }

            NotifyScreenParametersChanged();
        }

        /// <summary>
        /// Image updates are queued rather than drawn at once. They are drawn when GetEncodedDiffs
        /// drains the queue, when the queue overflows, or when a refresh flushes it.
        /// </summary>
        public void SetDisplayBitmap(byte[] RawImageData, RECT Rect, BitmapFormatEnum BitmapFormat)
        {
            QueuePendingUpdate(new PendingUpdateBMP(RawImageData, Rect, BitmapFormat));
            NotifyImageUpdatesAvailable();
        }

        public void SetDisplayJPEG(byte[] JPEGImageData, RECT Rect)
        {
            this.QueuePendingUpdate(new PendingUpdateJpeg(JPEGImageData, Rect));
            this.NotifyImageUpdatesAvailable();
        }

        public void SetCaretPosition(RECT caretRect)
        {
        }

        /// <summary>
        /// Moves go through the same queue as images, so they are applied in the order the session
        /// sent them.
        /// </summary>
        public void MoveRect(POINT from, RECT to)
        {
            QueuePendingUpdate(new PendingUpdateMoverect(from, to));
            NotifyImageUpdatesAvailable();
        }

        private Queue<PendingUpdate> PendingUpdates { get; set; }

        private void QueuePendingUpdate(PendingUpdate update)
        {
            lock (ScreenUpdatesSync)
            {
                // While ClientState reports a pending refresh, the next encode sends the whole
                // view from the surface anyway, so the update is drawn at once and not queued.
                if (ClientState.Refresh)
                {
                    RenderUpdate(update, updateRenderedImage: false);
                    return;
                }

                if (PendingUpdates == null)
                    PendingUpdates = new Queue<PendingUpdate>();

                // When 20 updates are waiting, the oldest is drawn first, which keeps the drawing
                // order. Its rectangle is then added to ClientState so the change still goes out
                // later as a plain pixel area.
                if (PendingUpdates.Count >= MaxLenghtOfRecentUpdates)
                {
                    var staleUpdate = PendingUpdates.Dequeue();
                    RenderUpdate(staleUpdate, updateRenderedImage: false);
                    ClientState.AddRectangle(staleUpdate.UpdateRect);
                }

                PendingUpdates.Enqueue(update);
            }
        }

        /// <summary>
        /// Requires that ScreenUpdatesSync lock is held by the caller.
        /// </summary>
        private void RenderAllPendingUpdates()
        {
            // Draws in queue order without keeping rendered bitmaps, since the caller drops the
            // queue afterwards and nothing encodes these updates one by one.
            if (PendingUpdates == null)
                return;

            while (PendingUpdates.Count != 0)
            {
                var update = PendingUpdates.Dequeue();
                RenderUpdate(update, updateRenderedImage: false);
            }
        }

        /// <summary>
        /// Requires that ScreenUpdatesSync lock is held by the caller.
        /// </summary>
        private void RenderUpdate(PendingUpdate update, bool updateRenderedImage)
        {
            // JPEGs are drawn at their rectangle's top-left corner, and bitmaps into their
            // rectangle in the pixel format for their depth. Moves copy a source rectangle, sized
            // like the destination and placed at FromPoint, to the destination. Only bitmap
            // updates can keep the drawn image, and only when updateRenderedImage is true.
            if (update.UpdateType == PendingUpdateType.IMAGE_JPEG)
            {
                var jpegUpdate = update as PendingUpdateJpeg;
                RendererSurface.DrawJpeg(new System.Drawing.Point(jpegUpdate.ImageRect.Left, jpegUpdate.ImageRect.Top), jpegUpdate.ImageData);
            }
            else if (update.UpdateType == PendingUpdateType.IMAGE_BMP)
            {
                var bmpUpdate = update as PendingUpdateBMP;
                PixelFormat pixelFormat;
                switch (bmpUpdate.BitmapFormat)
                {
                    case BitmapFormatEnum.BitmapFormat565:
                        pixelFormat = PixelFormat.Format16bppRgb565;
                        break;
                    case BitmapFormatEnum.BitmapFormat888:
                        pixelFormat = PixelFormat.Format24bppRgb;
                        break;
                    case BitmapFormatEnum.BitmapFormatARGB:
                        // ARGB data is drawn as Format32bppRgb, which treats the fourth byte as
                        // unused, so alpha is ignored.
                        pixelFormat = PixelFormat.Format32bppRgb;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Unsupported Bytes Per Pixel");
                }

                var updateImageRect = new System.Drawing.Rectangle(bmpUpdate.ImageRect.Left, bmpUpdate.ImageRect.Top, bmpUpdate.ImageRect.Width, bmpUpdate.ImageRect.Height);
                var image = RendererSurface.DrawBitmap(updateImageRect, bmpUpdate.ImageData, pixelFormat);
                if (updateRenderedImage)
                    bmpUpdate.Bitmap = image;
            }
            else
            {
                var moveUpdate = update as PendingUpdateMoverect;

                var oldRect = new System.Drawing.Rectangle(moveUpdate.FromPoint.X, moveUpdate.FromPoint.Y, moveUpdate.ToRect.Width, moveUpdate.ToRect.Height);
                var newRect = new System.Drawing.Rectangle(
                     moveUpdate.ToRect.Left, moveUpdate.ToRect.Top, moveUpdate.ToRect.Width, moveUpdate.ToRect.Height);

                RendererSurface.MoveRect(oldRect, newRect);
            }
        }

        /// <summary>
        /// Draws queued updates onto the surface before dropping the queue, so the surface is
        /// current for the full-view encode. DoReset below drops them without drawing.
        /// </summary>
        private void DoRefresh()
        {
            ClientState.DoRefresh();
            if (PendingUpdates != null)
            {
                RenderAllPendingUpdates();
                PendingUpdates.Clear();
                PendingUpdates = null;
            }
        }

        private void DoReset()
        {
            ClientState.DoRefresh();
            if (PendingUpdates != null)
            {
                PendingUpdates.Clear();
                PendingUpdates = null;
            }
        }

        private struct GraphicsModeParams
        {
            public int Width;
            public int Height;
            public int BytesPerPixel;
        }

        /// <summary>
        /// Validates and records the mode only; SetDesktopClipRegion resizes the surface later.
        /// Clearing GotScreenComplete holds back encoding until the next ScreenComplete.
        /// </summary>
        public void SetGraphicsMode(int Width, int Height, int BytesPerPixel)
        {
            Log.WriteInfo("SetGraphicsMode {0}x{1}", Width, Height);

            if (Width < 1 || Height < 1)
                throw new ArgumentOutOfRangeException("Screen dimensions cannot be less than 1.");

            lock (ScreenUpdatesSync)
            {
                SetGraphicsModeWasCalled = true;
                GotScreenComplete = false;
                SetGraphicsModeParams = new GraphicsModeParams() { Width = Width,
                                                                   Height = Height,
                                                                   BytesPerPixel = BytesPerPixel };
                InTextMode = false;
            }
        }

        private bool SetGraphicsModeWasCalled;
        private GraphicsModeParams SetGraphicsModeParams;

        /// <summary>
        /// Unlike graphics mode, text mode takes effect at once. It cancels any pending graphics
        /// mode, measures the font, sizes the surface to the character grid plus padding, and makes
        /// the whole screen the only monitor. Example: 80 columns and 25 rows with 7x16 cells give
        /// 7*80+8 = 568 by 16*25 = 400 pixels.
        /// </summary>
        public void SetTextMode(int Rows, int Columns)
        {
            Log.WriteInfo("SetTextMode {0}x{1}", Columns, Rows);

            lock (ScreenUpdatesSync)
            {
                SetGraphicsModeWasCalled = false;
                InTextMode = true;
                TextModeSize = new System.Drawing.Size(Columns, Rows);
                float textFontSize = 10.666667f;
                TextFont = new System.Drawing.Font("Consolas", textFontSize, FontStyle.Bold);
                // Sets TextCharSize and TextChargap, which the size below and SetTextScreenData
                // both depend on, so it must run before them.
                CalculateFontExtents(TextFont);
                ScreenSize = new System.Drawing.Size(
                    ((int)Math.Ceiling(TextCharSize.Width * (TextModeSize.Width))) + TextPadding * 2,
                    (int)Math.Ceiling(TextCharSize.Height * (TextModeSize.Height)));
                RendererSurface.SetTextMode(ScreenSize.Width, ScreenSize.Height, 4);
                ScreenRectangle = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), ScreenSize);
                ScreenRegion = new Region(ScreenRectangle);

                if (Monitors == null)
                    Monitors = new List<System.Drawing.Rectangle>();
                else
                    Monitors.Clear();
                Monitors.Add(ScreenRectangle);

                ClientState.SetTextMode(ScreenRectangle);
                DoReset();
            }

            NotifyScreenParametersChanged();
        }

        /// <summary>
        /// Repaints the entire text screen. It clears the screen to black, fills each cell's
        /// background and draws its character, then marks the whole screen rectangle as changed.
        /// ScreenData is read row by row, so it must hold at least rows times columns cells.
        /// </summary>
        public void SetTextScreenData(CHARATTR[] ScreenData)
        {
            System.Drawing.Color[] Colours = new System.Drawing.Color[]{
                System.Drawing.Color.FromArgb(0,0,0), // 0
                System.Drawing.Color.FromArgb(0,0,170),
                System.Drawing.Color.FromArgb(0,170,0),
                System.Drawing.Color.FromArgb(0,170,170),
                System.Drawing.Color.FromArgb(170,0,0),
                System.Drawing.Color.FromArgb(170,0,170),
                System.Drawing.Color.FromArgb(170,170,0),
                System.Drawing.Color.FromArgb(170,170,170),
                System.Drawing.Color.FromArgb(85,85,85),
                System.Drawing.Color.FromArgb(0,0,255),
                System.Drawing.Color.FromArgb(0,255,0),
                System.Drawing.Color.FromArgb(0,255,255),
                System.Drawing.Color.FromArgb(255,0,0),
                System.Drawing.Color.FromArgb(255,0,255),
                System.Drawing.Color.FromArgb(255,255,0), // 0x0E
                System.Drawing.Color.FromArgb(255,255,255)
            };

            lock (ScreenUpdatesSync)
            {
                var surface = RendererSurface;
                surface.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Black), 0, 0, ScreenSize.Width, ScreenSize.Height);

                for (int row = 0; row < TextModeSize.Height; row++)
                {
                    for (int col = 0; col < TextModeSize.Width; col++)
                    {
                        // The cell index is row * columns + col; with 80 columns, row 2 column 5
                        // is cell 165. Each cell's x position starts after the left padding and
                        // advances by the character width plus the gap.
                        CHARATTR c = ScreenData[row * TextModeSize.Width + col];
                        var point = new System.Drawing.PointF(TextPadding + (col * (TextCharSize.Width + TextChargap)), row * TextCharSize.Height);
                        // The high four bits of attr pick the background colour from the 16-entry
                        // table, and the low four bits pick the foreground.
                        using (var backgroundBrush = new System.Drawing.SolidBrush(Colours[(c.attr >> 4) & 0x0f]))
                        {
                            RendererSurface.FillRectangle(backgroundBrush, point.X, point.Y, TextCharSize.Width, TextCharSize.Height);
                        }
                        using (var foregroundBrush = new System.Drawing.SolidBrush(Colours[c.attr & 0x0f]))
                        {
                            RendererSurface.DrawString(Encoding.ASCII.GetString(new byte[] { c.ch, 0 }), TextFont, foregroundBrush, point, StringFormat.GenericTypographic);
                        }
                    }
                }

                // The whole screen is marked changed rather than single cells, since every cell
                // was redrawn.
                ClientState.AddRectangle(ScreenRectangle);
            }

            NotifyImageUpdatesAvailable();
        }

        private System.Drawing.Size ScreenSize { get; set; }
        private System.Drawing.Region ScreenRegion { get; set; }
        private System.Drawing.Rectangle ScreenRectangle { get; set; }
        private List<System.Drawing.Rectangle> Monitors { get; set; }
        /// <summary>
        /// Active means Connecting, WaitForPermission or Connected. The property takes StateSync,
        /// so it may be read while ScreenUpdatesSync is held.
        /// </summary>
        public bool OperationalState { get { lock (StateSync) { return State == ConnectionState.Connecting || State == ConnectionState.WaitForPermission || State == ConnectionState.Connected; } } }
        private System.Drawing.Size TextModeSize { get; set; }
        private System.Drawing.Font TextFont { get; set; }
        private System.Drawing.SizeF TextCharSize { get; set; }
        private float TextChargap { get; set; }

        private CursorPos? CurrentCursorPos { get; set; }
        private int? CurrentCursorShape { get; set; }
        private Dictionary<int, CursorCacheEntry> CursorCache { get; set; }

        private bool InTextMode { get; set; }

        private bool GotScreenComplete { get; set; }
        private bool RenderingDisabled { get; set; }
        private bool RememberToSendScreenParams { get; set; }

        /// <summary>
        /// When rendering is disabled, the change is remembered and sent by EnableRender instead of
        /// being lost. The snapshot is built under the lock and the event raised outside it;
        /// copying the handler first means a subscriber removed in between does not lead to a call
        /// on a null delegate.
        /// </summary>
        private void NotifyScreenParametersChanged()
        {
            ScreenParams prms = null;
            lock (ScreenUpdatesSync)
            {
                if (RenderingDisabled)
                {
                    RememberToSendScreenParams = true;
                    return;
                }

                prms = new ScreenParams(ScreenSize, ScreenRegion, ScreenRectangle, Monitors);
            }

            var handler = ScreenParametersChanged;
            if (handler != null)
                handler(this, prms);
        }

        private void NotifyImageUpdatesAvailable()
        {
            lock (ScreenUpdatesSync)
            {
                if (RenderingDisabled)
                    return;
            }

            var handler = ImageUpdatesAvailable;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// No event is raised before the first MoveCursor; subscribers read the position back
        /// through GetCursorPosition.
        /// </summary>
        private void NotifyMoveCursorEvent()
        {
            lock (ScreenUpdatesSync)
            {
                if (RenderingDisabled || CurrentCursorPos == null)
                    return;
            }

            var handler = MoveCursorEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The shape id is captured under the lock, so the event carries the value that was current
        /// when it was read.
        /// </summary>
        private void NotifyCursorShapeEvent()
        {
            int shapeNumber;

            lock (ScreenUpdatesSync)
            {
                if (RenderingDisabled || CurrentCursorShape == null)
                    return;

                shapeNumber = CurrentCursorShape.Value;
            }

            var handler = CursorShapeEvent;
            if (handler != null)
                handler(this, shapeNumber);
        }

        private Matrix IdentityMatrix { get; set; }

        /// <summary>
        /// If a string measures n cell widths plus a fixed extra, then half the difference between
        /// "AAA" and "A" is one cell width, and half of what "A" has beyond a cell is the gap on
        /// each side. Example: "A" 10 wide and "AAA" 24 wide give a cell width of 7 and a gap of
        /// 1.5.
        /// </summary>
        private void CalculateFontExtents(System.Drawing.Font font)
        {
            // HFONTs and gdi32 are Windows only: elsewhere GDI+ measures the same extents.
            if (!OperatingSystem.IsWindows())
            {
                using (Bitmap measureBmp = new Bitmap(1, 1))
                using (System.Drawing.Graphics measure = System.Drawing.Graphics.FromImage(measureBmp))
                {
                    SizeF one = measure.MeasureString("A", font, PointF.Empty, StringFormat.GenericTypographic);
                    SizeF three = measure.MeasureString("AAA", font, PointF.Empty, StringFormat.GenericTypographic);
                    TextCharSize = new SizeF((three.Width - one.Width) / 2.0f, one.Height);
                    TextChargap = (one.Width - TextCharSize.Width) / 2.0f;
                }
                return;
            }
            // On Windows the font is selected into a GDI device context and measured with
            // GetTextExtentPoint32. The HFONT from ToHfont is deleted only after the Graphics that
            // lent the device context has released it and been disposed.
            IntPtr hFont = font.ToHfont();
            using (Bitmap testBmp = new Bitmap(100, 100))
            {
                using (System.Drawing.Graphics test = System.Drawing.Graphics.FromImage(testBmp))
                {
                    IntPtr memdc = test.GetHdc();
                    GDI.SelectObject(memdc, hFont);
                    GDI.SIZE sz2;
                    GDI.GetTextExtentPoint32(memdc, "A", 1, out sz2);
                    GDI.SIZE sz3;
                    GDI.GetTextExtentPoint32(memdc, "AAA", 3, out sz3);
                    TextCharSize = new SizeF((sz3.width - sz2.width) / 2.0f, sz2.height);
                    TextChargap = (sz2.width - TextCharSize.Width) / 2.0f;
                    test.ReleaseHdc(memdc);
                }
            }
            GDI.DeleteObject(hFont);
        }

        private Proxy.Mono.Utility.PrxLog.InstanceLogger instanceLogger = null;

        /// <summary>
        /// Created on first use, so every log line from this instance goes through one
        /// InstanceLogger tied to it.
        /// </summary>
        private Proxy.Mono.Utility.PrxLog.InstanceLogger Log
        {
            get
            {
                if (instanceLogger == null)
                    instanceLogger = new Proxy.Mono.Utility.PrxLog.InstanceLogger(Debug.Log, this);

                return instanceLogger;
            }
        }
    }
}
