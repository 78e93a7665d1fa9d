/*
 * The two states an upload service reports: Description holds the short lowercase status value,
 * and Display Name holds the sentence shown for it.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace EvmeTor.DataService.vposDataUploadService.Enums
{
    /// <summary>
    /// 服务状态 (Description: 状态值, Display: 提示)
    /// </summary>
    public enum ServiceStatus
    {
        [Description("start")]
        [Display(Name = "The upload service has started.")]
        Start,

        [Description("stop")]
        [Display(Name = "The upload service has stopped.")]
        Stop,
    }
}
