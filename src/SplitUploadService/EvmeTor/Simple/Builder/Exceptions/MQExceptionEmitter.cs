/*
 * Keeps one process-wide emitter that forwards exceptions to a single bound IExceptionHandler.
 * SimpleWindow.UseCustomExceptionHandler binds the handler, and OnProcess passes each exception on
 * to it.
 */
using System;

namespace EvmeTor.Simple.Builder.Exceptions
{
    public class MQExceptionEmitter
    {

        private IExceptionHandler exceptionHandler = null;

        private static MQExceptionEmitter _instance;
        public static MQExceptionEmitter GetInstance()
        {
            if (_instance == null)
            {
                if (_instance == null)
                {
                    _instance = new MQExceptionEmitter();
                }
            }
            return _instance;
        }


        public void OnProcess(Exception ex)
        {

            // If no handler has been bound, OnProcess drops the exception without any notice.
            if (exceptionHandler != null)
            {

                exceptionHandler.HandleException(ex);
            }
        }

        public void Bind(IExceptionHandler exceptionHandler)
        {

            // A later Bind replaces the previous handler rather than adding a second one.
            this.exceptionHandler = exceptionHandler;

        }
    }
}
