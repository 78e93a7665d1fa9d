/*
 * Formats unhandled exceptions from the UI thread and from the rest of the application domain into
 * a message and appends it to a log file. MQApplication.UseGlobalException attaches both handlers.
 * If writing the log fails, a message box is shown instead.
 */
using System;
using System.IO;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Forms;

namespace EvmeTor.Simple.Builder
{

    public static class ErrorHandler
    {
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            string errorMsg = "Unhandled Exception occurred: " + ex.Message + "\nStack Trace: " + ex.StackTrace;
            LogError(errorMsg);
        }

        public static void UIThreadUnhandledExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            string errorMsg = "UI Thread Unhandled Exception occurred: " + ex.Message + "\nStack Trace: " + ex.StackTrace;
            LogError(errorMsg);
        }

        private static void LogError(string errorMsg)
        {
            try
            {
                // The relative path resolves against the process's current working directory.
                // Passing true opens the file in append mode, so earlier entries are kept.
                using (StreamWriter writer = new StreamWriter("error.log", true))
                {
                    writer.WriteLine(DateTime.Now.ToString() + " - " + errorMsg);
                }
            }
            catch (Exception logEx)
            {
                MessageBox.Show("Fatal error occurred. Please contact support.", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
