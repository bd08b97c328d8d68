using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.Administration;
using Microsoft.Win32;

namespace ProxyHelperManaged
{
	/// <summary>
	/// Configures the IIS web sites, bindings and application pools of the server products.
	/// CreateInstance picks the class for the installed IIS version; every change is committed
	/// before the call returns, and a site, application or pool that does not exist throws.
	/// </summary>
	public abstract class IISCfg
	{
		protected IMsi msi;

		protected IISCfg(IMsi MsiObj)
		{
			msi = MsiObj;
		}

		/// <summary>
		/// IIS 8 and later get IISCfg8, older or missing IIS gets IISCfg7.
		/// </summary>
		public static IISCfg CreateInstance(IMsi MsiObj)
		{
			int majorVersion = 0;
			using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\InetStp"))
			{
				majorVersion = Convert.ToInt32(key?.GetValue("MajorVersion") ?? 0);
			}
			MsiObj.Log("IIS major version: {0}", majorVersion);
			return majorVersion >= 8 ? new IISCfg8(MsiObj) : new IISCfg7(MsiObj);
		}

		/// <summary>
		/// Check whether IIS components meet the minimum required setup for the product
		/// </summary>
		public abstract bool VerifyRequiredComponents(out List<string> MissingComponents);

		private static Site GetSite(ServerManager server, string WebSiteName)
		{
			return server.Sites[WebSiteName] ?? throw new Exception(string.Format("Web site '{0}' does not exist", WebSiteName));
		}

		private static Site GetSite(ServerManager server, long WebSiteId)
		{
			return server.Sites.FirstOrDefault(s => s.Id == WebSiteId) ?? throw new Exception(string.Format("Web site #{0} does not exist", WebSiteId));
		}

		public void StopWebSite(string WebSiteName)
		{
			using (ServerManager server = new ServerManager())
			{
				GetSite(server, WebSiteName).Stop();
				msi.Log("Stopped web site '{0}'", WebSiteName);
			}
		}

		public long FindWebSiteId(string WebSiteName)
		{
			using (ServerManager server = new ServerManager())
			{
				return GetSite(server, WebSiteName).Id;
			}
		}

		/// <summary>
		/// Gives the site an https binding with the certificate on each port, in place of any
		/// https binding it had on that port.
		/// </summary>
		public void ConfigureWebSiteAsSSL(string WebSiteName, byte[] CertificateHash, List<long> Ports)
		{
			foreach (long port in Ports)
			{
				AddWebSitePortBinding(WebSiteName, "https", (int)port, CertificateHash);
			}
		}

		/// <summary>
		/// Replaces the site's binding of this protocol on this port; https bindings carry the
		/// certificate of the machine's personal store.
		/// </summary>
		public void AddWebSitePortBinding(string WebSiteName, string Protocol, int Port, byte[] CertificateHash)
		{
			using (ServerManager server = new ServerManager())
			{
				Site site = GetSite(server, WebSiteName);
				RemoveBindings(site, Protocol, Port);
				string bindingInformation = string.Format("*:{0}:", Port);
				if (Protocol == "https")
				{
					site.Bindings.Add(bindingInformation, CertificateHash, "My");
				}
				else
				{
					site.Bindings.Add(bindingInformation, Protocol);
				}
				server.CommitChanges();
				msi.Log("Web site '{0}' has binding {1} {2}", WebSiteName, Protocol, bindingInformation);
			}
		}

		public void RemoveWebSitePortBinding(string WebSiteName, string Protocol, int Port)
		{
			using (ServerManager server = new ServerManager())
			{
				RemoveBindings(GetSite(server, WebSiteName), Protocol, Port);
				server.CommitChanges();
			}
		}

		private void RemoveBindings(Site site, string Protocol, int Port)
		{
			foreach (Binding binding in site.Bindings.Where(b => b.Protocol == Protocol && b.EndPoint.Port == Port).ToList())
			{
				site.Bindings.Remove(binding);
				msi.Log("Removed binding {0} {1} of web site '{2}'", binding.Protocol, binding.BindingInformation, site.Name);
			}
		}

		public void SetWebSitePath(long WebSiteId, string PhysicalPath)
		{
			using (ServerManager server = new ServerManager())
			{
				GetSite(server, WebSiteId).Applications["/"].VirtualDirectories["/"].PhysicalPath = PhysicalPath;
				server.CommitChanges();
			}
		}

		public void DeleteWebSite(long WebSiteId)
		{
			using (ServerManager server = new ServerManager())
			{
				server.Sites.Remove(GetSite(server, WebSiteId));
				server.CommitChanges();
			}
		}

		/// <summary>
		/// Creates the .NET 4 integrated pool or updates it; it runs as the user when one is
		/// given, else as its own pool identity.
		/// </summary>
		public void CreateOrUpdateAppPool(string AppPoolName, bool Enable32Bit, string Username, string Password, bool LoadUserProfile)
		{
			using (ServerManager server = new ServerManager())
			{
				ApplicationPool pool = server.ApplicationPools[AppPoolName] ?? server.ApplicationPools.Add(AppPoolName);
				pool.ManagedRuntimeVersion = "v4.0";
				pool.ManagedPipelineMode = ManagedPipelineMode.Integrated;
				pool.Enable32BitAppOnWin64 = Enable32Bit;
				pool.ProcessModel.LoadUserProfile = LoadUserProfile;
				if (string.IsNullOrEmpty(Username))
				{
					pool.ProcessModel.IdentityType = ProcessModelIdentityType.ApplicationPoolIdentity;
				}
				else
				{
					pool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
					pool.ProcessModel.UserName = Username;
					pool.ProcessModel.Password = Password;
				}
				server.CommitChanges();
				msi.Log("Application pool '{0}' runs as {1} {2}", AppPoolName, pool.ProcessModel.IdentityType, Username);
			}
		}

		public void ConfigureWebApplicationAppPool(string WebSiteName, string WebApplicationPath, string AppPoolName)
		{
			using (ServerManager server = new ServerManager())
			{
				Application application = GetSite(server, WebSiteName).Applications[WebApplicationPath]
					?? throw new Exception(string.Format("Web site '{0}' has no application '{1}'", WebSiteName, WebApplicationPath));
				application.ApplicationPoolName = AppPoolName;
				server.CommitChanges();
				msi.Log("Application '{0}{1}' runs in pool '{2}'", WebSiteName, WebApplicationPath, AppPoolName);
			}
		}

		/// <summary>
		/// A pool that does not exist is left as it is.
		/// </summary>
		public void RemoveAppPool(string AppPoolName)
		{
			using (ServerManager server = new ServerManager())
			{
				ApplicationPool pool = server.ApplicationPools[AppPoolName];
				if (pool != null)
				{
					server.ApplicationPools.Remove(pool);
					server.CommitChanges();
					msi.Log("Removed application pool '{0}'", AppPoolName);
				}
			}
		}
	}
}
