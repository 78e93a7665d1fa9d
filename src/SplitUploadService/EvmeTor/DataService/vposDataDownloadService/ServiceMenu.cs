using System.ComponentModel;

namespace EvmeTor.DataService.vposDataDownloadService
{
    /// <summary>
    /// 服务的窗口 (服务菜单中的项, Description 为菜单文字)
    /// </summary>
    public enum ServiceMenu
    {
        /// <summary>
        /// Menu text comes from Description, so renaming a member leaves the menu unchanged.
        /// </summary>
        [Description("Setting")]
        Config,

        [Description("Fix missing transactions")]
        FixedTran,
    }
}
