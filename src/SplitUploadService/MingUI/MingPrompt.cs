/*
 * Shows a small borderless, topmost dark box with white centred text and closes it after a set
 * time, without blocking the caller.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MingUI
{
    /// <summary>
    /// 短暂显示的提示 (类似 Android 的 Toast), 显示 duration 毫秒后自动关闭
    /// </summary>
    public class MingPrompt
    {
        public const int LENGTH_SHORT = 2000;
        public const int LENGTH_LONG = 3500;

        private readonly Control owner;
        private readonly string text;
        private readonly int duration;

        private MingPrompt(Control owner, string text, int duration)
        {
            this.owner = owner;
            this.text = text;
            this.duration = duration;
        }

        public static MingPrompt MakeText(Control owner, string text, int duration)
        {
            return new MingPrompt(owner, text, duration);
        }

        public void Show()
        {
            var prompt = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                TopMost = true,
                StartPosition = FormStartPosition.CenterScreen,
                BackColor = Color.FromArgb(64, 64, 64),
                Size = new Size(280, 48),
            };
            prompt.Controls.Add(new Label { Text = text, ForeColor = Color.White, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // A Windows Forms timer ticks on the UI thread, so Show must run on a thread with a
            // message loop. Interval is in milliseconds, so LENGTH_SHORT closes after 2 seconds,
            // and a duration below 1 makes this setter throw.
            var timer = new Timer { Interval = duration };
            timer.Tick += (s, e) =>
            {
                // Disposing the timer on its first tick stops it, so the prompt is closed only
                // once.
                timer.Dispose();
                prompt.Close();
            };
            timer.Start();
            // With an owner the prompt is owned by that window and stays above it; without one it
            // is a free top-level window.
            if (owner != null) prompt.Show(owner); else prompt.Show();
        }
    }
}
