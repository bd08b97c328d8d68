namespace Resources {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The generated part of ProxyWeb: the resource manager over the embedded
    /// "Proxy.Common.ProxyWeb" resources (ProxyWeb.resx), which Localize reads as well.
    /// </summary>
    internal partial class ProxyWeb {

        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal ProxyWeb() {
        }

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("Proxy.Common.ProxyWeb", typeof(ProxyWeb).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
