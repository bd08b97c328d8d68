// Namespaces that the files of this assembly import but that hold none of its types.
namespace Proxy.Common.Constants { }
namespace Proxy.Common.Exceptions { }
namespace Proxy.Common.Extensions { }
namespace Proxy.Entity.Core { }
namespace Proxy.Entity.DeviceManagement { }
namespace Proxy.Entity.Gateway { }
namespace Proxy.Entity.Version1 { }
namespace Proxy.Entity.Web.UserModeProfiles { }
