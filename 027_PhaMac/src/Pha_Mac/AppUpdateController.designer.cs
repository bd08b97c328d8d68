#pragma warning disable CS0109

using System.CodeDom.Compiler;
using Foundation;
#if !COREBUILD
using AppKit;
#endif

namespace Pha_Mac
{
    [Register ("AppUpdateController")]
    public partial class AppUpdateController
    {
#if !COREBUILD
#pragma warning disable CA1422
        [GeneratedCode ("Xamarin.Bundler", "26.0.10029")]
        [Outlet]
        AppKit.NSButton btnCancel { get; set; }

        [GeneratedCode ("Xamarin.Bundler", "26.0.10029")]
        [Outlet]
        AppKit.NSProgressIndicator progressUpdate { get; set; }

        [GeneratedCode ("Xamarin.Bundler", "26.0.10029")]
        [Outlet]
        AppKit.NSTextField txtUpdate { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (btnCancel is not null) {
                btnCancel.Dispose ();
                btnCancel = null!;
            }

            if (progressUpdate is not null) {
                progressUpdate.Dispose ();
                progressUpdate = null!;
            }

            if (txtUpdate is not null) {
                txtUpdate.Dispose ();
                txtUpdate = null!;
            }
        }
#pragma warning restore CA1422
#endif
    }
}
