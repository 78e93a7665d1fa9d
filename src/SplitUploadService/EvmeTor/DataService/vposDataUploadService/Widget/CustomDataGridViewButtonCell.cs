/*
 * Draws a grid cell as a "Click Me" push button that shows a spinning loading image for about five
 * seconds after a click. A click copies the column's LoadingImage into the cell if it has none,
 * sets showImage and starts a BackgroundWorker. The worker keeps replacing _rotatedImage with a
 * newly rotated copy and invalidates the cell, while Paint draws whichever frame is current. A
 * UI-thread timer ends the cycle by clearing showImage; the worker loop then exits, and a final
 * invalidate repaints the button. The worker and Paint both lock on the worker object to swap and
 * draw the shared frame.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;

namespace EvmeTor.DataService.vposDataUploadService.Widget
{

    public class CustomDataGridViewButtonCell : DataGridViewCell
    {
        private static Type cellType = typeof(CustomDataGridViewButtonCell);

        private System.Drawing.Image _loadingImage;
        /// <summary>
        /// Latest rotated frame, owned by the cell; the worker disposes the previous frame after
        /// swapping in a new one.
        /// </summary>
        private System.Drawing.Image _rotatedImage;
        private BackgroundWorker AnimationThread = new BackgroundWorker();
        /// <summary>
        /// Written on the UI thread by the click handler and the timer, and read by the worker loop
        /// and Paint; this flag alone decides whether the loop continues.
        /// </summary>
        private bool showImage = false;
        /// <summary>
        /// Advances 45 degrees per frame: 45, 90 … 360, then 405 exceeds 360 and resets to 0.
        /// </summary>
        private int CurrentAngle = 0;

        public CustomDataGridViewButtonCell()
        {
            // Allows the timer to call CancelAsync; the loop itself stops on showImage, not on
            // CancellationPending.
            AnimationThread.WorkerSupportsCancellation = true;
            AnimationThread.DoWork += AnimationThread_DoWork2;
        }

        /// <summary>
        /// Runs on the worker thread. Every 75 ms it rotates the source image by the next angle,
        /// swaps the result in under the lock and asks the grid to repaint the cell, about 13
        /// frames a second.
        /// </summary>
        private void AnimationThread_DoWork2(object sender, DoWorkEventArgs e)
        {
            while (showImage)
            {
                CurrentAngle += 45;
                if (CurrentAngle > 360)
                    CurrentAngle = 0;
                // The swap and the disposal of the old frame happen inside the lock Paint also
                // takes, so Paint never draws a frame while it is being disposed.
                lock (AnimationThread)
                {
                    var rotated = _rotatedImage;
                    _rotatedImage = WindowsForms1.LoadingDrawable.RotateImage(
                        (Bitmap)_loadingImage, CurrentAngle);
                    rotated?.Dispose();
                }
                DataGridView?.InvalidateCell(this);
                Console.WriteLine($">>>>>>>>>>>>>>>> {CurrentAngle} <<<<<<<<<<<<<<<<<<");
                Thread.Sleep(75);
            }
            // Once showImage is false, this last invalidate makes Paint draw the button again.
            DataGridView?.InvalidateCell(this);
        }

        private void AnimationThread_DoWork(object sender, DoWorkEventArgs e)
        {
            while (showImage)
            {
                CurrentAngle += 45;
                if (CurrentAngle > 360)
                    CurrentAngle = 0;
                LoadingImage = WindowsForms1.LoadingDrawable.RotateImage(
                    (Bitmap)_loadingImage, CurrentAngle);
                Thread.Sleep(75);
            }
            DataGridView?.InvalidateCell(this);
        }

        /// <summary>
        /// Source image for the spinner; it is set directly or, on the first click, copied from the
        /// owning column.
        /// </summary>
        [DefaultValue(null)]
        public System.Drawing.Image LoadingImage
        {
            get { return _loadingImage; }
            set
            {
                _loadingImage = value;
            }
        }

        // This property indicates to the hosting DataGridView control what type to use when performing 
        // editing-related tasks such as copy and paste. In this particular case, a string type is used.
        public override Type FormattedValueType
        {
            get
            {
                return typeof(string);
            }
        }

        // This property indicates to the DataGridView control the value type of the cell's underlying value.
        public override Type ValueType
        {
            get
            {
                return typeof(string);
            }
        }

        /// <summary>
        /// Fills the cell with white at alpha 0 before either branch draws.
        /// </summary>
        private void ClearGraphics(Graphics graphics,
            Rectangle cellBounds)
        {
            var color = Color.FromArgb(0, Color.White);
            using (var brush = new SolidBrush(color))
            {
                graphics.FillRectangle(brush, cellBounds);
            }
        }

        // Draws the image in the center of the cell.
        private void DrawImageInCenter(Graphics graphics, Image image, Rectangle cellBounds)
        {
            // For example, a 100×30 cell at (10,5) with a 24×24 image gives x = 10 + 38 = 48 and y
            // = 5 + 3 = 8; an image larger than the cell gets a negative offset and extends past
            // the cell's edges.
            int x = cellBounds.X + (cellBounds.Width - image.Width) / 2;
            int y = cellBounds.Y + (cellBounds.Height - image.Height) / 2;
            graphics.DrawImage(image, x, y, image.Width, image.Height);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds,
            Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            ClearGraphics(graphics, cellBounds);

            // The spinner shows only while animating and when an image is present; the first frame
            // can be the unrotated source, because _rotatedImage is still null.
            if (showImage && _loadingImage != null)
            {
                // DrawImage in Center
                graphics.FillRectangle(Brushes.White, cellBounds);
                Console.WriteLine("------------------------------> draw loading ");
                lock (AnimationThread)
                {
                    DrawImageInCenter(graphics, _rotatedImage ?? _loadingImage, cellBounds);
                }
            }
            else
            {
                Console.WriteLine("------------------------------> draw button ");
                // The label is fixed and the cell's value is not drawn; the font is created and
                // disposed on every paint.
                using (var font = new System.Drawing.Font("Arial", 12, FontStyle.Regular))
                {
                    ButtonRenderer.DrawButton(graphics, cellBounds, "Click Me",
                        font, false,
                        System.Windows.Forms.VisualStyles.PushButtonState.Normal);
                }
            }
        }



        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Ignores clicks while a cycle is running or the worker has not finished its last
            // loop, so at most one animation runs per cell.
            if (!showImage && !AnimationThread.IsBusy)
            {
                // Taken from the column only when the cell has no image, so a later change to the
                // column's LoadingImage does not reach a cell that already has one.
                _loadingImage = _loadingImage ?? (OwningColumn as CustomDataGridViewButtonColumn)?.LoadingImage;
                showImage = true;
                AnimationThread.RunWorkerAsync();

                // cancel thread after sec
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer()
                {
                    Interval = 5000
                };
                // The Windows Forms timer ticks on the UI thread and stops and disposes itself on
                // the first tick, so each click animates for about 5000 ms.
                timer.Tick += (s, args) =>
                {
                    timer.Stop();
                    timer.Dispose();
                    showImage = false;
                    AnimationThread.CancelAsync();
                };
                timer.Start();
            }
        }


    }


}
