using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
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

        /// <summary>
        /// The announced formats, in order, for the platform classes to walk.
        /// </summary>
        protected List<FormatEtc> formats_
        {
            get { lock (formats) return new List<FormatEtc>(formats); }
        }

        /// <summary>
        /// The announced entry of the format and item (index) asked for, or null.
        /// </summary>
        public FormatEtc GetCacheEntry(FormatEtc fmt)
        {
            lock (formats)
            {
                return formats.Find(f => f.format_ == fmt.format_ && f.index_ == fmt.index_);
            }
        }

        private IClipboardDataset dataset;

        /// <summary>
        /// Announces the formats of a peer's clipboard; their data is rendered when asked for,
        /// through the same dataset (RenderDataViaDataset).
        /// </summary>
        public async Task DelayRenderDataset(IClipboardDataset dataset)
        {
            this.dataset = dataset;
            foreach (FormatEtc fmt in await dataset.GetFormats().ConfigureAwait(false))
                DelayRenderData(fmt);
        }

        /// <summary>
        /// Fetches an announced format's data from the peer's clipboard and caches it.
        /// </summary>
        public async Task RenderDataViaDataset(FormatEtc fmt)
        {
            CacheData(fmt, await dataset.GetData(fmt).ConfigureAwait(false));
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

namespace Proxy.Mono.Common.PrxDataObject
{
    /// <summary>
    /// A peer's clipboard as a clipboard connection offers it: its formats, and a format's data
    /// when asked for.
    /// </summary>
    public interface IClipboardDataset
    {
        Task<List<FormatEtc>> GetFormats();
        Task<byte[]> GetData(FormatEtc fmt);
    }

    /// <summary>
    /// One file of a file group descriptor (the Windows FILEDESCRIPTORW, 592 bytes, little endian):
    /// flags, class id, size and point (left zero), attributes, the three times, the size and the
    /// name in UTF-16 (at most 259 characters and the terminating zero).
    /// </summary>
    public class FileDescriptor
    {
        public uint dwFlags;
        public uint dwFileAttributes;
        public uint nFileSizeLow;
        public uint nFileSizeHigh;
        public long ftCreationTime;
        public long ftLastAccessTime;
        public long ftLastWriteTime;
        public string cFileName = "";

        public static uint SizeBytes()
        {
            return 592;
        }

        public byte[] GetBytes()
        {
            var data = new byte[SizeBytes()];
            BitConverter.GetBytes(dwFlags).CopyTo(data, 0);
            BitConverter.GetBytes(dwFileAttributes).CopyTo(data, 36);
            BitConverter.GetBytes(ftCreationTime).CopyTo(data, 40);
            BitConverter.GetBytes(ftLastAccessTime).CopyTo(data, 48);
            BitConverter.GetBytes(ftLastWriteTime).CopyTo(data, 56);
            BitConverter.GetBytes(nFileSizeHigh).CopyTo(data, 64);
            BitConverter.GetBytes(nFileSizeLow).CopyTo(data, 68);
            byte[] name = Encoding.Unicode.GetBytes(cFileName ?? "");
            Array.Copy(name, 0, data, 72, Math.Min(name.Length, 518));
            return data;
        }
    }

    /// <summary>
    /// The header of a dropped-files list (the Windows DROPFILES, 20 bytes): the offset of the
    /// names, the drop point, the non-client flag and whether the names are UTF-16.
    /// </summary>
    public class DropFiles
    {
        public uint pFiles;
        public int pt_x;
        public int pt_y;
        public int fNC;
        public int fWide;

        public static uint SizeBytes()
        {
            return 20;
        }

        public byte[] GetBytes()
        {
            var data = new byte[SizeBytes()];
            BitConverter.GetBytes(pFiles).CopyTo(data, 0);
            BitConverter.GetBytes(pt_x).CopyTo(data, 4);
            BitConverter.GetBytes(pt_y).CopyTo(data, 8);
            BitConverter.GetBytes(fNC).CopyTo(data, 12);
            BitConverter.GetBytes(fWide).CopyTo(data, 16);
            return data;
        }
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
