/*
 * Reads and changes IIS configuration for a named web site. Reads go through a
 * Microsoft.Web.Administration ServerManager: ReadWebSiteInfo builds a WebSiteModel from the site,
 * its "/" and "/pim" applications and each binding, and asks CertificateHelper about each https
 * certificate. Binding changes go instead through IISCfg, which is created with a LoggingHelper so
 * its messages reach the proxy log. Thumbprints move between the two as lowercase hex strings and
 * byte arrays through the two static converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProxyHelperManaged;
using PrxCertificateLib;

namespace ProxyServerConfigUtil
{
    public class IISConfigHelper
    {
        /// <summary>
        /// Performs all binding changes. Its log output is routed through the LoggingHelper given
        /// at creation.
        /// </summary>
        ProxyHelperManaged.IISCfg _iisCfg;
        /// <summary>
        /// Used only by ReadWebSiteInfo; ReadAppPoolIdentity creates its own ServerManager.
        /// </summary>
        Microsoft.Web.Administration.ServerManager _server;

        public IISConfigHelper()
        {
            _server = new Microsoft.Web.Administration.ServerManager();
            _iisCfg = ProxyHelperManaged.IISCfg.CreateInstance(new LoggingHelper());
        }

        /// <summary>
        /// Returns null when no site name equals _webSiteName under a case-sensitive comparison.
        /// Otherwise SiteApplicationRoot and SiteApplicationPIM are set only when an application
        /// with path "/" or "/pim" exists, and SiteBindings gets one entry per binding.
        /// </summary>
        public WebSiteModel ReadWebSiteInfo(string _webSiteName, CertificateHelper _certHelper)
        {
            WebSiteModel _WebSiteModel = null;

            Microsoft.Web.Administration.Site _webSite = _server.Sites.Where(p => p.Name.Equals(_webSiteName)).FirstOrDefault();
            if (_webSite != null)
            {
                Microsoft.Web.Administration.Site _msi_Site = _webSite;
                _WebSiteModel = new WebSiteModel();
                _WebSiteModel.SiteName = _msi_Site.Name;
                _WebSiteModel.SiteId = _msi_Site.Id;

                Microsoft.Web.Administration.Application _application = _msi_Site.Applications.Where(p => p.Path.Equals("/")).FirstOrDefault();
                if (_application != null)
                {
                    Microsoft.Web.Administration.Application _msi_Site_Application = _application;
                    WebApplicationModel _LocalSiteApplicationRoot = new WebApplicationModel();
                    _LocalSiteApplicationRoot.Path = _msi_Site_Application.Path;
                    // Indexes the first virtual directory, so an application without one throws
                    // here.
                    _LocalSiteApplicationRoot.PhysicalPath = _msi_Site_Application.VirtualDirectories[0].PhysicalPath;
                    _LocalSiteApplicationRoot.ApplicationPoolName = _msi_Site_Application.ApplicationPoolName;
                    _LocalSiteApplicationRoot.EnabledProtocols = _msi_Site_Application.EnabledProtocols;

                    _WebSiteModel.SiteApplicationRoot = _LocalSiteApplicationRoot;
                }

                _application = _msi_Site.Applications.Where(p => p.Path.Equals("/pim")).FirstOrDefault();
                if (_application != null)
                {
                    Microsoft.Web.Administration.Application _msi_Site_Application = _application;
                    WebApplicationModel _LocalSiteApplicationPIM = new WebApplicationModel();
                    _LocalSiteApplicationPIM.Path = _msi_Site_Application.Path;
                    _LocalSiteApplicationPIM.PhysicalPath = _msi_Site_Application.VirtualDirectories[0].PhysicalPath;
                    _LocalSiteApplicationPIM.ApplicationPoolName = _msi_Site_Application.ApplicationPoolName;
                    _LocalSiteApplicationPIM.EnabledProtocols = _msi_Site_Application.EnabledProtocols;

                    _WebSiteModel.SiteApplicationPIM = _LocalSiteApplicationPIM;
                }

                var _bindings = _msi_Site.Bindings;
                List<WebSiteBindingModel> _WebSiteBindingList = new List<WebSiteBindingModel>();
                foreach (Microsoft.Web.Administration.Binding _binding in _bindings)
                {
                    WebSiteBindingModel _LocalWebSiteBindingModel = new WebSiteBindingModel();
                    _LocalWebSiteBindingModel.BindingInformation = _binding.BindingInformation;
                    // Port stays 0 when the binding has no parsed endpoint.
                    if (_binding.EndPoint != null)
                    {
                        _LocalWebSiteBindingModel.Port = _binding.EndPoint.Port;
                    }
                    _LocalWebSiteBindingModel.Host = _binding.Host;
                    _LocalWebSiteBindingModel.Protocol = _binding.Protocol;

                    // Only https bindings, compared case-sensitively and carrying a certificate
                    // hash, get a thumbprint, store name and certificate details; the lookup
                    // passes a null FQDN.
                    if (_binding.Protocol.Equals("https") && _binding.CertificateHash != null)
                    {
                        _LocalWebSiteBindingModel.CertificateThumbPrint = ByteArrayToThumbPrintString(_binding.CertificateHash);
                        _LocalWebSiteBindingModel.CertificateStoreName = _binding.CertificateStoreName;

                        _LocalWebSiteBindingModel.certInfo = _certHelper.GetCertificateInfo(_LocalWebSiteBindingModel.CertificateThumbPrint, null);

                    }

                    _WebSiteBindingList.Add(_LocalWebSiteBindingModel);
                }
                _WebSiteModel.SiteBindings = _WebSiteBindingList;
            }

            return _WebSiteModel;
        }

        /// <summary>
        /// Maps the pool's identity type to an account name. ApplicationPoolIdentity gives "IIS
        /// AppPool\&lt;pool&gt;", the three built-in types give fixed names, and SpecificUser gives
        /// the configured user name. Returns null when the lookup throws, the pool is missing, or
        /// the type is none of these. It uses its own ServerManager, which shadows the field.
        /// </summary>
        public string ReadAppPoolIdentity(string poolName)
        {
            Microsoft.Web.Administration.ServerManager _server = new Microsoft.Web.Administration.ServerManager();

            Microsoft.Web.Administration.ApplicationPool _pool;
            try
            {
                _pool = _server.ApplicationPools[poolName];
            }
            catch (Exception)
            {
                return null;
            }

            if (_pool == null)
            {
                return null;
            }

            if (_pool.ProcessModel.IdentityType == Microsoft.Web.Administration.ProcessModelIdentityType.ApplicationPoolIdentity)
            {
                // Example: pool "DefaultAppPool" gives "IIS AppPool\DefaultAppPool".
                return String.Format(@"IIS AppPool\{0}", poolName);
            }
            else if (_pool.ProcessModel.IdentityType == Microsoft.Web.Administration.ProcessModelIdentityType.LocalService)
            {
                return @"NT AUTHORITY\LocalService";
            }
            else if (_pool.ProcessModel.IdentityType == Microsoft.Web.Administration.ProcessModelIdentityType.LocalSystem)
            {
                return @".\LocalSystem";
            }
            else if (_pool.ProcessModel.IdentityType == Microsoft.Web.Administration.ProcessModelIdentityType.NetworkService)
            {
                return @"NT AUTHORITY\NetworkService";
            }
            else if (_pool.ProcessModel.IdentityType == Microsoft.Web.Administration.ProcessModelIdentityType.SpecificUser)
            {
                return _pool.ProcessModel.UserName;
            }

            return null;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte with no separators, so {0x0A, 0xFF} becomes
        /// "0aff".
        /// </summary>
        public static string ByteArrayToThumbPrintString(byte[] ba)
        {
            StringBuilder thumbPrintStr = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                thumbPrintStr.AppendFormat("{0:x2}", b);
            }
            return thumbPrintStr.ToString();
        }

        /// <summary>
        /// Inverse of ByteArrayToThumbPrintString: each pair of hex digits, in either case, becomes
        /// one byte, so "0aFF" gives {0x0A, 0xFF}. The string must hold an even number of hex
        /// digits with no spaces, or Substring or byte.Parse throws.
        /// </summary>
        public static byte[] ThumbprintStringToByteArray(string Thumbprint)
        {
            byte[] _thumbPrintBytes = new byte[Thumbprint.Length / 2];
            for (int i = 0; i < Thumbprint.Length; i += 2)
            {
                _thumbPrintBytes[i / 2] = byte.Parse(Thumbprint.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return _thumbPrintBytes;
        }

        /// <summary>
        /// Always binds https on the given port, and a null or empty thumbprint is passed as null
        /// bytes. The port goes through int.Parse, so non-numeric text throws before IISCfg is
        /// called.
        /// </summary>
        public void AddWebSiteBinding(string _webSiteName, string _port, string thumbprint)
        {
            _iisCfg.AddWebSitePortBinding(_webSiteName, "https", int.Parse(_port), String.IsNullOrEmpty(thumbprint) ? null : ThumbprintStringToByteArray(thumbprint));
        }

        /// <summary>
        /// Removes only the https binding on that port; bindings with other protocols on the same
        /// port are not named.
        /// </summary>
        public void RemoveWebSiteBinding(string _webSiteName, string _port)
        {
            _iisCfg.RemoveWebSitePortBinding(_webSiteName, "https", int.Parse(_port));
        }

        /// <summary>
        /// With a null or empty thumbprint nothing changes. Otherwise it makes the same
        /// AddWebSitePortBinding call as AddWebSiteBinding, with the new certificate bytes.
        /// </summary>
        public void AlterWebSiteBinding(string _webSiteName, string _port, string certThumbprint)
        {
            if (!String.IsNullOrEmpty(certThumbprint))
            {
                _iisCfg.AddWebSitePortBinding(_webSiteName, "https", int.Parse(_port), ThumbprintStringToByteArray(certThumbprint));
            }
        }
    }
}
