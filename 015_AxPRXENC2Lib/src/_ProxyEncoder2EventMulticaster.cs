/*
 * Handler delegate types for the seven encoder events, one for each args class; AxProxyEncoder2
 * stores and combines them in its event fields.
 */
namespace AxPRXENC2Lib
{
    /// <summary>
    /// Each takes a sender plus its own args class. The args classes do not derive from EventArgs,
    /// so a general EventHandler method cannot subscribe directly.
    /// </summary>
    public delegate void _ProxyEncoder2Events_onConnectAudioSuccessEventHandler(object sender, _ProxyEncoder2Events_onConnectAudioSuccessEvent e);

    public delegate void _ProxyEncoder2Events_onConnectProgressEventHandler(object sender, _ProxyEncoder2Events_onConnectProgressEvent e);

    public delegate void _ProxyEncoder2Events_onConnectVideoSuccessEventHandler(object sender, _ProxyEncoder2Events_onConnectVideoSuccessEvent e);

    public delegate void _ProxyEncoder2Events_onEncodeCompleteEventHandler(object sender, _ProxyEncoder2Events_onEncodeCompleteEvent e);

    public delegate void _ProxyEncoder2Events_onEncodeErrorEventHandler(object sender, _ProxyEncoder2Events_onEncodeErrorEvent e);

    public delegate void _ProxyEncoder2Events_onEncodeProgressEventHandler(object sender, _ProxyEncoder2Events_onEncodeProgressEvent e);

    public delegate void _ProxyEncoder2Events_onEncodeStartEventHandler(object sender, _ProxyEncoder2Events_onEncodeStartEvent e);
}
