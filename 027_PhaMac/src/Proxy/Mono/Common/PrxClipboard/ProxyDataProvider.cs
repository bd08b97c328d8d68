/*
 * Supplies pasteboard data on demand for a ProxyDataObjectForMac. When AppKit asks an item for a
 * type, the type name is mapped to a format and looked up in the object's cache. If the entry
 * exists but holds no data, the object's Renderer fills it, blocking until it finishes, and the
 * data is then written to the item.
 */
using AppKit;
using CoreFoundation;
using Pha_Mac;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Utility.PrxLog;

namespace Proxy.Mono.Common.PrxClipboard
{
    public class ProxyDataProvider : NSPasteboardItemDataProvider
    {
        private ProxyDataObjectForMac proxyDataObject_;
        private string type_;
        /// <summary>
        /// Defaults to -1, which is also the constructor's default.
        /// </summary>
        private int lindex_ = -1;

        public ProxyDataProvider(ProxyDataObjectForMac proxyDataObject, string type = "", int Index = -1)
        {
            this.proxyDataObject_ = proxyDataObject;
            this.type_ = type;
            this.lindex_ = Index;
        }
        ~ProxyDataProvider()
        {
        }

        public override void FinishedWithDataProvider(NSPasteboard pasteboard)
        {
        }
        public override void ProvideDataForType(NSPasteboard pasteboard, NSPasteboardItem item, string type)
        {
            var ftmac = this.proxyDataObject_.FormatFromName(type);
            // The format id is cast to ushort. Format 49156 always uses index -1, and every other
            // format uses the provider's index.
            var ft = new FormatEtc((ushort)ftmac, type, ftmac == 49156u ? -1 : this.lindex_);

            var entry = this.proxyDataObject_.GetCacheEntry(ft);
            this.proxyDataObject_.Log.WriteInfo(Severity.LOGTYPE_CLIPBOARD, "ProvideDataForType: type={0}, fmt={1}, lindex_={2}, entry has{3} been cached, data{4} present",
                                            type,
                                            ftmac,
                                            this.lindex_,
                                            entry is null ? " not" : "",
                                            entry?.data_ == null ? " not" : "");
            // A type that was never cached writes nothing to the item.
            if (entry is not null)
            {
                if (entry.data_ == null)
                {
                    this.proxyDataObject_.Log.WriteDebug(Severity.LOGTYPE_CLIPBOARD, "ProvideDataForType: about to render {0} via dataset", type);
                    // The callback is synchronous, so it waits on the async renderer before
                    // returning to AppKit.
                    var nok = Task.Run(async () => await this.proxyDataObject_.Renderer(entry)
                                      ).Result;
                    this.proxyDataObject_.Log.WriteDebug(Severity.LOGTYPE_CLIPBOARD, "ProvideDataForType: resuming from rendering {0} via dataset", type);
                }
                // This runs both for cached data and for data just rendered.
                this.proxyDataObject_.SetDataForType(item, entry, this.lindex_, type);
            }
        }
    }
}
