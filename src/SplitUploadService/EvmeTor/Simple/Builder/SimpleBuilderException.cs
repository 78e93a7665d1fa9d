/*
 * Thrown by MQApplication when the custom identity setup lacks a descriptor or an identity id.
 */
using System;

namespace EvmeTor.Simple.Builder
{
    public class SimpleBuilderException : Exception
    {
        public SimpleBuilderException(string message) : base(message)
        {
        }
    }
}
