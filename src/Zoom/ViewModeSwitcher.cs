/*
 * Polls the player's current frame on a thread-pool timer and reports changes in the black borders
 * around the picture. Each tick takes the frame from FrameGrabber, has FindBars measure the bars,
 * and raises Crop only when the result differs from lastBars. OnTimer and Dispose share one lock,
 * so Dispose waits for a running tick, and the disposed flag makes a tick that was already queued
 * return without doing anything.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using MediaPortal.Player;

namespace MP3D.Zoom
{
    /// <summary>
    /// Looks at the current video frame about once a second while it lives and raises Crop with the sizes of
    /// the black bars at its edges, in frame pixels, whenever they differ from the last ones raised.
    /// </summary>
    public class ViewModeSwitcher : IDisposable
    {
        #region Constants

        /// <summary>
        /// A pixel whose red, green and blue all stay below this is black.
        /// </summary>
        private const int DarknessThreshold = 32;

        private const int IntervalMilliseconds = 1000;

        #endregion Constants

        #region Fields

        private readonly object sync = new object();
        /// <summary>
        /// System.Threading.Timer runs callbacks on thread-pool threads, and a slow tick can
        /// overlap the next one, which is why OnTimer takes sync.
        /// </summary>
        private readonly Timer timer;
        private bool disposed;
        /// <summary>
        /// The last bars raised, packed as FindBars returns them; it starts all zero, so a first
        /// frame without bars raises nothing.
        /// </summary>
        private Rectangle lastBars;

        #endregion Fields

        #region Constructors

        public ViewModeSwitcher()
        {
            // The first tick comes one interval after construction, then one every interval until
            // Dispose.
            timer = new Timer(OnTimer, null, IntervalMilliseconds, IntervalMilliseconds);
        }

        #endregion Constructors

        #region Events

        public delegate void CropHandler(int left, int top, int right, int bottom);

        public event CropHandler Crop;

        #endregion Events

        #region Public Methods

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                timer.Dispose();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The bars as left, top, right and bottom; null for a frame with no picture at all.
        /// </summary>
        private static Rectangle? FindBars(Bitmap frame)
        {
            int width = frame.Width;
            int height = frame.Height;
            int[] pixels = new int[width * height];
            BitmapData data = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            // Rows are copied one at a time because Stride can exceed width times four; pixels
            // ends up packed densely, with pixel (x, y) at y * width + x.
            for (int y = 0; y < height; y++)
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
            frame.UnlockBits(data);

            Func<int, int, bool> isBlack = (x, y) =>
            {
                int pixel = pixels[y * width + x];
                // With 32bpp ARGB the int is 0xAARRGGBB, so red, green and blue are tested and
                // alpha is ignored.
                return ((pixel >> 16) & 0xFF) < DarknessThreshold && ((pixel >> 8) & 0xFF) < DarknessThreshold &&
                       (pixel & 0xFF) < DarknessThreshold;
            };
            Func<int, bool> isBlackRow = y =>
            {
                for (int x = 0; x < width; x++)
                    if (!isBlack(x, y))
                        return false;
                return true;
            };
            Func<int, int, int, bool> isBlackColumn = (x, top, bottom) =>
            {
                for (int y = top; y < height - bottom; y++)
                    if (!isBlack(x, y))
                        return false;
                return true;
            };

            int topBar = 0;
            while (topBar < height && isBlackRow(topBar))
                topBar++;
            // Every row is black, so there is no picture to measure.
            if (topBar == height)
                return null;
            int bottomBar = 0;
            // This loop needs no bound: row topBar has a non-black pixel, so the count stops
            // before reaching it.
            while (isBlackRow(height - 1 - bottomBar))
                bottomBar++;
            int leftBar = 0;
            // Columns are tested only between the top and bottom bars; the non-black pixel in row
            // topBar stops this loop and the next at its column at the latest.
            while (isBlackColumn(leftBar, topBar, bottomBar))
                leftBar++;
            int rightBar = 0;
            while (isBlackColumn(width - 1 - rightBar, topBar, bottomBar))
                rightBar++;
            // The Rectangle only carries four numbers: X is left, Y top, Width right and Height
            // bottom; a 1920x1080 frame with 140 black rows above and below gives (0, 140, 0,
            // 140).
            return new Rectangle(leftBar, topBar, rightBar, bottomBar);
        }

        private void OnTimer(object state)
        {
            lock (sync)
            {
                if (disposed)
                    return;
                using (Bitmap frame = FrameGrabber.GetInstance().GetCurrentImage())
                {
                    Rectangle? bars = frame == null ? null : FindBars(frame);
                    // A missing or all-black frame leaves lastBars as it is, so the next picture
                    // is compared with the last bars raised.
                    if (bars == null || bars.Value == lastBars)
                        return;
                    lastBars = bars.Value;
                }
                // Crop is copied first so that a handler removed between the check and the call
                // cannot leave a null; handlers run inside the lock, so Dispose waits for them.
                CropHandler crop = Crop;
                if (crop != null)
                    crop(lastBars.Left, lastBars.Top, lastBars.Width, lastBars.Height);
            }
        }

        #endregion Private Methods
    }
}
