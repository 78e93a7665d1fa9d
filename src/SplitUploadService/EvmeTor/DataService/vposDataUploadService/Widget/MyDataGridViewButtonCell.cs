/*
 * Button cell that can hide its button, either per cell through ButtonVisible or on the grid's new
 * row unless the owning column's NewRowButtonVisible is set. When the button is shown it uses the
 * base painting; when hidden it paints only the background and border, so the cell looks empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Widget
{
    public class MyDataGridViewButtonCell : DataGridViewButtonCell
    {

        public MyDataGridViewButtonCell()
        {
            ButtonVisible = true;
        }


        public bool ButtonVisible { get; set; }

        /// <summary>
        /// Grid rows are built from clones of the template, so ButtonVisible is copied here for
        /// each new cell to keep the template's setting.
        /// </summary>
        public override object Clone()
        {
            MyDataGridViewButtonCell dataGridViewButtonCell =
                (MyDataGridViewButtonCell)base.Clone();
            dataGridViewButtonCell.ButtonVisible =
                this.ButtonVisible;
            return dataGridViewButtonCell;
        }

        protected override void Paint(Graphics graphics,
            Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value,
            object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // The cast requires the owning column to be a MyDataGridViewButtonColumn; any other
            // column makes it throw.
            MyDataGridViewButtonColumn myDataGridViewButtonColumn =
                (MyDataGridViewButtonColumn)OwningColumn;
            // For example, with NewRowButtonVisible false, the row at NewRowIndex paints blank
            // while every other row with ButtonVisible true shows its button.
            if (this.ButtonVisible &&
                (myDataGridViewButtonColumn.NewRowButtonVisible ||
                !(rowIndex == this.DataGridView.NewRowIndex)
                ))
            {
                // The column's text is passed as the formatted value, so the base draws it instead
                // of the cell's own value.
                if (this.UseColumnTextForButtonValue)
                {
                    base.Paint(graphics, clipBounds, cellBounds, rowIndex,
                        elementState, value, myDataGridViewButtonColumn.Text,
                        errorText, cellStyle, advancedBorderStyle,
                        paintParts);
                }
                else
                {
                    base.Paint(graphics, clipBounds, cellBounds, rowIndex,
                        elementState, value, formattedValue, errorText,
                        cellStyle, advancedBorderStyle,
                        paintParts);
                }
            }
            else
            {
                if ((paintParts & DataGridViewPaintParts.Background) ==
                    DataGridViewPaintParts.Background)
                {
                    // The selection colour is used only when the selection background is requested
                    // and the cell is selected; otherwise the normal back colour is used.
                    SolidBrush cellBackground =
                        new SolidBrush(
                            ((paintParts & DataGridViewPaintParts.SelectionBackground)
                            == DataGridViewPaintParts.SelectionBackground) &&
                            ((elementState & DataGridViewElementStates.Selected)
                            == DataGridViewElementStates.Selected)
                            ? cellStyle.SelectionBackColor
                            : cellStyle.BackColor);
                    graphics.FillRectangle(cellBackground, cellBounds);
                    cellBackground.Dispose();
                }

                if ((paintParts & DataGridViewPaintParts.Border) ==
                    DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle,
                        advancedBorderStyle);
                }
            }

        }

    }
}
