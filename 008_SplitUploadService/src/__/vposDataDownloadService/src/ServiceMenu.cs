namespace EvmeTor.DataService.vposDataDownloadService
{
    /// <summary>
    /// 服务的窗口 (服务菜单中的项)
    /// </summary>
    public enum ServiceMenu
    {
        Config,
    }
}
