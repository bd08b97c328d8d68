/*
 * Declares a COM-visible, IUnknown-based interface through which a parent receives diagnostic
 * text, one line per call.
 */
using Proxy.Interface.Log;
using System.Runtime.InteropServices;
namespace Proxy.Interface.Log
{       
    [GuidAttribute("F632355C-2910-11E2-A0AC-005056C00008")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisibleAttribute(true)]
    public interface IParentDiagnosticLogSink
    {
        void WriteLine(string message);
    }
}
