/*
 * Declares the callbacks run when another instance with the same identity starts, plus the
 * identity descriptor and startup port.
 */
using EvmeTor.Security;

namespace EvmeTor.Security
{
    public interface IMutilOpenApp
    {

        /**
 * 当第二个相同身份的程序启动时调用.
 * 需要手动关闭自身内容的工具。
 */
        void OnForceExit();

        /**
         * 当第二个相同身份程序启动时调用.启动当前正在运行的.
         */
        void OnLaunchApp();

        CustomIdentityDescriptor GetIdentityDescriptor();

        /**
         * 获取启动端口.
         */
        int GetPort();
    }
}
