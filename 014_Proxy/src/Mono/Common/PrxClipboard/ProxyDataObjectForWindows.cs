/*
 * Caches clipboard content on a data object in the formats Windows programs read: text as
 * CF_UNICODETEXT plus CF_TEXT, and one file as FileContents, FILEGROUPDESCRIPTORW and CF_HDROP
 * entries. Each entry is announced with DelayRenderData and given its bytes with CacheData;
 * RenderToString reads the text entries back into one string. File bytes are not cached. The
 * FileContents entry holds only the file's path or name, and BeginEnumData, EnumNextData and
 * EndEnumData, called in that order, stream the bytes later from disk or from a caller-supplied
 * stream kept in FileContentsCache. Only one such read can be open at a time, tracked by
 * fileStream_.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using PrxCom = Proxy.Mono.Utility.PrxCom;
using PrxLog = Proxy.Mono.Utility.PrxLog;
using PrxDataObject = Proxy.Mono.Common.PrxDataObject;
using PrxClipboard = Proxy.Mono.Common.PrxClipboard;

namespace Proxy.Mono.Common.PrxClipboard
{
    public class ProxyDataObjectForWindows: PrxDataObject.ProxyDataObject, IDisposable
    {
        /// <summary>
        /// Ids of the three registered formats, set by the constructor through RegisterFormat;
        /// BeginEnumData compares against CF_FILECONTENTS_ to accept a request.
        /// </summary>
        private uint CF_FILECONTENTS_;
        private uint CF_FILEDESCRIPTORW_;
        private uint CF_PREFERREDDROPEFFECT_;

        /// <summary>
        /// Caller-supplied streams keyed by file name, the same string cached as FileContents data;
        /// BeginEnumData looks here before the disk, and Dispose disposes every entry.
        /// </summary>
        private Dictionary<string, Stream> FileContentsCache = new Dictionary<string, Stream>();

        /// <summary>
        /// Stream open between BeginEnumData and EndEnumData; while it is non-null a second
        /// BeginEnumData returns E_FAIL.
        /// </summary>
        private Stream fileStream_;

        /// <summary>
        /// Win32 entry points and the clipboard format ids, descriptor flags, memory flags and
        /// HRESULTs used by this class.
        /// </summary>
        internal static class NativeMethods
        {
            // http://pinvoke.net/default.aspx/user32/RegisterClipboardFormat.html
            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.U4)]
            public static extern UInt32 RegisterClipboardFormatW(
                    string format);

            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms649044(v=vs.85).aspx
            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern int GetClipboardFormatNameW (
                        UInt32 format,
                        [Out] System.Text.StringBuilder lpszFormatName,
                        int cchMaxCount);

            // http://msdn.microsoft.com/en-us/library/windows/desktop/aa366574(v=vs.85).aspx
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
            public static extern IntPtr GlobalAlloc (
                        int uFlags,
                        Int32 dwBytes);

            // http://msdn.microsoft.com/en-us/library/windows/desktop/aa366579(v=vs.85).aspx
            [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
            public static extern IntPtr GlobalFree (HandleRef handle);


            /// <summary>
            /// Names handed to RegisterFormat; the descriptor and contents names also travel in the
            /// FormatEtc name field.
            /// </summary>
            public const string CFSTR_PREFERREDDROPEFFECT = "Preferred DropEffect";
            public const string CFSTR_PERFORMEDDROPEFFECT = "Performed DropEffect";
            public const string CFSTR_FILEDESCRIPTORW = "FileGroupDescriptorW";
            public const string CFSTR_FILECONTENTS = "FileContents";

            /// <summary>
            /// Bits for FILEDESCRIPTOR.dwFlags telling readers which fields are filled; both
            /// Collect methods set attributes, the three times and the size.
            /// </summary>
            public const int FD_CLSID = 0x00000001;
            public const int FD_SIZEPOINT = 0x00000002;
            public const int FD_ATTRIBUTES = 0x00000004;
            public const int FD_CREATETIME = 0x00000008;
            public const int FD_ACCESSTIME = 0x00000010;
            public const int FD_WRITESTIME = 0x00000020;
            public const int FD_FILESIZE = 0x00000040;
            public const int FD_PROGRESSUI = 0x00004000;
            public const int FD_LINKUI = 0x00008000;

            public const int GMEM_MOVEABLE = 0x0002;
            public const int GMEM_ZEROINIT = 0x0040;
            public const int GHND = GMEM_MOVEABLE | GMEM_ZEROINIT;
            public const int GMEM_DDESHARE = 0x2000;

            /// <summary>
            /// Results returned by BeginEnumData; failures from exceptions pass on the exception's
            /// own HResult instead.
            /// </summary>
            public const Int32 DV_E_TYMED = unchecked((Int32)0x80040069);

            public const Int32 S_OK = 0;
            public const Int32 E_FAIL = unchecked((Int32)0x80004005);
            public const Int32 E_FILENOTFOUND = unchecked((Int32)0x80070002);
            public const Int32 E_OUTOFMEMORY = unchecked((Int32)0x8007000E);

            public const int CF_TEXT = 1;
            public const int CF_BITMAP = 2;
            public const int CF_OEMTEXT = 7;
            public const int CF_DIB = 8;
            public const int CF_UNICODETEXT = 13;
            public const int CF_HDROP = 15;
            /// <summary>
            /// Ids at or above this value are looked up by name when text formats are cached; the
            /// predefined ids here all sit below it and get an empty name.
            /// </summary>
            public const int CF_REGISTEREDFIRST = 0xC000;
            public const int CF_RTF = 0xC001;
            public const int CF_HTML = 0xC002;
            public const int CF_CSV = 0xC003;
        };

        /// <summary>
        /// Registers the three names per instance; a repeated name gets the same id again, from
        /// user32 or from the fallback table.
        /// </summary>
        public ProxyDataObjectForWindows () : base ()
        {
            this.CF_FILECONTENTS_ = this.RegisterFormat (NativeMethods.CFSTR_FILECONTENTS);
            this.CF_FILEDESCRIPTORW_ = this.RegisterFormat (NativeMethods.CFSTR_FILEDESCRIPTORW);
            this.CF_PREFERREDDROPEFFECT_ = this.RegisterFormat (NativeMethods.CFSTR_PREFERREDDROPEFFECT);
        }

        public void CacheClipboardFileByName(string filename)
        {
            PrxDataObject.FileDescriptor fd;

            // A single file sits at position 0 of the group, so its FileContents entry gets lindex
            // 0, matching the only descriptor written.
            var index = 0;

            // On failure nothing more is added: no descriptor and no drop list are cached.
            if (PrxCom.HRESULT.FAILED(this.CollectFileByName(filename, out fd, ref index)))
                return;

            // The drop list gets an absolute path, while the FileContents entry keeps the name
            // exactly as passed.
            CacheClipboardFileImpl(fd, Path.GetFullPath(filename));
        }

        public void CacheClipboardFileByStream(PrxClipboard.ClipboardFileInfo info, Stream stream)
        {
            PrxDataObject.FileDescriptor fd;

            var index = 0;

            // With no path on disk, the drop list built next carries only the bare file name.
            if (PrxCom.HRESULT.FAILED(this.CollectFileByStream(info, stream, out fd, ref index)))
                return;

            CacheClipboardFileImpl(fd);
        }

        /// <summary>
        /// Adds the FILEGROUPDESCRIPTORW and CF_HDROP entries for the descriptor already built;
        /// dropPath replaces the descriptor's name in the drop list when given.
        /// </summary>
        public void CacheClipboardFileImpl(PrxDataObject.FileDescriptor fd, string dropPath = null)
        {
            // Byte length of the UTF-16 name in the drop list (the full path of a file cached by
            // name, else the bare name) plus a 2-byte terminator, e.g. "a.txt" gives 10 + 2 = 12.
            var sz = System.Text.Encoding.Unicode.GetBytes(dropPath ?? fd.cFileName).Length + 2;

            // Begin with the FILEGROUPDESCRIPTOR
            {
                // Layout is a 4-byte item count followed by one FileDescriptor, so the count
                // written is always 1.
                var data = new byte[4 + (Int32)PrxDataObject.FileDescriptor.SizeBytes()];
                var o = 0;

                // BitConverter writes the count in host byte order.
                BitConverter.GetBytes((UInt32)1).CopyTo(data, o); o += 4;

                fd.GetBytes().CopyTo(data, o);
                o += (Int32)PrxDataObject.FileDescriptor.SizeBytes();

                var fmt = new PrxDataObject.FormatEtc(
                        (UInt16)this.CF_FILEDESCRIPTORW_,
                        NativeMethods.CFSTR_FILEDESCRIPTORW,
                        -1,
                        true,
                        (PrxDataObject.Tymed)PrxDataObject.Tymed.TYMED_HGLOBAL,
                        (int)PrxDataObject.Dvaspect.DVASPECT_CONTENT);
                // size_ is the full block, count plus descriptor.
                fmt.size_ = (UInt32)data.Count();

                // Every caching path here announces the format first and attaches the bytes
                // second.
                DelayRenderData(fmt);
                CacheData(fmt, data);

                Log.WriteInfo (0x80000000, "CacheClipboardFileImpl: cached a FILEGROUPDESCRIPTOR fmt={0}, name={1}", fmt.format_, fmt.name_);
            }

            // Continue With the DROPFILES, for all the folks out there
            {
                // pFiles is the byte offset of the name list, so the list starts right after the
                // header; fWide = 1 marks the names as UTF-16.
                var df = new PrxDataObject.DropFiles()
                    {
                        pFiles = PrxDataObject.DropFiles.SizeBytes(),
                        pt_x = 0,
                        pt_y = 0,
                        fNC = 0,
                        fWide = 1
                    };

                // Header plus name plus 2-byte terminator plus 2 more bytes that close the list;
                // "a.txt" gives header + 10 + 2 + 2, and the four zeros below end exactly at the
                // array's end.
                var data = new byte[PrxDataObject.DropFiles.SizeBytes() + sz + 2];
                var o = 0;

                df.GetBytes().CopyTo(data, o);
                o += (Int32)PrxDataObject.DropFiles.SizeBytes();

                var bb = System.Text.Encoding.Unicode.GetBytes(dropPath ?? fd.cFileName);
                bb.CopyTo(data, o);
                o += bb.Length;
                data[o++] = 0;
                data[o++] = 0;
                data[o++] = 0;
                data[o++] = 0;

                // A predefined format, so its name is left empty.
                var fmt = new PrxDataObject.FormatEtc(
                        (UInt16)NativeMethods.CF_HDROP,
                        "",
                        -1,
                        true,
                        (PrxDataObject.Tymed)PrxDataObject.Tymed.TYMED_HGLOBAL,
                        (int)PrxDataObject.Dvaspect.DVASPECT_CONTENT);
                fmt.size_ = (UInt32)data.Count();

                DelayRenderData(fmt);
                CacheData(fmt, data);
                Log.WriteInfo (0x80000000, "CacheClipboardFileImpl: cached an HDROP fmt={0}", fmt.format_);
            }
        }

        /// <summary>
        /// Builds the descriptor from the file's metadata on disk and caches a FileContents entry
        /// whose data is the UTF-16 path. Returns 0, or the exception's HResult with an empty
        /// descriptor; Index advances only on success.
        /// </summary>
        private Int32 CollectFileByName(string Name, out PrxDataObject.FileDescriptor Descriptor, ref Int32 Index)
        {
            Int32 hr = 0;

            try
            {
                // Throws for a missing file, which lands in the catch before any entry is cached.
                var FInfo = new FileInfo(Name);

                // Low 32 bits of the length; zero becomes 0xFFFFFFFF, so an empty file and one of
                // exactly 0x100000000 bytes both record 0xFFFFFFFF.
                UInt32 nFileSizeLow = ((UInt32)((FInfo.Length & 0x00000000FFFFFFFF) >> 0));
                UInt32 local_size = nFileSizeLow != 0 ? nFileSizeLow : 0xFFFFFFFF;

                string FName = FInfo.Name;

                // The 64-bit length is split in two: 0x100000010 bytes gives nFileSizeHigh 1 and
                // nFileSizeLow 0x10. Times are stored as UTC FILETIME values.
                Descriptor = new PrxDataObject.FileDescriptor ()
                {
                    dwFlags = (UInt32)(NativeMethods.FD_ATTRIBUTES | NativeMethods.FD_CREATETIME | NativeMethods.FD_ACCESSTIME | NativeMethods.FD_WRITESTIME | NativeMethods.FD_FILESIZE),
                    dwFileAttributes = (UInt32)FInfo.Attributes,
                    nFileSizeLow = (UInt32)((FInfo.Length & 0x00000000FFFFFFFF) >> 0),
                    nFileSizeHigh = (UInt32)((FInfo.Length & unchecked((Int64)0xFFFFFFFF00000000)) >> 32),
                    ftCreationTime = FInfo.CreationTimeUtc.ToFileTimeUtc(),
                    ftLastAccessTime = FInfo.LastAccessTimeUtc.ToFileTimeUtc(),
                    ftLastWriteTime = FInfo.LastWriteTimeUtc.ToFileTimeUtc (),
                    cFileName = FName
                };

                // index_ ties this entry to descriptor slot Index; size_ is only a placeholder, as
                // BeginEnumData sets the real length on the format it is asked for.
                var CF = new PrxDataObject.FormatEtc ()
                {
                    format_ = (UInt16)this.CF_FILECONTENTS_,
                    name_ = NativeMethods.CFSTR_FILECONTENTS,
                    aspect_ = (Int32)PrxDataObject.Dvaspect.DVASPECT_CONTENT,
                    index_ = Index,
                    size_ = (UInt32)local_size,
                    tymed_ = (UInt32)PrxDataObject.Tymed.TYMED_HGLOBAL
                };

                DelayRenderData(CF);
                // A relative path stays relative here, so BeginEnumData resolves it against the
                // current directory at read time, not at copy time.
                CacheData(CF, System.Text.Encoding.Unicode.GetBytes(Name));
                Log.WriteInfo(0x80000000, "CollectOneFile: cached a FILECONTENTS fmt={0}, name={1}, index={2}, for file {3}",
                    CF.format_, CF.name_, Index, FName);

                Index++;
            }
            catch (Exception ex)
            {
                hr = ex.HResult;
                // The out parameter must be assigned on every path; callers test the HRESULT
                // before using it.
                Descriptor = new PrxDataObject.FileDescriptor ();
                Log.WriteException (0x80000000, ex);
            }

            return hr;
        }

        /// <summary>
        /// Same as CollectFileByName, except the metadata comes from Info and the bytes from
        /// fileStream. The cached data is the bare name and the stream is stored under that name,
        /// which sends BeginEnumData to the cache rather than the disk.
        /// </summary>
        private Int32 CollectFileByStream(PrxClipboard.ClipboardFileInfo Info, Stream fileStream, out PrxDataObject.FileDescriptor Descriptor, ref Int32 Index)
        {
            Int32 hr = 0;

            try
            {
                UInt32 nFileSizeLow = (UInt32)((Info.Length & 0x00000000FFFFFFFF) >> 0);

                UInt32 local_size = nFileSizeLow != 0 ? nFileSizeLow : 0xFFFFFFFF;

                string FName = Info.Name;

                Descriptor = new PrxDataObject.FileDescriptor ()
                {
                    dwFlags = (UInt32)(NativeMethods.FD_ATTRIBUTES | NativeMethods.FD_CREATETIME | NativeMethods.FD_ACCESSTIME | NativeMethods.FD_WRITESTIME | NativeMethods.FD_FILESIZE),
                    dwFileAttributes = (UInt32)Info.Attributes,
                    nFileSizeLow = (UInt32)((Info.Length & 0x00000000FFFFFFFF) >> 0),
                    nFileSizeHigh = (UInt32)((Info.Length & unchecked((Int64)0xFFFFFFFF00000000)) >> 32),
                    ftCreationTime = Info.CreationTimeUtc.ToFileTimeUtc(),
                    ftLastAccessTime = Info.LastAccessTimeUtc.ToFileTimeUtc(),
                    ftLastWriteTime = Info.LastWriteTimeUtc.ToFileTimeUtc (),
                    cFileName = FName
                };

                var CF = new PrxDataObject.FormatEtc ()
                {
                    format_ = (UInt16)this.CF_FILECONTENTS_,
                    name_ = NativeMethods.CFSTR_FILECONTENTS,
                    aspect_ = (Int32)PrxDataObject.Dvaspect.DVASPECT_CONTENT,
                    index_ = Index,
                    size_ = (UInt32)local_size,
                    tymed_ = (UInt32)PrxDataObject.Tymed.TYMED_HGLOBAL
                };

                DelayRenderData(CF);
                CacheData(CF, System.Text.Encoding.Unicode.GetBytes(FName));
                // A repeated name replaces the earlier stream in the cache.
                FileContentsCache[FName] = fileStream;

                Log.WriteInfo (0x80000000, "CollectFileByStream: cached a FILECONTENTS fmt={0}, name={1}, index={2}, for file {3}",
                    CF.format_, CF.name_, Index, FName);

                Index++;
            }
            catch (Exception ex)
            {
                hr = ex.HResult;
                Descriptor = new PrxDataObject.FileDescriptor ();
                Log.WriteException (0x80000000, ex);
            }

            return hr;
        }

        /// <summary>
        /// Caches both text forms; RenderToString picks the Unicode one when both hold data.
        /// </summary>
        public void CacheClipboardString (string contentString)
        {
            CacheClipboardUnicodeString (contentString);
            CacheClipboardASCIIString (contentString);
        }

        private void CacheClipboardUnicodeString (string contentString)
        {
            UInt32 format = NativeMethods.CF_UNICODETEXT;

            var bytes = System.Text.Encoding.Unicode.GetBytes (contentString);
            // Two zero bytes end the UTF-16 text: "hi" is 4 bytes, so 6 are cached.
            byte[] data = new byte[bytes.Length + 2];
            bytes.CopyTo (data, 0);

            if (data != null) {
                var fmtetc = new PrxDataObject.FormatEtc ();
                fmtetc.format_ = (ushort)format;
                // Format 13 is below the registered range, so the name stays empty.
                fmtetc.name_ = format >= NativeMethods.CF_REGISTEREDFIRST ? FormatName(format) : "";
                fmtetc.aspect_ = (int)PrxDataObject.Dvaspect.DVASPECT_CONTENT;
                fmtetc.tymed_ = (uint)PrxDataObject.Tymed.TYMED_HGLOBAL;
                fmtetc.size_ = (UInt32)data.Count ();
                // index -1 means the whole data, not one item of a group.
                fmtetc.index_ = -1;
                fmtetc.data_ = null;
                DelayRenderData (fmtetc);
                CacheData (fmtetc, data);
            }
        }

        private void CacheClipboardASCIIString (string contentString)
        {
            UInt32 format = NativeMethods.CF_TEXT;

            // Encoding.ASCII turns each character above 0x7F into '?', so "hé" caches as "h?" plus
            // one zero byte.
            var bytes = System.Text.Encoding.ASCII.GetBytes (contentString);
            byte[] data = new byte[bytes.Length + 1];
            bytes.CopyTo (data, 0);

            if (data != null) {
                var fmtetc = new PrxDataObject.FormatEtc ();
                fmtetc.format_ = (ushort)format;
                fmtetc.name_ = format >= NativeMethods.CF_REGISTEREDFIRST ? FormatName(format) : "";
                fmtetc.aspect_ = (int)PrxDataObject.Dvaspect.DVASPECT_CONTENT;
                fmtetc.tymed_ = (uint)PrxDataObject.Tymed.TYMED_HGLOBAL;
                fmtetc.size_ = (UInt32)data.Count ();
                fmtetc.index_ = -1;
                fmtetc.data_ = null;
                DelayRenderData (fmtetc);
                CacheData (fmtetc, data);
            }
        }

        /// <summary>
        /// Only "UnicodeText" maps to an id; every other name gives 0.
        /// </summary>
        public override UInt32 FormatFromName (string format)
        {
            if (format == "UnicodeText")
                return (UInt32)NativeMethods.CF_UNICODETEXT;

            return 0;
        }

        /// <summary>
        /// Returns null whatever format or object is passed.
        /// </summary>
        public override byte[] DataFromObject (uint format, object obj)
        {
            return null;
        }

        /// <summary>
        /// Names for the predefined and fixed ids above; every other id, including those from
        /// RegisterFormat, gives "Invalid Format".
        /// </summary>
        public override string FormatName (uint format)
        {
            switch (format) {
            case NativeMethods.CF_TEXT: return "Text";
            case NativeMethods.CF_OEMTEXT: return "OEMText";
            case NativeMethods.CF_UNICODETEXT: return "UnicodeText";
            case NativeMethods.CF_BITMAP: return "Bitmap";
            case NativeMethods.CF_DIB: return "DeviceIndependentBitmap";
            case NativeMethods.CF_CSV: return "Csv";
            case NativeMethods.CF_RTF: return "Rich Text Format";
            case NativeMethods.CF_HTML: return "HTML Format";
            default: return "Invalid Format";
            }
        }

        /// <summary>
        /// Decodes the entry's bytes as given, trailing zero terminators included; bitmap formats
        /// give null and unknown formats the string "Invalid Format".
        /// </summary>
        public override object FormatValue (PrxDataObject.FormatEtc fmtetc)
        {
            if (fmtetc.data_ == null) {
                return null;
            }

            switch (fmtetc.format_) {
            case NativeMethods.CF_TEXT: return System.Text.Encoding.ASCII.GetString (fmtetc.data_);
            case NativeMethods.CF_OEMTEXT: return System.Text.Encoding.ASCII.GetString (fmtetc.data_);
            case NativeMethods.CF_UNICODETEXT: return System.Text.Encoding.Unicode.GetString (fmtetc.data_);
            case NativeMethods.CF_BITMAP: return null;
            case NativeMethods.CF_DIB: return null;
            default: return "Invalid Format";
            }
        }

        public override uint RegisterFormat (string formatName)
        {
            // user32 is Windows only: elsewhere each name gets the next id of the process's own
            // table, after the registered ids fixed above.
            if (!OperatingSystem.IsWindows ())
                lock (RegisteredFormats) {
                    // Off Windows the first new name gets CF_CSV + 1 = 0xC004, the next 0xC005,
                    // and a name seen before keeps its id.
                    if (!RegisteredFormats.TryGetValue (formatName, out uint id))
                        RegisteredFormats[formatName] = id = (uint)(NativeMethods.CF_CSV + 1 + RegisteredFormats.Count);
                    return id;
                }
            // On Windows user32 gives the id; RegisteredFormats is not used.
            return NativeMethods.RegisterClipboardFormatW (formatName);
        }

        /// <summary>
        /// Static, so ids stay the same across instances for the life of the process; the lock
        /// guards it against concurrent registration.
        /// </summary>
        private static readonly Dictionary<string, uint> RegisteredFormats = new Dictionary<string, uint> ();

        /// <summary>
        /// Unicode text wins as soon as an entry with data is reached; otherwise the result is the
        /// last CF_TEXT entry, or if none, the first OEM text, or null when no text format has
        /// data.
        /// </summary>
        public string RenderToString()
        {
            string s = null;

            // enumerate our list of custom formats
            // format / size / data, and if the format is acceptable,
            // create a string for the clipboard
            foreach (var fmtetc in formats_)
            {
                if (fmtetc.data_ == null)
                    continue;

                switch (fmtetc.format_)
                {
                case 1:
                case 7:
                    // CF_TEXT always overwrites s, while OEM text fills it only when nothing was
                    // found yet.
                    if (s == null || fmtetc.format_ == 1)
                    {
                        // Drops one trailing zero: "abc" plus its terminator is 4 bytes and
                        // decodes from 3.
                        int n = fmtetc.data_.Length;
                        if (fmtetc.data_[n - 1] == 0)
                            n -= 1;
                        s = System.Text.Encoding.ASCII.GetString(fmtetc.data_, 0, n);
                    }
                    break;
                case 13:
                    {
                        // Drops a 2-byte terminator: "hi" cached as 6 bytes decodes from 4.
                        int n = fmtetc.data_.Length;
                        if (fmtetc.data_[n - 1] == 0 && fmtetc.data_[n - 2] == 0)
                            n -= 2;
                        return System.Text.Encoding.Unicode.GetString(fmtetc.data_, 0, n);
                    }
                }
            }

            return s;
        }

        /// <summary>
        /// Opens the bytes of a FileContents entry for EnumNextData and sets fmtetc.size_ to their
        /// length. Returns S_OK, E_FAIL when a read is already open or no data is cached,
        /// E_FILENOTFOUND or E_OUTOFMEMORY; any other format throws NotSupportedException.
        /// </summary>
        public override Int32 BeginEnumData(PrxDataObject.FormatEtc fmtetc)
        {
            if (fmtetc.format_ == CF_FILECONTENTS_)
            {
                if (fileStream_ != null)
                    return NativeMethods.E_FAIL;

                var item = GetCacheEntry(fmtetc);
                if (item != null && item.data_ != null)
                {
                    try
                    {
                        // The cached data is the path or name written by a Collect method, decoded
                        // back from UTF-16.
                        string s = System.Text.Encoding.Unicode.GetString(item.data_);

                        // If we have an active stream in cache we'll use it instead...
                        if (FileContentsCache.ContainsKey(s))
                        {
                            fileStream_ = FileContentsCache[s];
                            fmtetc.size_ = (UInt32)fileStream_.Length;
                        }
                        else
                        {
                            var FInfo = new FileInfo(s);

                            if (!FInfo.Exists)
                                return NativeMethods.E_FILENOTFOUND;

                            // size_ is 32 bits, so a file longer than 0xFFFFFFFF bytes is refused
                            // before it is opened.
                            if (FInfo.Length > 0xFFFFFFFF)
                                return NativeMethods.E_OUTOFMEMORY;

                            // Read-only stream, owned here and disposed by EndEnumData.
                            fileStream_ = File.OpenRead(s);
                            fmtetc.size_ = (UInt32)FInfo.Length;
                        }

                        return NativeMethods.S_OK;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError (0x80000000, "BeginEnumData: caught exception {0}", ex);
                        return ex.HResult;
                    }
                }
                else
                {
                    return NativeMethods.E_FAIL;
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads the next chunk of the open stream into a new n-byte array. The array always has
        /// length n; the count Read returns is dropped, so bytes past what was read stay zero.
        /// Returns null when no read is open.
        /// </summary>
        public override byte [] EnumNextData(Int32 n)
        {
            if (this.fileStream_ == null)
                return null;

            byte[] b = null;

            try
            {
                b = new byte[n];

                fileStream_.Read(b, 0, n);
            }
            catch (Exception ex)
            {
                Log.WriteError (0x80000000, "EnumNextData: caught exception {0}", ex);
            }

            return b;
        }

        /// <summary>
        /// Disposes the current stream, or rewinds it when it was taken from FileContentsCache, and
        /// allows the next BeginEnumData.
        /// </summary>
        public override Int32 EndEnumData()
        {
            // Needs a preceding successful BeginEnumData. Cached streams are owned by the cache,
            // so they are only rewound for a later read; a stream that cannot seek stays at its
            // end.
            if (FileContentsCache.ContainsValue(fileStream_))
            {
                if (fileStream_.CanSeek)
                    fileStream_.Position = 0;
            }
            else
                fileStream_.Dispose();
            // Clearing the field lets the next BeginEnumData start a new read.
            fileStream_ = null;

            return NativeMethods.S_OK;
        }

        /// <summary>
        /// Asks user32 for a format's registered name through a 1000-character buffer; the call's
        /// return value is ignored.
        /// </summary>
        public static string GetClipboardFormatName (uint ClipboardFormat)
        {
            var sb = new System.Text.StringBuilder (1000);
            NativeMethods.GetClipboardFormatNameW (ClipboardFormat, sb, sb.Capacity);
            return sb.ToString ();
        }

        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Disposes the streams held in FileContentsCache and empties it; disposedValue makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var cached in FileContentsCache.Values)
                        cached.Dispose();
                    FileContentsCache.Clear();
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        private PrxLog.InstanceLogger instanceLogger;
        /// <summary>
        /// Created on first use, wrapping the shared Debug.Log with this instance.
        /// </summary>
        public override PrxLog.InstanceLogger Log {
            get {
                if (this.instanceLogger == null) {
                    this.instanceLogger = new PrxLog.InstanceLogger (Debug.Log, this);
                }

                return this.instanceLogger;
            }
        }

    }

}
