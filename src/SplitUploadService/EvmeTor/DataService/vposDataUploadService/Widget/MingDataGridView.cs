/*
 * DataGridView subclass whose paint override only calls the base, so it draws exactly like
 * DataGridView.
 */
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Widget
{
    public class MingDataGridView : DataGridView
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
    }
}
