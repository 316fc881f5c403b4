/*
 * Reads a window's display scale by asking GDI for the logical pixels per inch of the window's
 * device context and dividing by 96. The window must already have an HWND; otherwise
 * InvalidOperationException is thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace OSACommunicationAssistant.Helpers
{
    internal class DPIHelper
    {
        /// <summary>
        /// GDI GetDeviceCaps indexes for logical pixels per inch, horizontally and vertically.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
        /// <summary>
        /// 获取指定窗体的缩放率。
        /// </summary>
        /// <param name="window">指定窗体。</param>
        /// <returns>缩放率（水平和垂直）。</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static (double X, double Y) GetDpiScale(Window window)
        {
            var presentationSource = PresentationSource.FromVisual(window);
            if (presentationSource == null)
            {
                throw new InvalidOperationException("Window not yet bound to a HWND.");
            }
            var hWnd = ((HwndSource)presentationSource).Handle;
            var hdc = IntPtr.Zero;
            using (var graphics = System.Drawing.Graphics.FromHwnd(hWnd))
            {
                hdc = graphics.GetHdc();
                try
                {
                    var logPixX = DPIHelper.GetDeviceCaps(hdc, DPIHelper.LOGPIXELSX);
                    var logPixY = DPIHelper.GetDeviceCaps(hdc, DPIHelper.LOGPIXELSY);
                    // For example, 144 logical pixels per inch gives 1.5, and 96 gives 1.0.
                    var scaleX = logPixX / 96.0;
                    var scaleY = logPixY / 96.0;
                    return (scaleX, scaleY);
                }
                finally
                {
                    // The device context is released in finally, even if GetDeviceCaps fails,
                    // before the Graphics object is disposed.
                    graphics.ReleaseHdc(hdc);
                }

            }
        }
    }
}
