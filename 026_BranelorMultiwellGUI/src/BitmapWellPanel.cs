/*
 * Renders one plate well into a cached Bitmap by layering a back color, a state-dependent
 * background image, an optional centered activity map and an optional fitted label. Every setter
 * for state, hover, size, map, draw mode or label updates its fields and then calls CreateBitmap,
 * which disposes and rebuilds currentBitmap; GetBitmap hands that image out. In White mode,
 * backgrounds are fetched from svgPanels at the current size on each state change. In GroupColors
 * mode, six cached group bitmaps are used instead, and SetGroupColor can replace them. bitmapLock
 * guards the swaps of currentBitmap and of the activity map.
 */
using System;
using System.Drawing;
using Branelor.Multiwell.GUI.Utils;

namespace Branelor.Multiwell.GUI
{
    public class BitmapWellPanel
    {
        /// <summary>
        /// Active and Focused show the activity map and can take the hover color. Deactivated and
        /// Disabled hide the map and force the default back color. Active is the enum's default
        /// value, so a new panel counts as Active before any SetState call.
        /// </summary>
        public enum enState
        {
            Active,
            Deactivated,
            Disabled,
            Focused
        };

        /// <summary>
        /// One background bitmap for each look a well can take in GroupColors mode, handed over as
        /// a whole to SetGroupColor.
        /// </summary>
        internal class WellPanelBitmapSet
        {
            public Bitmap BitmapWellActive { get; set; }
            public Bitmap BitmapWellDeactivated { get; set; }
            public Bitmap BitmapWellDisabled { get; set; }
            public Bitmap BitmapWellFocusSelected { get; set; }
            public Bitmap BitmapWellMouseDown { get; set; }
            public Bitmap BitmapWellMouseOver { get; set; }
        }


        public int ID { get; }
        /// <summary>
        /// Held around every read or swap of currentBitmap and foregroundImage, so GetBitmap sees
        /// either the old image or the finished new one.
        /// </summary>
        private readonly object bitmapLock = new object();


        public bool MouseOver { get; private set; } = false;
        public Size Size { get; private set; }
        public Point Location { get; set; }
        public int Width => Size.Width;
        public int Height => Size.Height;
        /// <summary>
        /// Side of the square area reserved for an activity map when none is loaded; it is
        /// recomputed from Width whenever the size changes.
        /// </summary>
        public int ActivityMapSideLength { get; private set; }

        private enState currentState;
        private Color mouseOverBackColor = Color.Transparent;
        private Color defaultBackColor = Color.Transparent;
        private Color backColor;
        private Bitmap backgroundImage = null;
        private bool foregroundVisible = true;
        private Bitmap foregroundImage = null;
        private Point foregroundLocation = new Point(0, 0);
        private Size foregroundSize = new Size(100, 100);
        private Bitmap currentBitmap;
        private string label;
        private bool labelVisible = false;
        private Font labelFont;

        private BitmapMultiwellSelection.enBackgroundDrawMode drawMode;
        /// <summary>
        /// Cached backgrounds for GroupColors mode; White mode does not read them and fetches fresh
        /// bitmaps from svgPanels instead.
        /// </summary>
        private Bitmap imageWellActiveGroup;
        private Bitmap imageWellDeactivatedGroup;
        private Bitmap imageWellDisabledGroup;
        private Bitmap imageWellFocusSelectedGroup;
        private Bitmap imageWellMouseDownGroup;
        private Bitmap imageWellMouseOverGroup;

        private SvgWellPanels svgPanels;

        /// <summary>
        /// Only GroupColors mode pre-renders the group bitmaps here, from the SVG set at the panel
        /// size. No SetState call is made, so backgroundImage stays null and the first image is
        /// only the transparent back color until a state is set.
        /// </summary>
        public BitmapWellPanel(int id, string label, BitmapMultiwellSelection.enBackgroundDrawMode drawMode,
            Size size, SvgWellPanels svgPanels)
        {
            ID = id;
            this.label = label;
            this.drawMode = drawMode;
            this.svgPanels = svgPanels;
            Size = size;

            this.labelFont = new Font(FontFamily.GenericSansSerif, 9);

            if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors)
            {
                imageWellActiveGroup = svgPanels.WellActive.GetBitmap(Width, Height);
                imageWellDeactivatedGroup = svgPanels.WellDeactivated.GetBitmap(Width, Height);
                imageWellDisabledGroup = svgPanels.WellDisabled.GetBitmap(Width, Height);
                imageWellFocusSelectedGroup = svgPanels.WellFocusSelected.GetBitmap(Width, Height);
                imageWellMouseDownGroup = svgPanels.WellFocusSelected.GetBitmap(Width, Height);
                imageWellMouseOverGroup = svgPanels.WellFocusSelected.GetBitmap(Width, Height);
            }

            this.backColor = Color.Transparent;

            UpdatePreferredActivityMapSideLength();
            // Centers an empty square foreground area. A 100 by 100 panel gets a 67 by 67 area at
            // (17, 17), since (100 - 67) / 2 = 16.5 rounds away from zero to 17.
            SetPictureBoxCoordinates(new Size(ActivityMapSideLength, ActivityMapSideLength));
        }

        /// <summary>
        /// White mode ignores the new set. Otherwise the bitmaps are stored as given, and the
        /// current state is applied again so backgroundImage points at the new group image before
        /// the redraw.
        /// </summary>
        internal void SetGroupColor(WellPanelBitmapSet stateBitmaps)
        {
            if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White)
                return;

            this.imageWellActiveGroup = stateBitmaps.BitmapWellActive;
            this.imageWellDeactivatedGroup = stateBitmaps.BitmapWellDeactivated;
            this.imageWellDisabledGroup = stateBitmaps.BitmapWellDisabled;
            this.imageWellFocusSelectedGroup = stateBitmaps.BitmapWellFocusSelected;
            this.imageWellMouseDownGroup = stateBitmaps.BitmapWellMouseDown;
            this.imageWellMouseOverGroup = stateBitmaps.BitmapWellMouseOver;

            SetState(this.currentState);
        }

        /// <summary>
        /// The hover color is used only while the pointer is over the well and the state is Active
        /// or Focused, which matches the colors that SetState and SetMouseOver choose.
        /// </summary>
        internal void SetBackColors(Color defaultBackColor, Color mouseOverBackColor)
        {
            this.mouseOverBackColor = mouseOverBackColor;
            this.defaultBackColor = defaultBackColor;

            if (MouseOver && (currentState != enState.Deactivated && currentState != enState.Disabled))
            {
                backColor = mouseOverBackColor;
            }
            else
            {
                backColor = defaultBackColor;
            }
            
            CreateBitmap();
        }

        internal enState GetState()
        {
            return this.currentState;
        }

        /// <summary>
        /// In White mode a bitmap is requested from svgPanels at the current size on every call; in
        /// GroupColors mode a cached group bitmap is picked. For Active and Focused, MouseOver
        /// swaps in the hover image, and backColor is left as it stands.
        /// </summary>
        public void SetState(enState state)
        {
            this.currentState = state;

            switch (state)
            {
                case enState.Active:
                    if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White)
                    {
                        backgroundImage = MouseOver ? 
                            svgPanels.WellMouseOver.GetBitmap(Width, Height) : 
                            svgPanels.WellActive.GetBitmap(Width, Height);
                    }
                    else
                    {
                        backgroundImage = MouseOver ? imageWellMouseOverGroup : imageWellActiveGroup;
                    }

                    foregroundVisible = true;
                    break;
                case enState.Deactivated:
                    backgroundImage = drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White ? 
                        svgPanels.WellDeactivated.GetBitmap(Width, Height) : imageWellDeactivatedGroup;
                    // Resets a hover color left by SetMouseOver, which sets backColor from the
                    // flag alone before it calls SetState.
                    backColor = defaultBackColor;
                    foregroundVisible = false;
                    break;
                case enState.Disabled:
                    backgroundImage = drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White ? 
                        svgPanels.WellDisabled.GetBitmap(Width, Height) : imageWellDisabledGroup;
                    backColor = defaultBackColor;
                    foregroundVisible = false;
                    break;
                case enState.Focused:
                    if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White)
                    {
                        backgroundImage = MouseOver ? 
                            svgPanels.WellMouseOver.GetBitmap(Width, Height) : 
                            svgPanels.WellFocusSelected.GetBitmap(Width, Height);
                    }
                    else
                    {
                        backgroundImage = MouseOver ? imageWellMouseOverGroup : imageWellFocusSelectedGroup;
                    }
                    foregroundVisible = true;
                    break;
            }

            CreateBitmap();
        }

        /// <summary>
        /// Does nothing when the flag is unchanged. On a change, SetState is called again so that
        /// the hover or plain background is chosen.
        /// </summary>
        public void SetMouseOver(bool mouseOver)
        {
            if (this.MouseOver != mouseOver)
            {
                MouseOver = mouseOver;
                backColor = MouseOver ? mouseOverBackColor : defaultBackColor;

                SetState(currentState);
            }
        }

        /// <summary>
        /// Takes ownership of activityMap: the previous map is disposed under the lock, and this
        /// one is disposed by a later set or clear. activityMap must not be null, since its Size is
        /// read to center it. A map larger than the panel is placed at (0, 0) and drawn at full
        /// size, so its overhang is cut off.
        /// </summary>
        internal void SetActivityMap(Bitmap activityMap)
        {
            lock (bitmapLock)
            {
                foregroundImage?.Dispose();
                foregroundImage = activityMap;
            }
            SetPictureBoxCoordinates(activityMap.Size);
            CreateBitmap();
        }

        /// <summary>
        /// Disposes and drops the current map, so the next CreateBitmap draws no foreground.
        /// </summary>
        internal void ClearActivityMap()
        {
            lock (bitmapLock)
            {
                foregroundImage?.Dispose();
                foregroundImage = null;
            }
           
            CreateBitmap();
        }

        /// <summary>
        /// Returns the panel's own bitmap, not a copy. The next CreateBitmap disposes it, so it is
        /// valid only until the panel changes again. It is null when Width or Height is zero or
        /// negative.
        /// </summary>
        public Bitmap GetBitmap()
        {
            lock (bitmapLock)
            {
                return currentBitmap;
            }
        }

        /// <summary>
        /// Layers are drawn in a fixed order, each over the last: the back color over the whole
        /// panel, then the background stretched to Width by Height, then the activity map in its
        /// centered rectangle when the state shows it, and the label last, on top.
        /// </summary>
        private void CreateBitmap()
        {
            lock (bitmapLock)
            {
                // Disposed before the size check, so a zero or negative size leaves no bitmap in
                // currentBitmap rather than the old image.
                currentBitmap?.Dispose();
                currentBitmap = null;

                if (Width <= 0 || Height <= 0)
                    return;

                currentBitmap = new Bitmap(Width, Height);

                using (var graph = Graphics.FromImage(currentBitmap))
                {
                    graph.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    using (var cb = new SolidBrush(backColor))
                    {
                        graph.FillRectangle(cb, new Rectangle(0, 0, Width, Height));
                    }

                    if (backgroundImage != null)
                    {
                        graph.DrawImage(backgroundImage, new Rectangle(0, 0, Width, Height));
                    }

                    if (foregroundVisible)
                    {
                        if (foregroundImage != null)
                        {
                            graph.DrawImage(foregroundImage, new Rectangle(foregroundLocation, foregroundSize));
                        }
                    }

                    if (labelVisible && !string.IsNullOrEmpty(label))
                    {
                        // Starts a quarter point above the set size because the loop subtracts
                        // 0.25 before each measurement, so the first try uses the set size. With a
                        // 9 pt font and a label that is too wide, sizes 9, 8.75, 8.5 and so on are
                        // measured until the text fits Width or the size reaches 0.25.
                        float fontSize = labelFont.Size + 0.25f;
                        SizeF stringSize;
                        do
                        {
                            fontSize -= 0.25f;
                            using (var labelFont = new Font(this.labelFont.FontFamily, fontSize, this.labelFont.Style))
                            {
                                stringSize = graph.MeasureString(label, labelFont);
                            }
                        }
                        while (Width < stringSize.Width && fontSize > 0.25f);

                        // Drawn at the last measured size, so stringSize matches and the text is
                        // centered. A label still wider than the panel at 0.25 pt gets a negative
                        // X and overhangs both edges.
                        using (var labelFont = new Font(this.labelFont.FontFamily, fontSize, this.labelFont.Style))
                        {
                            graph.DrawString(label, labelFont, Brushes.Black,
                                new PointF((Width - stringSize.Width) / 2f, (Height - stringSize.Height) / 2f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Size is set first so Width and Height are current, then the side length. SetState
        /// follows so White-mode backgrounds are fetched at the new size, and the foreground
        /// rectangle is centered last. Cached GroupColors bitmaps are not rebuilt here; they are
        /// stretched when drawn. Each step redraws.
        /// </summary>
        public void ChangeSize(System.Drawing.Size size)
        {
            this.Size = size;

            UpdatePreferredActivityMapSideLength();

            SetState(this.currentState);

            // With a map loaded, its rectangle is set to the map's own size, not the square side
            // length.
            if (this.foregroundImage != null)
                SetPictureBoxCoordinates(this.foregroundImage.Size);
            else
                SetPictureBoxCoordinates(new Size(ActivityMapSideLength, ActivityMapSideLength));
        }

        /// <summary>
        /// Width times sqrt(2) / 2 is the side of a square whose diagonal equals Width; 95% of that
        /// for a width of 100 is 67.18, rounded to 67. Height is not used.
        /// </summary>
        private void UpdatePreferredActivityMapSideLength()
        {
            //Set the activity map side as close as possible to the well side but in each case smaller so we see the well
            ActivityMapSideLength = (int)Math.Round(((double)Width) * Math.Sqrt(2) * 0.95 / 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds half pixels away from zero and clamps a negative offset to 0. For example, a map
        /// 120 wide in a panel 100 wide gives (100 - 120) / 2 = -10, which becomes 0.
        /// </summary>
        protected void SetPictureBoxCoordinates(Size newSize)
        {
            int newXCoordinate = (int)Math.Round((Width - newSize.Width) / 2.0, MidpointRounding.AwayFromZero);
            int newYCoordinate = (int)Math.Round((Height - newSize.Height) / 2.0, MidpointRounding.AwayFromZero);
            if (newXCoordinate < 0)
                newXCoordinate = 0;
            if (newYCoordinate < 0)
                newYCoordinate = 0;

            foregroundLocation = new Point(newXCoordinate, newYCoordinate);
            foregroundSize = new Size(newSize.Width, newSize.Height);
            CreateBitmap();
        }

        /// <summary>
        /// Switching to GroupColors rebuilds the six cached bitmaps from svgPanels, which replaces
        /// any set from SetGroupColor. backgroundImage is not chosen again here, so the redraw
        /// keeps the current background until the next SetState.
        /// </summary>
        public void SetDrawMode(BitmapMultiwellSelection.enBackgroundDrawMode newDrawMode)
        {
            if (newDrawMode == drawMode)
                return;

            this.drawMode = newDrawMode;

            if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors)
            {
                imageWellActiveGroup = svgPanels.WellActive.GetBitmap(Width, Height);
                imageWellDeactivatedGroup = svgPanels.WellDeactivated.GetBitmap(Width, Height);
                imageWellDisabledGroup = svgPanels.WellDisabled.GetBitmap(Width, Height);
                imageWellFocusSelectedGroup = svgPanels.WellFocusSelected.GetBitmap(Width, Height);
                imageWellMouseDownGroup = svgPanels.WellFocusSelected.GetBitmap(Width, Height);
                imageWellMouseOverGroup = svgPanels.WellFocusSelected.GetBitmap(Width, Height);
            }

            CreateBitmap();
        }

        /// <summary>
        /// Ignored in Deactivated and Disabled. The pressed background lasts only until the next
        /// SetState or OnMouseUp.
        /// </summary>
        public void OnMouseDown()
        {
            if (currentState == enState.Disabled || currentState == enState.Deactivated)
                return;

            if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White)
            {
                backgroundImage = svgPanels.WellMouseDown.GetBitmap(Width, Height);
            }
            else
            {
                backgroundImage = imageWellMouseDownGroup;
            }

            CreateBitmap();
        }

        /// <summary>
        /// Sets the hover background whatever MouseOver holds, and leaves currentState unchanged.
        /// </summary>
        public void OnMouseUp()
        {
            if (currentState == enState.Disabled || currentState == enState.Deactivated)
                return;

            if (drawMode == BitmapMultiwellSelection.enBackgroundDrawMode.White)
            {
                backgroundImage = svgPanels.WellMouseOver.GetBitmap(Width, Height);
            }
            else
            {
                backgroundImage = imageWellMouseOverGroup;
            }

            CreateBitmap();
        }

        public void SetLabel(string label)
        {
            this.label = label;
            CreateBitmap();
        }

        public void SetLabelVisible(bool visible)
        {
            this.labelVisible = visible;
            CreateBitmap();
        }

        /// <summary>
        /// CreateBitmap only reads this font's family, style and size to build its own sized fonts,
        /// which it disposes.
        /// </summary>
        public void SetLabelFont(Font font)
        {
            this.labelFont = font;
            CreateBitmap();
        }
    }
}
