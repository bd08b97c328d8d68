// Stand-in for System.Runtime.InteropServices.TypeIdentifierAttribute inside this interop
// assembly. The declarations compiled here carry [TypeIdentifier] as embedded (NoPIA) types do,
// and the compiler hides such types from every assembly that references this one. This local
// attribute takes the name's place and, being conditional on a symbol no build defines, is never
// written to the assembly, so the declarations are ordinary public types.
namespace System.Runtime.InteropServices
{
    [Diagnostics.Conditional("PROXYSDK_EMBEDDED_TYPES")]
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }

        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
