using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ProxyHelperManaged
{
	/// <summary>
	/// IIS 7: the features every product needs, checked against the components IIS setup records
	/// in HKLM\SOFTWARE\Microsoft\InetStp\Components.
	/// </summary>
	public class IISCfg7 : IISCfg
	{
		public const string COMPONENT_STATICCONTENT = "StaticContent";
		public const string COMPONENT_HTTPREDIRECTION = "HttpRedirect";

		private static readonly Dictionary<string, string> ComponentDescriptions = new Dictionary<string, string>
		{
			{ COMPONENT_STATICCONTENT, "Static Content" },
			{ COMPONENT_HTTPREDIRECTION, "HTTP Redirection" },
			{ IISCfg8.COMPONENT_ASPNET45, "ASP.NET 4.5" },
			{ IISCfg8.COMPONENT_WEBSOCKETS, "WebSocket Protocol" },
			{ IISCfg8.COMPONENT_STATIC_COMPRESSION, "Static Content Compression" },
			{ IISCfg8.COMPONENT_DYNAMIC_COMPRESSION, "Dynamic Content Compression" },
			{ IISCfg8.COMPONENT_APPLICATION_INIT, "Application Initialization" },
		};

		public IISCfg7(IMsi MsiObj)
			: base(MsiObj)
		{
		}

		public override bool VerifyRequiredComponents(out List<string> MissingComponents)
		{
			return CheckComponents(new String[] { COMPONENT_STATICCONTENT, COMPONENT_HTTPREDIRECTION }, out MissingComponents);
		}

		/// <summary>
		/// A component is present when its value in the Components key is non-zero; the missing
		/// ones are listed by description.
		/// </summary>
		protected bool CheckComponents(string[] Components, out List<string> MissingComponents)
		{
			MissingComponents = new List<string>();
			using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components"))
			{
				foreach (string component in Components)
				{
					if (Convert.ToInt32(key?.GetValue(component) ?? 0) == 0)
					{
						MissingComponents.Add(ComponentDescriptions.TryGetValue(component, out string description) ? description : component);
					}
				}
			}
			msi.Log("Missing IIS components: {0}", string.Join(", ", MissingComponents));
			return MissingComponents.Count == 0;
		}
	}
}
