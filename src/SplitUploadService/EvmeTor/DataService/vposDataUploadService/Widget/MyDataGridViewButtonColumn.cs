/*
 * Button column that uses MyDataGridViewButtonCell as its template and hides the button on the new
 * row by default; Clone carries NewRowButtonVisible to the copy, which the cells read when
 * painting.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Widget
{
    public class MyDataGridViewButtonColumn : DataGridViewButtonColumn
    {
        public MyDataGridViewButtonColumn()
        {
            CellTemplate = new MyDataGridViewButtonCell();
            NewRowButtonVisible = false;
        }

        [DefaultValue(false)]
        public bool NewRowButtonVisible { get; set; }

        public override object Clone()
        {
            MyDataGridViewButtonColumn myDataGridViewButtonColumn =
                 (MyDataGridViewButtonColumn)base.Clone();
            myDataGridViewButtonColumn.NewRowButtonVisible =
               this.NewRowButtonVisible;
            return myDataGridViewButtonColumn;
        }
    }
}
