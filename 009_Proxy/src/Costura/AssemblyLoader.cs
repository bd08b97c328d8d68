/*
 * Resolves assemblies the runtime cannot find by loading them from resources embedded in the
 * executing assembly. Attach subscribes ResolveAssembly to the current AppDomain's AssemblyResolve
 * event, at most once. Each request is handled in order: names already known to fail return null
 * at once, then an assembly already loaded in the domain with the same simple name and culture is
 * reused, and only then is the assemblyNames map checked. Resources ending in ".compressed" are
 * inflated with Deflate into memory and loaded as raw bytes, together with symbols when
 * symbolNames has a matching key. Failures are recorded in nullCache under a lock, because resolve
 * events can be raised on several threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Costura", "6.1.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache only; the two name maps are filled once in the static constructor and
        /// only read afterwards.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keys are full requested display names that no resource could supply; lookups test only
        /// whether a key is present, never its bool value.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
		/// <summary>
		/// Maps a lowercase simple name (prefixed with "culture." for satellites) to a manifest
		/// resource name.
		/// </summary>
		static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
		/// <summary>
		/// Uses the same key scheme as assemblyNames; when a key is absent the assembly is loaded
		/// without symbols.
		/// </summary>
		static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            // Keys must be lowercase because GetAssemblyResourceName lowercases the requested name
            // before lookup.
            assemblyNames.Add("duende.identitymodel", "costura.duende.identitymodel.dll.compressed");
			assemblyNames.Add("microsoft.bcl.asyncinterfaces", "costura.microsoft.bcl.asyncinterfaces.dll.compressed");
			assemblyNames.Add("piminterfaceabstract", "costura.piminterfaceabstract.dll.compressed");
            assemblyNames.Add("proxysdklogging", "costura.proxysdklogging.dll.compressed");
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll.compressed");
			assemblyNames.Add("system.io.pipelines", "costura.system.io.pipelines.dll.compressed");
			assemblyNames.Add("system.memory", "costura.system.memory.dll.compressed");
			assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll.compressed");
			assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll.compressed");
			assemblyNames.Add("system.text.encodings.web", "costura.system.text.encodings.web.dll.compressed");
			assemblyNames.Add("system.text.json", "costura.system.text.json.dll.compressed");
			assemblyNames.Add("system.threading.tasks.extensions", "costura.system.threading.tasks.extensions.dll.compressed");
        }

        /// <summary>
        /// Null culture maps to "", so it compares equal to the invariant culture, whose Name is
        /// also "".
        /// </summary>
        static string CultureToString(global::System.Globalization.CultureInfo culture)
        {
			if (culture == null)
			{
				return "";
			}
            return culture.Name;
        }

        /// <summary>
        /// Compares only simple name and culture, ignoring version and public key, so any loaded
        /// version satisfies the request.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();

					if (string.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
					{
						return assembly;
					}
			}

			return null;
        }

        static string GetAssemblyResourceName(AssemblyName requestedAssemblyName)
        {
			var resourceName = requestedAssemblyName.Name.ToLowerInvariant();

					// For example, "System.Text.Json" with culture "de-DE" becomes
					// "de-de.system.text.json", while a neutral request stays "system.text.json".
					if (!string.IsNullOrEmpty(requestedAssemblyName.CultureInfo?.Name))
					{
					    resourceName = $"{CultureToString(requestedAssemblyName.CultureInfo)}.{resourceName}".ToLowerInvariant();
                    }

            return resourceName;
		}

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            var read = 0;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();

			// The whole resource is inflated into a MemoryStream so that the resource and Deflate
			// streams can be disposed before returning.
			if (fullName.EndsWith(".compressed"))
            {
                using (var resourceStream = thisAssembly.GetManifestResourceStream(fullName))
                using (var gzipStream = new DeflateStream(resourceStream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();

					CopyTo(gzipStream, memStream);

					// Rewinds the stream so the caller reads from the first byte, not from the end
					// left by the copy.
					memStream.Position = 0;
					return memStream;
                }
            }

			// Uncompressed resources are returned directly; the caller owns and disposes the
			// stream, which is null if no such resource exists.
			return thisAssembly.GetManifestResourceStream(fullName);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
			// A missing key yields null, which ReadFromEmbeddedResources takes to mean the
			// assembly is not embedded.
			if (resourceNames.TryGetValue(name, out var resourceName))
			{
				return LoadStream(resourceName);
			}
			return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            using var memStream = new MemoryStream();
            stream.CopyTo(memStream);
			return memStream.ToArray();
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
			var assemblyResourceName = GetAssemblyResourceName(requestedAssemblyName);
			byte[] assemblyData;
			// A C# using block accepts a null stream, so the null check can sit inside it.
			using (var stream = LoadStream(assemblyNames, assemblyResourceName))
			{
				if (stream == null)
				{
					return null;
				}
				assemblyData = ReadStream(stream);
			}

            using (var stream = LoadStream(symbolNames, assemblyResourceName))
            {
                if (stream != null)
                { 
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

			return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // The failure cache is keyed by the full display name, so two versions of one simple
            // name are cached separately.
            var name = e.Name;
            var requestedAssemblyName = new AssemblyName(name);

			// The lock covers only the cache check, not the load that follows.
			lock (nullCacheLock)
			{
				if (nullCache.ContainsKey(name))
				{
					return null;
				}
			}

            // Reusing a loaded match avoids loading a second copy of the same assembly from bytes.
            var existing = ReadExistingAssembly(requestedAssemblyName);
			if (existing != null)
			{
				return existing;
			}

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
			{
				lock (nullCacheLock)
				{
					// Later requests for the same name skip the domain scan and the resource
					// lookup.
					nullCache[name] = true;
				}

                // A retargetable name that is not embedded is handed to Assembly.Load by name, and
                // that result is returned.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

			return assembly;
        }

        /// <summary>
        /// Holds 0 until the first Attach call and 1 after it.
        /// </summary>
        static int isAttached;

        public static void Attach(bool subscribe)
        {
            // Only the first call proceeds, even when callers race, so a first call with subscribe
            // false prevents any later subscription.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            if (subscribe)
            {
                var currentDomain = AppDomain.CurrentDomain;

                currentDomain.AssemblyResolve += ResolveAssembly;
            }
        }
    }
}
