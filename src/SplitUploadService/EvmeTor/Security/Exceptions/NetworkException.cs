/*
 * Exception that carries only a caller-supplied message and adds no members.
 */
using System;

namespace EvmeTor.Security.Exceptions
{
	public class NetworkException : Exception
	{
        public NetworkException(string message) : base(message) { }
    }
}
