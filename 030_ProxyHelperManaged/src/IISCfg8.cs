using System;
using System.Collections.Generic;

namespace ProxyHelperManaged
{
	/// <summary>
	/// Adds the IIS 8 feature names on top of those inherited from IISCfg7; construction logs
	/// through the same msi object the base class holds.
	/// </summary>
	public class IISCfg8 : IISCfg7
	{
		public const string COMPONENT_ASPNET45 = "ASPNET45";
		public const string COMPONENT_WEBSOCKETS = "WebSockets";
		public const string COMPONENT_STATIC_COMPRESSION = "HttpCompressionStatic";
		public const string COMPONENT_DYNAMIC_COMPRESSION = "HttpCompressionDynamic";
		public const string COMPONENT_APPLICATION_INIT = "AppWarmUp";

		public IISCfg8(IMsi MsiObj)
			: base(MsiObj)
		{
			msi.Log("Created IIS 8 configuration object");
		}

		/// <summary>
		/// Check whether IIS components meet the minimum required setup for the product
		/// </summary>
		/// <param name="MissingComponents">
		/// The List<string> elements are human-readable descriptions, not COMPONENT_ names
		/// </param>
		public override bool VerifyRequiredComponents(out List<string> MissingComponents)
		{
			// ASP.NET 4.5, WebSockets, both compression modules and application warm-up are
			// required on top of the two inherited components; dropping one from this array stops
			// it being reported as missing.
			return base.CheckComponents(
					new String[]
					{
						COMPONENT_ASPNET45,
						COMPONENT_STATICCONTENT,
						COMPONENT_HTTPREDIRECTION,
						COMPONENT_WEBSOCKETS,
						COMPONENT_STATIC_COMPRESSION,
						COMPONENT_DYNAMIC_COMPRESSION,
						COMPONENT_APPLICATION_INIT
					},
					out MissingComponents
					);
		}
	}

}
