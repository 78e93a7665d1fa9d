/*
 * Base class for exception handlers. Subclasses must supply both unhandled-exception callbacks,
 * while HandleException, which MQExceptionEmitter calls, does nothing unless overridden.
 */
using System;

namespace EvmeTor.Simple.Builder;

public abstract class MQExceptionHandler : IExceptionHandler
{
    public abstract void UIThreadUnhandledExceptionHandler(object sender, System.Threading.ThreadExceptionEventArgs e);
    

    public abstract void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e) ;
   

    public virtual void HandleException(Exception exception)
    {
    }
}
