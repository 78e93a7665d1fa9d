/*
 * Makes rotated copies of a bitmap, such as frames of a spinning loading icon.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WindowsForms1
{
    /// <summary>
    /// 加载动画的图片
    /// </summary>
    public static class LoadingDrawable
    {
        /// <summary>
        /// 以中心旋转 angle 度后的图片 (大小不变)
        /// </summary>
        public static Bitmap RotateImage(Bitmap image, float angle)
        {
            // The caller owns and must dispose the returned bitmap; the source is not changed.
            var rotated = new Bitmap(image.Width, image.Height);
            using (var g = Graphics.FromImage(rotated))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // Moving the origin to the centre, rotating, then moving back turns the image
                // about its centre, which is (20, 20) for a 40x40 image. Corners that swing
                // outside the same-size canvas are cut off.
                g.TranslateTransform(image.Width / 2f, image.Height / 2f);
                g.RotateTransform(angle);
                g.TranslateTransform(-image.Width / 2f, -image.Height / 2f);
                g.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            return rotated;
        }
    }
}
