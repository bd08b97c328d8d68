// Namespaces that the files of this assembly import but that hold none of its types.
namespace Proxy.Cache { }
namespace Proxy.Interfaces { }
namespace Proxy.Common.Security { }
namespace Proxy.Common.Extension { }
namespace Proxy.Config.DataManager.Entities { }
namespace Proxy.Config.DataManager.Interfaces { }
namespace Proxy.Data.Databases { }
namespace Proxy.Entity.Hosts { }
namespace Proxy.Entity.Sessions { }
namespace Proxy.Entity.Resolutions { }
