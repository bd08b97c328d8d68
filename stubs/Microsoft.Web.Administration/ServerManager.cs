// Stand-in for Microsoft.Web.Administration (ServerManager and the sites, bindings, applications,
// application pools and configuration sections it reads and writes). IIS is not available here:
// the configuration lives in one XML file shaped like applicationHost.config, read when a
// ServerManager is created and written by CommitChanges and by the Start/Stop calls.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4,
    }

    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1,
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4,
    }

    public class ServerManager : IDisposable
    {
        /// <summary>
        /// The file that holds the configuration; PROXY_IIS_CONFIG names it, else a file in the
        /// temporary folder.
        /// </summary>
        public static string ConfigurationFile { get; set; } = Environment.GetEnvironmentVariable("PROXY_IIS_CONFIG")
            ?? Path.Combine(Path.GetTempPath(), "iis", "applicationHost.xml");

        private readonly XElement sections;

        public SiteCollection Sites { get; }

        public ApplicationPoolCollection ApplicationPools { get; }

        public ServerManager()
        {
            Sites = new SiteCollection(this);
            ApplicationPools = new ApplicationPoolCollection(this);
            XElement root = File.Exists(ConfigurationFile) ? XElement.Load(ConfigurationFile) : new XElement("configuration");
            foreach (XElement p in root.Elements("applicationPools").Elements("add"))
            {
                XElement pm = p.Element("processModel") ?? new XElement("processModel");
                ApplicationPool pool = ApplicationPools.Add((string)p.Attribute("name"));
                pool.ManagedRuntimeVersion = (string)p.Attribute("managedRuntimeVersion") ?? "v4.0";
                pool.ManagedPipelineMode = Parse<ManagedPipelineMode>(p.Attribute("managedPipelineMode"));
                pool.Enable32BitAppOnWin64 = (bool?)p.Attribute("enable32BitAppOnWin64") ?? false;
                pool.AutoStart = (bool?)p.Attribute("autoStart") ?? true;
                pool.State = Parse<ObjectState>(p.Attribute("state"), ObjectState.Started);
                pool.ProcessModel.IdentityType = Parse<ProcessModelIdentityType>(pm.Attribute("identityType"), ProcessModelIdentityType.ApplicationPoolIdentity);
                pool.ProcessModel.UserName = (string)pm.Attribute("userName") ?? "";
                pool.ProcessModel.IdleTimeout = (TimeSpan?)pm.Attribute("idleTimeout") ?? TimeSpan.FromMinutes(20);
                pool.ProcessModel.LoadUserProfile = (bool?)pm.Attribute("loadUserProfile") ?? false;
                pool.Recycling.PeriodicRestart.Time = (TimeSpan?)p.Element("recycling")?.Attribute("time") ?? TimeSpan.FromMinutes(1740);
            }
            foreach (XElement s in root.Elements("sites").Elements("site"))
            {
                Site site = new Site(this) { Name = (string)s.Attribute("name"), Id = (long)s.Attribute("id"), State = Parse<ObjectState>(s.Attribute("state"), ObjectState.Started) };
                foreach (XElement a in s.Elements("application"))
                {
                    Application app = new Application { Path = (string)a.Attribute("path"), ApplicationPoolName = (string)a.Attribute("applicationPool") ?? "", EnabledProtocols = (string)a.Attribute("enabledProtocols") ?? "http" };
                    foreach (XElement v in a.Elements("virtualDirectory"))
                    {
                        app.VirtualDirectories.Add(new VirtualDirectory { Path = (string)v.Attribute("path"), PhysicalPath = (string)v.Attribute("physicalPath") });
                    }
                    site.Applications.Add(app);
                }
                foreach (XElement b in s.Elements("bindings").Elements("binding"))
                {
                    string hash = (string)b.Attribute("certificateHash");
                    site.Bindings.Add(new Binding
                    {
                        Protocol = (string)b.Attribute("protocol"),
                        BindingInformation = (string)b.Attribute("bindingInformation"),
                        CertificateHash = string.IsNullOrEmpty(hash) ? null : Enumerable.Range(0, hash.Length / 2).Select(i => Convert.ToByte(hash.Substring(i * 2, 2), 16)).ToArray(),
                        CertificateStoreName = (string)b.Attribute("certificateStoreName"),
                    });
                }
                Sites.Add(site);
            }
            sections = root.Element("sections") ?? new XElement("sections");
        }

        private static T Parse<T>(XAttribute attribute, T missing = default(T)) where T : struct
        {
            return attribute == null ? missing : (T)Enum.Parse(typeof(T), attribute.Value);
        }

        public void CommitChanges()
        {
            XElement root = new XElement("configuration",
                new XElement("applicationPools", ApplicationPools.Select(p => new XElement("add",
                    new XAttribute("name", p.Name),
                    new XAttribute("managedRuntimeVersion", p.ManagedRuntimeVersion ?? ""),
                    new XAttribute("managedPipelineMode", p.ManagedPipelineMode),
                    new XAttribute("enable32BitAppOnWin64", p.Enable32BitAppOnWin64),
                    new XAttribute("autoStart", p.AutoStart),
                    new XAttribute("state", p.State),
                    new XElement("processModel",
                        new XAttribute("identityType", p.ProcessModel.IdentityType),
                        new XAttribute("userName", p.ProcessModel.UserName ?? ""),
                        new XAttribute("idleTimeout", p.ProcessModel.IdleTimeout),
                        new XAttribute("loadUserProfile", p.ProcessModel.LoadUserProfile)),
                    new XElement("recycling", new XAttribute("time", p.Recycling.PeriodicRestart.Time))))),
                new XElement("sites", Sites.Select(s => new XElement("site",
                    new XAttribute("name", s.Name),
                    new XAttribute("id", s.Id),
                    new XAttribute("state", s.State),
                    s.Applications.Select(a => new XElement("application",
                        new XAttribute("path", a.Path),
                        new XAttribute("applicationPool", a.ApplicationPoolName ?? ""),
                        new XAttribute("enabledProtocols", a.EnabledProtocols ?? ""),
                        a.VirtualDirectories.Select(v => new XElement("virtualDirectory", new XAttribute("path", v.Path), new XAttribute("physicalPath", v.PhysicalPath ?? ""))))),
                    new XElement("bindings", s.Bindings.Select(b => new XElement("binding",
                        new XAttribute("protocol", b.Protocol),
                        new XAttribute("bindingInformation", b.BindingInformation),
                        new XAttribute("certificateHash", b.CertificateHash == null ? "" : string.Concat(b.CertificateHash.Select(x => x.ToString("x2")))),
                        new XAttribute("certificateStoreName", b.CertificateStoreName ?? ""))))))),
                sections);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigurationFile)));
            root.Save(ConfigurationFile);
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(sections, null);
        }

        public Configuration GetWebConfiguration(string siteName, string virtualPath)
        {
            return new Configuration(sections, siteName + virtualPath);
        }

        public void Dispose()
        {
        }
    }

    public class SiteCollection : Collection<Site>
    {
        private readonly ServerManager manager;

        internal SiteCollection(ServerManager manager)
        {
            this.manager = manager;
        }

        public Site this[string name]
        {
            get { return this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// A new site with the next free id, an http binding on the port and a root application.
        /// </summary>
        public Site Add(string name, string physicalPath, int port)
        {
            Site site = new Site(manager) { Name = name, Id = Count == 0 ? 1 : this.Max(s => s.Id) + 1, State = ObjectState.Started };
            site.Bindings.Add(string.Format("*:{0}:", port), "http");
            Application root = new Application { Path = "/", ApplicationPoolName = "DefaultAppPool", EnabledProtocols = "http" };
            root.VirtualDirectories.Add(new VirtualDirectory { Path = "/", PhysicalPath = physicalPath });
            site.Applications.Add(root);
            Add(site);
            return site;
        }
    }

    public class Site
    {
        private readonly ServerManager manager;

        internal Site(ServerManager manager)
        {
            this.manager = manager;
        }

        public string Name { get; set; }
        public long Id { get; set; }
        public ObjectState State { get; set; }
        public BindingCollection Bindings { get; } = new BindingCollection();
        public ApplicationCollection Applications { get; } = new ApplicationCollection();

        public ObjectState Stop()
        {
            State = ObjectState.Stopped;
            manager.CommitChanges();
            return State;
        }
    }

    public class BindingCollection : Collection<Binding>
    {
        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            Binding binding = new Binding { BindingInformation = bindingInformation, Protocol = bindingProtocol };
            Add(binding);
            return binding;
        }

        public Binding Add(string bindingInformation, byte[] certificateHash, string certificateStoreName)
        {
            Binding binding = new Binding { BindingInformation = bindingInformation, Protocol = "https", CertificateHash = certificateHash, CertificateStoreName = certificateStoreName };
            Add(binding);
            return binding;
        }
    }

    /// <summary>
    /// BindingInformation is "address:port:host", with "*" for every address; bindings of other
    /// protocols than http and https (net.tcp, net.pipe, ...) have no EndPoint, as in IIS.
    /// </summary>
    public class Binding
    {
        public string Protocol { get; set; }
        public string BindingInformation { get; set; }
        public byte[] CertificateHash { get; set; }
        public string CertificateStoreName { get; set; }

        public IPEndPoint EndPoint
        {
            get
            {
                if (Protocol != "http" && Protocol != "https")
                {
                    return null;
                }
                string[] parts = BindingInformation.Split(':');
                return new IPEndPoint(parts[0] == "*" || parts[0] == "" ? IPAddress.Any : IPAddress.Parse(parts[0]), int.Parse(parts[1]));
            }
        }

        public string Host
        {
            get { return BindingInformation.Split(':').ElementAtOrDefault(2) ?? ""; }
        }
    }

    public class ApplicationCollection : Collection<Application>
    {
        public Application this[string path]
        {
            get { return this.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class Application
    {
        public string Path { get; set; }
        public string ApplicationPoolName { get; set; }
        public string EnabledProtocols { get; set; }
        public VirtualDirectoryCollection VirtualDirectories { get; } = new VirtualDirectoryCollection();
    }

    public class VirtualDirectoryCollection : Collection<VirtualDirectory>
    {
        public VirtualDirectory this[string path]
        {
            get { return this.FirstOrDefault(v => v.Path == path); }
        }
    }

    public class VirtualDirectory
    {
        public string Path { get; set; }
        public string PhysicalPath { get; set; }
    }

    public class ApplicationPoolCollection : Collection<ApplicationPool>
    {
        private readonly ServerManager manager;

        internal ApplicationPoolCollection(ServerManager manager)
        {
            this.manager = manager;
        }

        public ApplicationPool this[string name]
        {
            get { return this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public ApplicationPool Add(string name)
        {
            ApplicationPool pool = new ApplicationPool(manager) { Name = name };
            Add(pool);
            return pool;
        }
    }

    public class ApplicationPool
    {
        private readonly ServerManager manager;

        internal ApplicationPool(ServerManager manager)
        {
            this.manager = manager;
        }

        public string Name { get; set; }
        public string ManagedRuntimeVersion { get; set; } = "v4.0";
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
        public bool Enable32BitAppOnWin64 { get; set; }
        public bool AutoStart { get; set; } = true;
        public ObjectState State { get; set; } = ObjectState.Started;
        public ApplicationPoolProcessModel ProcessModel { get; } = new ApplicationPoolProcessModel();
        public ApplicationPoolRecycling Recycling { get; } = new ApplicationPoolRecycling();

        /// <summary>
        /// IIS starts the pool's worker processes; there are none here, so the pool is marked
        /// started in the file.
        /// </summary>
        public ObjectState Start()
        {
            State = ObjectState.Started;
            manager.CommitChanges();
            return State;
        }

        /// <summary>
        /// IIS replaces the worker processes of a started pool and refuses a stopped one.
        /// </summary>
        public ObjectState Recycle()
        {
            if (State != ObjectState.Started)
            {
                throw new InvalidOperationException(string.Format("Application pool '{0}' is not started", Name));
            }
            return State;
        }
    }

    /// <summary>
    /// The password is kept in memory only; the file never holds it.
    /// </summary>
    public class ApplicationPoolProcessModel
    {
        public ProcessModelIdentityType IdentityType { get; set; } = ProcessModelIdentityType.ApplicationPoolIdentity;
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromMinutes(20);
        public bool LoadUserProfile { get; set; }
    }

    public class ApplicationPoolRecycling
    {
        public ApplicationPoolPeriodicRestart PeriodicRestart { get; } = new ApplicationPoolPeriodicRestart();
    }

    public class ApplicationPoolPeriodicRestart
    {
        public TimeSpan Time { get; set; } = TimeSpan.FromMinutes(1740);
    }

    /// <summary>
    /// Sections are kept as &lt;section path="..." location="..." attribute="value" /&gt;.
    /// </summary>
    public class Configuration
    {
        private readonly XElement sections;
        private readonly string defaultLocation;

        internal Configuration(XElement sections, string defaultLocation)
        {
            this.sections = sections;
            this.defaultLocation = defaultLocation;
        }

        public ConfigurationSection GetSection(string sectionPath)
        {
            return GetSection(sectionPath, defaultLocation);
        }

        /// <summary>
        /// Null when the file holds no such section.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement e = sections.Elements("section").FirstOrDefault(s => (string)s.Attribute("path") == sectionPath && (string)s.Attribute("location") == locationPath);
            return e == null ? null : new ConfigurationSection(e);
        }
    }

    /// <summary>
    /// Attribute text reads back as bool, int or string.
    /// </summary>
    public class ConfigurationSection
    {
        private readonly XElement element;

        internal ConfigurationSection(XElement element)
        {
            this.element = element;
        }

        public object this[string attributeName]
        {
            get { return GetAttributeValue(attributeName); }
        }

        public object GetAttributeValue(string attributeName)
        {
            string text = (string)element.Attribute(attributeName);
            if (bool.TryParse(text, out bool b)) return b;
            if (int.TryParse(text, out int i)) return i;
            return text;
        }
    }
}
