// Namespaces that Program.cs and Debug.cs import and use no type of.
namespace Proxy.PIMCoreDB
{
}

namespace WebApp.Infrastructure.Models
{
}
