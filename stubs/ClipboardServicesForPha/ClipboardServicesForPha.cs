// Stand-in for ClipboardServicesForPha, the Mac agent's clipboard over AppKit's NSPasteboard,
// which these machines lack (the AppKit files stay out of the build). It keeps the pasteboard in
// memory: Copy is the local user's copy (raising ContentsChanged while events are enabled), Paste
// the local user's paste, which first renders a format that was only announced through Renderer,
// as the pasteboard's data provider does.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Common.PrxClipboard
{
    public class ClipboardServicesForPha : ClipboardServices
    {
        private ProxyDataObject contents_ = new PasteboardDataObject();
        private bool enabled_;

        public event OnContentsChanged ContentsChanged;

        /// <summary>
        /// Renders an announced format from the remote side (the agent's PhClaHostedService.RenderData).
        /// </summary>
        public Func<FormatEtc, Task<int>> Renderer { get; set; }

        public void EnableContentsChangedEvents(bool enable)
        {
            enabled_ = enable;
        }

        public void SignalReverseConnection(string reference)
        {
        }

        public ProxyDataObject CreateDataObject()
        {
            return new PasteboardDataObject();
        }

        public Task<ProxyDataObject> CaptureLocalClipboard()
        {
            return Task.FromResult(contents_);
        }

        public Task<int> DelayRenderDataObject(ProxyDataObject dobj)
        {
            contents_ = dobj;
            return Task.FromResult(0);
        }

        public int StopClipboard()
        {
            enabled_ = false;
            return 0;
        }

        public void Copy(string format, byte[] data)
        {
            var dobj = new PasteboardDataObject();
            var fmt = new FormatEtc((ushort)dobj.RegisterFormat(format), format, -1, false, Tymed.TYMED_HGLOBAL, (int)Dvaspect.DVASPECT_CONTENT);
            dobj.DelayRenderData(fmt);
            dobj.CacheData(fmt, data);
            contents_ = dobj;
            if (enabled_)
                ContentsChanged?.Invoke();
        }

        public async Task<byte[]> Paste(string format)
        {
            FormatEtc fmt;
            contents_.BeginEnumFormats();
            while (contents_.EnumNext(out fmt) && fmt.name_ != format)
            {
            }
            if (fmt == null)
                return null;
            if (fmt.data_ == null && Renderer != null)
                await Renderer(fmt);
            return fmt.data_;
        }
    }

    /// <summary>
    /// Pasteboard contents; formats are the pasteboard's type names, numbered as registered.
    /// </summary>
    class PasteboardDataObject : ProxyDataObject
    {
        private static readonly List<string> names = new List<string>();
        private InstanceLogger log_;
        private byte[] enumData_;

        public override uint RegisterFormat(string formatName)
        {
            lock (names)
            {
                if (!names.Contains(formatName))
                    names.Add(formatName);
                return (uint)(0xC000 + names.IndexOf(formatName));
            }
        }

        public override uint FormatFromName(string format)
        {
            return RegisterFormat(format);
        }

        public override string FormatName(uint format)
        {
            lock (names)
                return format >= 0xC000 && format - 0xC000 < names.Count ? names[(int)(format - 0xC000)] : null;
        }

        public override byte[] DataFromObject(uint format, object obj)
        {
            return obj as byte[] ?? Encoding.UTF8.GetBytes(obj?.ToString() ?? "");
        }

        public override object FormatValue(FormatEtc fmtetc)
        {
            return fmtetc.data_;
        }

        public override int BeginEnumData(FormatEtc fmtetc)
        {
            enumData_ = fmtetc.data_;
            return enumData_ == null ? 0 : 1;
        }

        public override byte[] EnumNextData(int n)
        {
            byte[] data = enumData_;
            enumData_ = null;
            return data;
        }

        public override int EndEnumData()
        {
            enumData_ = null;
            return 0;
        }

        public override InstanceLogger Log
        {
            get { return log_ ?? (log_ = new InstanceLogger(Proxy.Mono.Utility.PrxLog.Debug.Log, this)); }
        }
    }
}
