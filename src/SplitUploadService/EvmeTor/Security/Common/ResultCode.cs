/*
 * Lists result outcomes for CommResult: each member's Description gives the code string and
 * ResultMessage gives the default message text.
 */
using System.ComponentModel;

namespace EvmeTor.Security.Common
{
    public enum ResultCode
    {
        [ResultMessage("success.")]
        [Description("0")]
        Success,

        [ResultMessage("Fail any.")]
        [Description("100")]
        Error1,

        [ResultMessage("Custom error.")]
        [Description("101")]
        CUSTOM_ERROR = 99,

        [ResultMessage("Subscription failure.")]
        [Description("200")]
        FAIL_SUBSCRIBE = 2,

        [ResultMessage("params error")]
        [Description("500")]
        PARAMS_ERROR = 5,

        /// <summary>
        /// Implicitly numbered 6 because it follows PARAMS_ERROR = 5; its code string is also "6".
        /// </summary>
        [ResultMessage("A unique identifier is in use.")]
        [Description("6")]
        NOT_UNIQUE
    }
}
