/*
 * Captures a WPF element as a bitmap and writes bitmaps to disk. GetControlScreenshot paints the
 * element through a visual brush into a 96 DPI render target. SaveBitmapSourceToFile then picks an
 * encoder from the file extension and writes one frame.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OSACommunicationAssistant.Helpers
{
    internal class BitmapSourceHelper
    {
        /// <summary>
        /// 截图指定元素
        /// </summary>
        /// <param name="element">指定元素</param>
        public static BitmapSource GetControlScreenshot(FrameworkElement element)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(element);
            // Pixel size is the descendant bounds truncated to whole units, so 200.8 by 50.4 gives
            // 200 by 50. At 96 DPI, one unit maps to one pixel.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, 96, 96, PixelFormats.Pbgra32);

            // 创建绘制视觉效果
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                VisualBrush visualBrush = new VisualBrush(element);
                // Painting at the origin with the bounds' size puts the element's content at the
                // top-left of the bitmap, whatever offset its bounds have.
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(0, 0), bounds.Size));
            }

            // 渲染控件
            renderTargetBitmap.Render(drawingVisual);

            return renderTargetBitmap;
        }
        /// <summary>
        /// 保存图像
        /// </summary>
        /// <param name="bitmapSource">待保存图像资源</param>
        /// <param name="filePath">文件路径</param>
        /// <exception cref="IOException"></exception>
        public static void SaveBitmapSourceToFile(BitmapSource bitmapSource, string filePath)
        {
            try
            {
                BitmapEncoder encoder = GetBitmapEncoder(filePath);
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                // FileMode.Create overwrites an existing file. An IOException is logged, then
                // rethrown as a new one carrying only its message.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    encoder.Save(fs);
                }
            }
            catch (IOException ioEx)
            {
                App.Logger.ExceptionLog(ioEx);
                throw new IOException(ioEx.Message);
            }
        }

        public static BitmapEncoder GetBitmapEncoder(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLower();
            // The extension is lowercased, so ".PNG" also gets PNG. Every other extension,
            // including none, gets JPEG.
            if (extension == ".png")
            {
                return new PngBitmapEncoder();
            }
            else
            {
                return new JpegBitmapEncoder();
            }
        }
    }
}
