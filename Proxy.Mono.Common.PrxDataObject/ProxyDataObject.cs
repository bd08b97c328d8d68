using System;
using System.Collections.Generic;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Common.PrxDataObject
{
    /// <summary>
    /// How a format's data is held (the COM TYMED values).
    /// </summary>
    public enum Tymed : uint
    {
        TYMED_NULL = 0,
        TYMED_HGLOBAL = 1,
        TYMED_FILE = 2,
        TYMED_ISTREAM = 4,
        TYMED_ISTORAGE = 8
    }

    /// <summary>
    /// Which view of the data a format gives (the COM DVASPECT values).
    /// </summary>
    public enum Dvaspect
    {
        DVASPECT_CONTENT = 1,
        DVASPECT_THUMBNAIL = 2,
        DVASPECT_ICON = 4,
        DVASPECT_DOCPRINT = 8
    }

    /// <summary>
    /// One clipboard format of a data object, and its data once rendered.
    /// </summary>
    public class FormatEtc
    {
        public ushort format_;
        public string name_;
        public int index_;
        public bool local_;
        public uint tymed_;
        public long aspect_;
        public uint size_;
        public byte[] data_;

        public FormatEtc()
        {
        }

        public FormatEtc(ushort format, string name, int index, bool local, Tymed tymed, int aspect)
        {
            format_ = format;
            name_ = name;
            index_ = index;
            local_ = local;
            tymed_ = (uint)tymed;
            aspect_ = aspect;
        }
    }

    /// <summary>
    /// Clipboard content as a list of formats. A format is announced first (DelayRenderData) and
    /// its data attached when rendered (CacheData); the platform subclasses name and render the
    /// formats.
    /// </summary>
    public abstract class ProxyDataObject
    {
        private readonly List<FormatEtc> formats = new List<FormatEtc>();
        private int enumIndex;

        public void DelayRenderData(FormatEtc fmt)
        {
            lock (formats)
            {
                formats.RemoveAll(f => f.format_ == fmt.format_ && f.index_ == fmt.index_);
                formats.Add(fmt);
            }
        }

        public void CacheData(FormatEtc fmt, byte[] data)
        {
            fmt.data_ = data;
            fmt.size_ = data == null ? 0u : (uint)data.Length;
        }

        public FormatEtc GetFormat(ushort format)
        {
            lock (formats)
            {
                return formats.Find(f => f.format_ == format);
            }
        }

        public void BeginEnumFormats()
        {
            enumIndex = 0;
        }

        public bool EnumNext(out FormatEtc fmt)
        {
            lock (formats)
            {
                fmt = enumIndex < formats.Count ? formats[enumIndex++] : null;
                return fmt != null;
            }
        }

        public abstract uint FormatFromName(string format);
        public abstract byte[] DataFromObject(uint format, object obj);
        public abstract string FormatName(uint format);
        public abstract object FormatValue(FormatEtc fmtetc);
        public abstract uint RegisterFormat(string formatName);
        public abstract int BeginEnumData(FormatEtc fmtetc);
        public abstract byte[] EnumNextData(int n);
        public abstract int EndEnumData();
        public abstract InstanceLogger Log { get; }
    }
}

namespace Proxy.Mono.Common.PrxClipboard
{
    using System.Threading.Tasks;
    using Proxy.Mono.Common.PrxDataObject;

    public delegate void OnContentsChanged();

    /// <summary>
    /// A platform's clipboard, which the host's clipboard server and agent use.
    /// </summary>
    public interface ClipboardServices
    {
        event OnContentsChanged ContentsChanged;
        void EnableContentsChangedEvents(bool enable);
        void SignalReverseConnection(string reference);
        ProxyDataObject CreateDataObject();
        Task<ProxyDataObject> CaptureLocalClipboard();
        Task<int> DelayRenderDataObject(ProxyDataObject dobj);
        int StopClipboard();
    }
}
