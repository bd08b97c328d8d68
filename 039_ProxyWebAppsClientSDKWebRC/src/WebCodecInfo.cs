/*
 * Identifies a codec by its CodecType alone: equality and hashing both use only Type, so two
 * instances with the same type compare equal. Subclasses share one static cache.
 */
using System;

namespace Proxy.WebApps.ClientSDK.WebRC
{
        public class WebCodecInfo
        {
                public CodecType Type { get; private set; }

                protected WebCodecInfo(CodecType type)
                {
                        this.Type = type;
                }

                /// <summary>
                /// The cache is built from a single MIME type string, "image/jpeg".
                /// </summary>
                protected static CodecInfoCache CodecCache = new CodecInfoCache(new string[1] { "image/jpeg" });

                public override bool Equals(object obj)
                {
                        WebCodecInfo other = obj as WebCodecInfo;
                        if (other == null)
                        {
                                return false;
                        }

                        return other.Type == this.Type;
                }

                public override int GetHashCode()
                {
                        return Type.GetHashCode();
                }
        }

}
