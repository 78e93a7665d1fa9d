/*
 * Grid column whose cells are CustomDataGridViewButtonCell and which holds the LoadingImage those
 * cells pick up on their first click. Setting the image repaints the column when it belongs to a
 * grid, and Clone copies the image and MingVisible onto the copy.
 */
using System;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Widget
{
    public class CustomDataGridViewButtonColumn : DataGridViewColumn
    {
        private System.Drawing.Image _loadingImage;

        public CustomDataGridViewButtonColumn()
            : base(new CustomDataGridViewButtonCell())
        {

        }

        [System.ComponentModel.DefaultValue(null)]
        public System.Drawing.Image LoadingImage
        {
            get { return _loadingImage; }
            set
            {
                _loadingImage = value;

                if (DataGridView == null)
                    return;

                DataGridView.InvalidateColumn(Index);
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool MingVisible { get; set; }

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                // Ensure that the cell used for the template is a CustomDataGridViewButtonCell.
                CustomDataGridViewButtonCell ndc = value as CustomDataGridViewButtonCell;
                // A null template is accepted; any other cell type throws InvalidCastException.
                if (value != null && ndc == null)
                {
                    throw new InvalidCastException("Value provided for CellTemplate must be " +
                        "of type DataGridViewNumericUpDownElements.DataGridViewNumericUpDownCell or derive from it.");
                }
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// The copy made by base.Clone gets the custom properties set here, and the image reference
        /// is shared with the original.
        /// </summary>
        public override object Clone()
        {
            CustomDataGridViewButtonColumn c = (CustomDataGridViewButtonColumn)base.Clone();

            if (c != null)
            {
                c.LoadingImage = _loadingImage;
                c.MingVisible = MingVisible;
            }

            return c;
        }
    }
}
