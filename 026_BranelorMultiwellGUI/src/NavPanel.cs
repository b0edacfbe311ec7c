/*
 * Draws a horizontal navigation strip: a background image, an optional overlay bitmap, translucent
 * shading over uncached stretches, region rectangles and draggable navigation windows, painted in
 * that order so windows sit on top. Callers set state through the public setters, and the hit-test
 * methods map mouse coordinates back to a window index. A ManualResetEvent serves as a paint gate:
 * painting and most setters block on it and reset it, so state swaps and drawing take turns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    public class NavPanel : Panel
    {
        /// <summary>
        /// Number of slots the panel width is split into for cache shading; slot i covers pixels
        /// from i*Width/4000 onward.
        /// </summary>
        private const int RESOLUTION = 4000;
        /// <summary>
        /// Starts signaled, so the first caller passes without waiting.
        /// </summary>
        private ManualResetEvent paintLock = new ManualResetEvent(true);
        private Bitmap overlay;

        /// <summary>
        /// True marks a cached slot; only runs of false slots get shaded.
        /// </summary>
        private bool[] cacheRanges = new bool[RESOLUTION];
        /// <summary>
        /// Rectangles in panel pixel coordinates; the hit tests return indices into this list.
        /// </summary>
        private List<Rectangle> navWindows = new List<Rectangle>();
        private List<Rectangle> rois = new List<Rectangle>();
        private bool disposed;

        public Color NavWindowColor { get; set; }

        public Color RoiColor { get; set; }

        public bool ShowNavWindow { get; set; }

        public bool ShowRois { get; set; }

        public bool ShowCacheIndicator { get; set; }

        public bool ShowOverlay { get; set; }
        public NavPanel()
        {
            DoubleBuffered = true;
            NavWindowColor = Color.Red;
            RoiColor = Color.LightGreen;
            ShowNavWindow = true;
            ShowRois = false;
            ShowCacheIndicator = true;
            ShowOverlay = true;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            LockPaint();
            base.OnPaintBackground(e);
            UnlockPaint();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base paint runs outside the gate; only the custom layers below are drawn while
            // holding it.
            base.OnPaint(e);

            LockPaint();
            if (ShowOverlay)
            {
                DrawOverlay(e.Graphics);
            }
            
            if (ShowCacheIndicator)
            {
                DrawCacheIndicator(e.Graphics);
            }
            
            if (ShowRois)
            {
                DrawRois(e.Graphics);
            }

            if (ShowNavWindow)
            {
                DrawNavigationWindow(e.Graphics);
            }
            UnlockPaint();

        }

        /// <summary>
        /// Fills each run of uncached slots with translucent white, so cached stretches keep the
        /// background unshaded. With Width 800, step is 0.2, so an uncached run of slots 0 to 1000
        /// fills pixels 0 to 200.
        /// </summary>
        private void DrawCacheIndicator(Graphics g)
        {
            // visualize cached areas
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(150, Color.White)))
            {
                for (int i = 0; i < cacheRanges.Length; i++)
                {
                    int iCacheStart = i;
                    // Advances i to the first cached slot, or to the end; a cached slot at once
                    // gives a zero-width fill, and the for loop's increment then moves past it.
                    while (i < cacheRanges.Length && !cacheRanges[i])
                        i++;
                    double step = (1d * this.Width) / RESOLUTION;
                    int from = (int)(iCacheStart * step);
                    int to = (int)(i * step);
                    g.FillRectangle(brush, from, 0, to - from, this.Height);
                }
            }
        }

        private void DrawRois(Graphics g)
        {
            foreach (Rectangle window in rois)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(100, RoiColor)))
                {
                    g.FillRectangle(brush, window);
                }
            }
        }

        private void DrawNavigationWindow(Graphics g)
        {
            foreach (Rectangle window in navWindows)
            {
                using (Pen pen = new Pen(NavWindowColor, 2))
                {
                    g.DrawRectangle(pen, window);
                }
                // Dims the strips left and right of the window across the window's height, leaving
                // the window itself undimmed.
                using (SolidBrush brushOverlay = new SolidBrush(Color.FromArgb(20, Color.Black)))
                {
                    g.FillRectangle(brushOverlay, 0, window.Top, window.Left - 1, window.Height);
                    g.FillRectangle(brushOverlay, window.Right + 1, window.Top, this.Width - window.Right - 1, window.Height);
                }

                // Handles are 8 by 7 squares centered on each vertical edge at mid-height; for
                // Left 100, Top 1, Height 48 the left handle spans x 96 to 103 and y 22 to 28.
                using (SolidBrush brushVerticalBeams = new SolidBrush(NavWindowColor))
                {
                    g.FillRectangle(brushVerticalBeams, window.Left - 4, window.Top + (window.Height / 2) - 3, 8, 7);
                    g.FillRectangle(brushVerticalBeams, window.Right - 4, window.Top + (window.Height / 2) - 3, 8, 7);
                }
            }
        }

        /// <summary>
        /// Waits until the gate is signaled, then resets it so other callers block until
        /// UnlockPaint. After disposal both steps are skipped so the disposed event is never
        /// touched.
        /// </summary>
        private void LockPaint()
        {
            if (!disposed)
            {
                paintLock.WaitOne();
                paintLock.Reset();
            }
        }

        private void UnlockPaint()
        {
            if (!disposed)
            {
                paintLock.Set();
            }
        }

        private delegate void DelegateSetBackground(Bitmap bm);

        /// <summary>
        /// Off the UI thread the call is queued with BeginInvoke and returns at once, before the
        /// image is applied. The panel takes over the bitmap and disposes the previous one, unless
        /// the same instance is passed again.
        /// </summary>
        public void SetBackground(Bitmap bm)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetBackground(this.SetBackground), bm);
                return;
            }
            LockPaint();
            if (!ReferenceEquals(BackgroundImage, bm))
            {
                BackgroundImage?.Dispose();
            }
            this.BackgroundImage = bm;
            UnlockPaint();
        }

        /// <summary>
        /// Marks slots from up to but not including to as cached in a fresh array; indices must lie
        /// within 0 to 3999. Nothing is invalidated, so the change shows on the next paint.
        /// </summary>
        public void SetCacheIndicator(int from, int to)
        {
            LockPaint();
            cacheRanges = new bool[RESOLUTION];
            for (int i = from; i < to; i++)
            {
                cacheRanges[i] = true;
            }
            UnlockPaint();
        }

        public void ClearCacheIndicator()
        {
            LockPaint();
            cacheRanges = new bool[RESOLUTION];
            UnlockPaint();
        }

        /// <summary>
        /// Replaces all windows with one spanning from to to, inset 1 pixel top and bottom; from
        /// 100, to 300 at Height 50 gives Rectangle(100, 1, 200, 48).
        /// </summary>
        public void SetNavWindow(int from, int to)
        {
            navWindows.Clear();
            navWindows.Add(new Rectangle(from, 1, to - from, this.Height - 2));
            this.Invalidate();
        }

        public void ClearNavWindows()
        {
            navWindows.Clear();
            this.Invalidate();
        }

        public void AddNavWindow(Rectangle rect)
        {
            navWindows.Add(rect);
            this.Invalidate();
        }

        /// <summary>
        /// Reads the first window, so at least one must exist or the list indexer throws.
        /// </summary>
        public int GetNavWindowFrom()
        {
            return navWindows[0].Left;
        }

        /// <summary>
        /// Returns the Index of the left NavWindow Handle.
        /// -1 => mouse not on left nav window handle.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int IsOnLeftWindowHandle(int x, int y)
        {
            for (int i = 0; i < navWindows.Count; i++)
            {
                // Accepts x within 4 pixels of the left edge and y from 4 above to 3 below the
                // window's mid-height; the first matching window in list order wins.
                if (x >= navWindows[i].Left - 4 && x <= navWindows[i].Left + 4 &&
                    y >= navWindows[i].Top + navWindows[i].Height / 2 - 4 && y <= navWindows[i].Top + navWindows[i].Height / 2 + 3)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the Index of the right NavWindow Handle.
        /// -1 => mouse not on right nav window handle.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int IsOnRightWindowHandle(int x, int y)
        {
            for (int i = 0; i < navWindows.Count; i++)
            {
                // Same test on the right edge, with y reaching 4 below mid-height.
                if (x >= navWindows[i].Right - 4 && x <= navWindows[i].Right + 4 &&
                    y >= navWindows[i].Top + navWindows[i].Height / 2 - 4 && y <= navWindows[i].Top + navWindows[i].Height / 2 + 4)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the index of the nav window, which is also
        /// under the provided coordinates.
        /// -1 = no window
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int IsOnWindow(int x, int y)
        {
            for (int i = 0; i < navWindows.Count; i++)
            {
                // Bounds are inclusive on every edge, so a point on the right or bottom border
                // still counts.
                if (x >= navWindows[i].Left && x <= navWindows[i].Right && y >= navWindows[i].Top && y <= navWindows[i].Top + navWindows[i].Height)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Neither ROI method invalidates; the change appears on the next repaint, and only when
        /// ShowRois is set.
        /// </summary>
        public void ClearRois()
        {
            rois.Clear();
        }

        public void AddRois(List<Rectangle> newRois)
        {
            rois.AddRange(newRois);
        }

        /// <summary>
        /// Swaps the reference under the gate so a paint in progress never sees a half-updated
        /// overlay; nothing is invalidated.
        /// </summary>
        public void SetOverlay(Bitmap bm)
        {
            LockPaint();
            overlay = bm;
            UnlockPaint();
        }

        private void DrawOverlay(Graphics g)
        {
            if (overlay != null)
            {
                // Drawn at the top-left corner with no scaling to the panel.
                g.DrawImage(overlay, new Point(0, 0));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set before disposing the event, so later LockPaint and UnlockPaint calls skip
                // it.
                disposed = true;
                paintLock?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
