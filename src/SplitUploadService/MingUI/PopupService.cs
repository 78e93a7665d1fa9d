/*
 * Asks a yes/no question in a modal message box and runs a callback only when the user picks Yes.
 */
using System;
using System.Windows.Forms;

namespace MingUI
{
    public interface IPopupService
    {
        void ShowMessageYesNo(string title, string message, Action onYes);
    }

    /// <summary>
    /// 询问框: 选 Yes 时执行 onYes
    /// </summary>
    public class PopupService : IPopupService
    {
        public void ShowMessageYesNo(string title, string message, Action onYes)
        {
            // Blocks until the box closes; No does nothing, and onYes may be null.
            if (MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                onYes?.Invoke();
            }
        }
    }
}
