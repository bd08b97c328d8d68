// Stand-in for the native PRXCMNLib named-value list (coclass ProxyNamedValues): a list of
// name/value pairs that keeps what is added. The interface id below is this stand-in's own.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRXCMNLib
{
    public interface IProxyNamedValues
    {
        int Count { get; }
    }

    public interface IProxyNamedValuesEdit : IProxyNamedValues
    {
        void Add(string name, string value);
    }

    [ComImport, Guid("D14DEA21-8F02-4194-9520-6C4439498073"), CoClass(typeof(ProxyNamedValuesClass))]
    public interface ProxyNamedValues : IProxyNamedValues { }

    public class ProxyNamedValuesClass : ProxyNamedValues, IProxyNamedValuesEdit
    {
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();

        public int Count => values.Count;

        public void Add(string name, string value) => values.Add(new KeyValuePair<string, string>(name, value));
    }
}
