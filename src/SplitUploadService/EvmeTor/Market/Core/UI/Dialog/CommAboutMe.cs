using System.Drawing;
using System.Windows.Forms;

namespace EvmeTor.Market.Core.UI.Dialog
{
    /// <summary>
    /// 关于: 程序的名称、版本、说明
    /// </summary>
    public class CommAboutMe : Form
    {
        public CommAboutMe()
        {
            var desc = AppDesc.Instance;
            Text = "About " + desc.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 150);
            var info = new Label
            {
                Text = $"{desc.Name}\r\nVersion {desc.Version}\r\n{desc.Description}\r\n{desc.Copyright}",
                Location = new Point(16, 16),
                Size = new Size(328, 80),
            };
            // The OK button's DialogResult closes a modal dialog when clicked, and setting it as
            // AcceptButton lets Enter do the same.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(268, 108) };
            Controls.Add(info);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
