/*
 * Checks that a control's trimmed text is non-empty; if it is empty, it builds the message through
 * the callback, shows it in a warning box, focuses the control and throws to abort the caller.
 */
using System;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Util
{

    public class ValidationRequires
    {

        public static void NotNullOrEmpty(Control control, Func<string> callback)
        {
            string value = control.Text.Trim();
            if (string.IsNullOrEmpty(value))
            {
                string message = callback.Invoke();
                MessageBox.Show(message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                control.Focus();
                throw new Exception(message);
            }
        }
    }

}
