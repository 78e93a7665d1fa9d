/*
 * Thrown by SecurityLaunch.Run when shutdown is set and the port holder reports the same identity.
 */
using System;

namespace EvmeTor.Simple.Exceptions
{
    /// <summary>
    /// 相同身份的程序已经在运行.
    /// </summary>
    public class MultiOpenException : Exception
    {
        public MultiOpenException(string message) : base(message) { }
    }
}
