/*
 * Declares managed mirrors of HTTP Server API service-configuration IDs, query types and URL ACL
 * query and set records; enum values count up from zero, so member order must follow the native
 * numbering.
 */
using System;

namespace ProxyHelperManaged
{
	public enum HTTP_SERVICE_CONFIG_ID
	{
		HttpServiceConfigIPListenList = 0,
		HttpServiceConfigSSLCertInfo,
		HttpServiceConfigUrlAclInfo,
		HttpServiceConfigTimeout,
		HttpServiceConfigCache,
		HttpServiceConfigSslSniCertInfo,
		/// <summary>
		/// Max ends the enum as a bound rather than a configuration to set.
		/// </summary>
		HttpServiceConfigMax
	}

	enum HTTP_SERVICE_CONFIG_QUERY_TYPE
	{
		HttpServiceConfigQueryExact = 0,
		HttpServiceConfigQueryNext,
		HttpServiceConfigQueryMax
	}

	struct HTTP_SERVICE_CONFIG_URLACL_QUERY
	{
		public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
		public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
		public UInt32 dwToken;
	}

	struct HTTP_SERVICE_CONFIG_URLACL_SET
	{
		public HTTP_SERVICE_CONFIG_URLACL_KEY KeyDesc;
		public HTTP_SERVICE_CONFIG_URLACL_PARAM ParamDesc;
	}
}
