namespace Proxy.Data
{
    /// <summary>
    /// The data manager the SDK's setting helpers hold; its calls are those of ProxyDataManager.
    /// </summary>
    public class PrxSettingDataManager : ProxyDataManager
    {
    }
}
