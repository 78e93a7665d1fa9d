/*
 * Declares the configuration switches that MQApplication exposes, to be set before Run is called.
 */
using System.Reflection.Emit;
using EvmeTor.Security;

namespace EvmeTor.Simple.Builder;


public interface ISimpleBuilder
{
    void UseMainWindow(IMutilOpenApp form);

    void UseSingleOnLAN();

    void UseCustomIdentity();
}
