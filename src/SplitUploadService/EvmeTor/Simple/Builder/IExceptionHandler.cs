/*
 * Defines the callback that receives exceptions forwarded by MQExceptionEmitter.
 */
using System;

namespace EvmeTor.Simple.Builder;

public interface IExceptionHandler
{ 

   void  HandleException(Exception exception);

}
