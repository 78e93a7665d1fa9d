/*
 * Tests the widget controls with xUnit. Small subclasses expose protected key, focus and click
 * handlers so the tests can simulate input. The grid tests render DataGridView button columns to
 * bitmaps and compare pixels to decide whether a button or a loading image was painted. Each
 * painting test adds its grid to a Form and shows it before calling DrawToBitmap. Further tests
 * check that the custom columns keep their settings when cloned and that one of them rejects
 * foreign cell templates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvmeTor.DataService.vposDataUploadService.Widget;
using Xunit;

namespace SplitUploadService.Tests
{
    public class WidgetTests
    {
        class Edit : EditText
        {
            /// <summary>
            /// Press returns true when the handler left the key unhandled, meaning the control
            /// accepted it, so it works directly as the Where predicate in the input-type test.
            /// </summary>
            public bool Press(char c)
            {
                var e = new KeyPressEventArgs(c);
                OnKeyPress(e);
                return !e.Handled;
            }

            public void Leave() => OnLostFocus(EventArgs.Empty);
            public void Enter() => OnGotFocus(EventArgs.Empty);
        }

        [Fact]
        public void EditTextShowsItsHintWhileEmpty()
        {
            // The hint shows as Text as soon as the box is empty. Leaving focus keeps it in gray,
            // entering clears it, and real text survives a later Leave.
            var edit = new Edit { Hint = "Store ID" };
            Assert.Equal("Store ID", edit.Text);
            edit.Leave();
            Assert.Equal("Store ID", edit.Text);
            Assert.Equal(Color.Gray, edit.ForeColor);
            edit.Enter();
            Assert.Equal("", edit.Text);
            edit.Text = "12";
            edit.Leave();
            Assert.Equal("12", edit.Text);
        }

        [Theory]
        [InlineData(EditText.InputTypes.Text, "a5-.", "a5-.")]
        [InlineData(EditText.InputTypes.Number, "a5-.", "5")]
        [InlineData(EditText.InputTypes.NumberSigned, "a5-.", "5-")]
        [InlineData(EditText.InputTypes.NumberDecimal, "a5-.", "5.")]
        [InlineData(EditText.InputTypes.NumberPassword, "a5-.", "5")]
        public void EditTextTakesTheKeysOfItsInputType(EditText.InputTypes type, string keys, string taken)
        {
            // Setting NumberPassword first and then switching tests that a new type also turns
            // UseSystemPasswordChar back off. For Number, the keys "a5-." are filtered down to
            // "5".
            var edit = new Edit { InputType = EditText.InputTypes.NumberPassword };
            edit.InputType = type;
            Assert.Equal(taken, new string(keys.Where(edit.Press).ToArray()));
            Assert.Equal(type == EditText.InputTypes.NumberPassword, edit.UseSystemPasswordChar);
        }

        [Fact]
        public void EditTextCutsToItsMaxLengthAndReportsTheChange()
        {
            var edit = new Edit { MaxLength = 3 };
            var seen = new List<string>();
            // Setting "abcdef" first reports on:ab>abcdef. The cut to "abc" then raises its own
            // nested on/after pair, so the outer after event sees abc>abc because the text is
            // already cut.
            edit.OnTextChanged += (s, e) => seen.Add("on:" + e.BeforeText + ">" + e.CurrentText);
            edit.AfterTextChanged += (s, e) => seen.Add("after:" + e.BeforeText + ">" + e.CurrentText);
            edit.Text = "ab";
            edit.Text = "abcdef";
            Assert.Equal("abc", edit.Text);
            Assert.Equal(new[] { "on:>ab", "after:>ab", "on:ab>abcdef", "on:ab>abc", "after:ab>abc", "after:abc>abc" }, seen);
        }

        /// <summary>
        /// AllowUserToAddRows gives a second, new-row line under the added row, so both the added
        /// row's button and the new-row button setting can be checked.
        /// </summary>
        static Bitmap PaintButtonCells(bool buttonVisible, bool newRowButtonVisible)
        {
            var grid = new DataGridView { Size = new Size(200, 120), AllowUserToAddRows = true };
            var column = new MyDataGridViewButtonColumn { Text = "Upload", UseColumnTextForButtonValue = true, Width = 100, NewRowButtonVisible = newRowButtonVisible };
            grid.Columns.Add(column);
            grid.Rows.Add();
            ((MyDataGridViewButtonCell)grid.Rows[0].Cells[0]).ButtonVisible = buttonVisible;
            var form = new Form { ClientSize = new Size(220, 140) };
            form.Controls.Add(grid);
            form.Show();
            var bitmap = new Bitmap(grid.Width, grid.Height);
            grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
            form.Close();
            return bitmap;
        }

        /// <summary>
        /// The check stays 4 pixels inside each edge to skip borders. It returns true only when
        /// every inner pixel equals the first one, meaning nothing was drawn inside the cell.
        /// </summary>
        static bool IsPlain(Bitmap bitmap, Rectangle cell)
        {
            var first = bitmap.GetPixel(cell.X + 4, cell.Y + 4);
            for (var x = cell.X + 4; x < cell.Right - 4; x++)
                for (var y = cell.Y + 4; y < cell.Bottom - 4; y++)
                    if (bitmap.GetPixel(x, y) != first) return false;
            return true;
        }

        [Fact]
        public void ButtonCellPaintsItsButtonOnlyWhenVisible()
        {
            var grid = new DataGridView { Size = new Size(200, 120) };
            grid.Columns.Add(new MyDataGridViewButtonColumn { Width = 100 });
            grid.Rows.Add();
            // These rectangles come from a separate grid with the same column width and the
            // default AllowUserToAddRows. Row 1 is its new row, and its positions match those in
            // the painted bitmaps.
            var row = grid.GetCellDisplayRectangle(0, 0, false);
            var newRow = grid.GetCellDisplayRectangle(0, 1, false);

            // A visible button with NewRowButtonVisible false draws in row 0 but leaves the new
            // row plain. Hiding the button empties row 0, and NewRowButtonVisible true fills the
            // new row.
            var shown = PaintButtonCells(true, false);
            Assert.False(IsPlain(shown, row));
            Assert.True(IsPlain(shown, newRow));
            Assert.True(IsPlain(PaintButtonCells(false, false), row));
            Assert.False(IsPlain(PaintButtonCells(true, true), newRow));
        }

        class Grid : MingDataGridView
        {
            /// <summary>
            /// Simulates a single left click at point (5,5) inside the given cell by calling the
            /// grid's protected OnCellMouseClick.
            /// </summary>
            public void ClickCell(int column, int row) => OnCellMouseClick(new DataGridViewCellMouseEventArgs(column, row, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
        }

        [Fact]
        public void LoadingButtonColumnPaintsItsButtonAndAfterAClickItsLoadingImage()
        {
            var image = new Bitmap(24, 24);
            // Only the top half is red, so finding an exact red pixel in the cell shows that the
            // loading image itself was painted.
            using (var g = Graphics.FromImage(image)) g.FillRectangle(Brushes.Red, 0, 0, 24, 12);
            var grid = new Grid { Size = new Size(300, 120), AllowUserToAddRows = false };
            grid.Columns.Add(new DataGridViewTextBoxColumn());
            grid.Columns.Add(new CustomDataGridViewButtonColumn { LoadingImage = image, Width = 100 });
            grid.Columns.Add(new MyDataGridViewButtonColumn { Text = "Upload", UseColumnTextForButtonValue = true });
            grid.Rows.Add("A1");
            grid.Rows.Add("A2");
            using (var form = new Form { ClientSize = new Size(320, 140) })
            {
                form.Controls.Add(grid);
                form.Show();
                var cell = grid.GetCellDisplayRectangle(1, 0, false);
                var text = grid.GetCellDisplayRectangle(0, 0, false);
                // Each call repaints the grid and asserts that both the button cell and the text
                // cell contain drawing. It returns whether any pixel of the button cell is pure
                // red.
                Func<bool> loading = () =>
                {
                    var bitmap = new Bitmap(grid.Width, grid.Height);
                    grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
                    Assert.False(IsPlain(bitmap, cell));
                    Assert.False(IsPlain(bitmap, text));
                    return Enumerable.Range(cell.X, cell.Width).Any(x => Enumerable.Range(cell.Y, cell.Height).Any(y => bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()));
                };
                Assert.False(loading());
                // Before this click the button cell shows no red. The click on column 1, row 0
                // must switch that cell to its loading image.
                grid.ClickCell(1, 0);
                Assert.True(loading());
            }
        }

        [Fact]
        public void ButtonColumnsKeepTheirSettingsWhenCloned()
        {
            var column = new MyDataGridViewButtonColumn { NewRowButtonVisible = true };
            Assert.True(((MyDataGridViewButtonColumn)column.Clone()).NewRowButtonVisible);
            var cell = new MyDataGridViewButtonCell { ButtonVisible = false };
            Assert.False(((MyDataGridViewButtonCell)cell.Clone()).ButtonVisible);

            var image = new Bitmap(8, 8);
            var custom = new CustomDataGridViewButtonColumn { LoadingImage = image, MingVisible = true, Name = "upload", HeaderText = "Upload", Width = 90 };
            var copy = (CustomDataGridViewButtonColumn)custom.Clone();
            Assert.Equal(("upload", "Upload", 90), (copy.Name, copy.HeaderText, copy.Width));
            // Same checks reference identity, so the clone must share the image rather than copy
            // it.
            Assert.Same(image, copy.LoadingImage);
            Assert.True(copy.MingVisible);
            Assert.IsType<CustomDataGridViewButtonCell>(copy.CellTemplate);
        }

        [Fact]
        public void CustomButtonColumnTakesOnlyItsOwnCells()
        {
            var column = new CustomDataGridViewButtonColumn();
            // The setter rejects any template that is not a CustomDataGridViewButtonCell with
            // InvalidCastException, and the next line shows the matching cell type is accepted.
            Assert.Throws<InvalidCastException>(() => column.CellTemplate = new DataGridViewTextBoxCell());
            column.CellTemplate = new CustomDataGridViewButtonCell();
        }
    }
}
