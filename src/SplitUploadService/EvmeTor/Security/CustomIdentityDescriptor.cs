/*
 * Carries the identity SecurityLaunch compares once UseCustomIdentity is on.
 */
namespace EvmeTor.Security
{
    /// <summary>
    /// 自定义程序身份.
    /// </summary>
    public class CustomIdentityDescriptor
    {
        public string CustomIdentityId { get; set; }
    }
}
