namespace EvmeTor.Market.Core
{
    /// <summary>
    /// 数据服务配置的基类.
    /// </summary>
    public abstract class MGConfig
    {
    }
}
