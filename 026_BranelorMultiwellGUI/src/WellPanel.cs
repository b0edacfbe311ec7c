/*
 * Draws one plate well as a panel whose background bitmap follows an enState, plus hover and press
 * feedback, with an activity map centered in a child PictureBox. In Single selection mode each
 * state change renders a fresh bitmap from the shared SVG set at the panel's current size. In
 * Groups mode it shows six cached bitmaps, rendered at construction or supplied by SetGroupColor.
 * Mouse events from the picture box go into the panel's own overrides, which update state or
 * imagery and then re-raise them through the public Evt events. Size changes and group color
 * changes call SetState again to redraw.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.XPath;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// Represents a plate cell as a colored panel.
    /// </summary>
    public class WellPanel : Panel
    {
        /// <summary>
        /// Raised only for a left click on a well in the Active state, after Single mode has
        /// already switched it to Focused.
        /// </summary>
        public event EventHandler<WellClickedEventArgs> EvtWellClicked;  // public --> LayoutSelectionDlg

        /// <summary>
        /// Raised after a right-click toggle, which happens only in Single mode with
        /// AllowActiveStateChange set, and carries the new active flag.
        /// </summary>
        public event EventHandler<WellActiveStateChangedEventArgs> EvtWellActiveStateChanged;  // public --> LayoutSelectionDlg
        /// <summary>
        /// These are re-raised after the panel's own handling; Down and Up are skipped for Disabled
        /// and Deactivated wells, while Move is always forwarded.
        /// </summary>
        public event EventHandler<MouseEventArgs> EvtMouseDown;  // public --> WellSelectionControl
        public event EventHandler<MouseEventArgs> EvtMouseUp;  // public --> WellSelectionControl
        public event EventHandler<MouseEventArgs> EvtMouseMove;  // public --> WellSelectionControl

        /// <summary>
        /// The hover color is applied only while the cursor is over a well that is neither
        /// Deactivated nor Disabled; when both colors are equal, enter and leave do not write
        /// BackColor at all.
        /// </summary>
        private Color mouseOverBackColor = Color.Transparent;
        private Color defaultBackColor = Color.Transparent;

        /// <summary>
        /// True while the cursor is inside the client rectangle, including over child controls; it
        /// is set even for Disabled or Deactivated wells, so a later SetState can pick the hover
        /// image.
        /// </summary>
        private bool mouseOver = false;

        private enState currentState;
        private MultiwellSelection.enSelectionMode selectionMode;

        /// <summary>
        /// Read only in Groups mode and left null when the panel starts in Single mode; mouse-down
        /// and mouse-over start as renders of the focus-selected SVG until SetGroupColor supplies
        /// other bitmaps.
        /// </summary>
        private Bitmap imageWellActiveGroup;
        private Bitmap imageWellDeactivatedGroup;
        private Bitmap imageWellDisabledGroup;
        private Bitmap imageWellFocusSelectedGroup;
        private Bitmap imageWellMouseDownGroup;
        private Bitmap imageWellMouseOverGroup;

        /// <summary>
        /// Render size for the cached group bitmaps, taken from the constructor's size; a resize
        /// does not change it, so those bitmaps are stretched by the Stretch layout.
        /// </summary>
        private int imageWidth = 100;
        private int imageHeight = 100;

        private Utils.SvgWellPanels svgPanels;

        /// <summary>
        /// Gets the zero-based well ID.
        /// </summary>
        public int ID { get; }

        public string Label { get; private set; }

        /// <summary>
        /// Default side of the activity-map box when no image is set; it is recomputed from Width
        /// on every size change.
        /// </summary>
        public int ActivityMapSideLength { get; private set; }

        /// <summary>
        /// Gates the right-click toggle between Active and Deactivated; false by default.
        /// </summary>
        public bool AllowActiveStateChange { get; set; } = false;

        /// <summary>
        /// Protected so derived panels can reorder it and attach tooltips to it.
        /// </summary>
        protected PictureBox pictureBox = new PictureBox();

        /// <summary>
        /// The size argument only sets bitmap render dimensions, not the control size, so the side
        /// length computed below comes from the panel's Width at this point. The well starts with
        /// the active image.
        /// </summary>
        protected WellPanel(int id, string label, MultiwellSelection.enSelectionMode selectionMode, Size size, Utils.SvgWellPanels svgPanels )
        {
            ID = id;
            Label = label;
            this.selectionMode = selectionMode;
            BackColor = Color.Transparent;

            DoubleBuffered = true;
            this.svgPanels = svgPanels;
            imageWidth = size.Width;
            imageHeight = size.Height;

            BackgroundImageLayout = ImageLayout.Stretch;
            BackgroundImage = svgPanels.WellActive.GetBitmap(imageWidth, imageHeight);
            if (selectionMode == MultiwellSelection.enSelectionMode.Groups)
            {
                imageWellActiveGroup = svgPanels.WellActive.GetBitmap(imageWidth, imageHeight);
                imageWellDeactivatedGroup = svgPanels.WellDeactivated.GetBitmap(imageWidth, imageHeight);
                imageWellDisabledGroup = svgPanels.WellDisabled.GetBitmap(imageWidth, imageHeight);
                imageWellFocusSelectedGroup = svgPanels.WellFocusSelected.GetBitmap(imageWidth, imageHeight);
                imageWellMouseDownGroup = svgPanels.WellFocusSelected.GetBitmap(imageWidth, imageHeight);
                imageWellMouseOverGroup = svgPanels.WellFocusSelected.GetBitmap(imageWidth, imageHeight);
            }

            // The activity map covers the middle of the well, so its mouse events are passed on to
            // the panel's handlers; without this, hovering or clicking over the map would not
            // reach the panel.
            pictureBox.BackColor = Color.Transparent;
            pictureBox.MouseClick += OnPictureBoxMouseClick;
            pictureBox.MouseDown += OnPictureBoxMouseDown;
            pictureBox.MouseMove += OnPictureBoxMouseMove;
            pictureBox.MouseUp += OnPictureBoxMouseUp;
            pictureBox.MouseEnter += OnPictureBoxMouseEnter;
            pictureBox.MouseLeave += OnPictureBoxMouseLeave;

            UpdatePreferredActivityMapSideLength();
            SetPictureBoxCoordinates(new Size(ActivityMapSideLength, ActivityMapSideLength));
            Controls.Add(pictureBox);
        }

        /// <summary>
        /// Ignored in Single mode, which renders from SVG. The bitmaps are stored by reference and
        /// shown at once by re-applying the current state.
        /// </summary>
        internal void SetGroupColor(WellPanelBitmapSet stateBitmaps)
        {
            if(selectionMode == MultiwellSelection.enSelectionMode.Single)
            { 
                return;
            }

            imageWellActiveGroup = stateBitmaps.BitmapWellActive;
            imageWellDeactivatedGroup = stateBitmaps.BitmapWellDeactivated;
            imageWellDisabledGroup = stateBitmaps.BitmapWellDisabled;
            imageWellFocusSelectedGroup = stateBitmaps.BitmapWellFocusSelected;
            imageWellMouseDownGroup = stateBitmaps.BitmapWellMouseDown;
            imageWellMouseOverGroup = stateBitmaps.BitmapWellMouseOver;

            SetState(currentState);
        }

        /// <summary>
        /// Applies the new colors at once, using the hover color only if the cursor is over a well
        /// that is neither Deactivated nor Disabled.
        /// </summary>
        internal void SetBackColors(Color defaultBackColor, Color mouseOverBackColor)
        {
            this.mouseOverBackColor = mouseOverBackColor;
            this.defaultBackColor = defaultBackColor;

            if (mouseOver && currentState != enState.Deactivated && currentState != enState.Disabled)
            {
                BackColor = mouseOverBackColor;
            }
            else
            {
                BackColor = defaultBackColor;
            }
        }

        internal enState GetState()
        {
            return currentState;
        }

        /// <summary>
        /// Maps the state to a background image and to the visibility of the activity map. Active
        /// and Focused honor the hover flag and leave BackColor untouched; Deactivated and Disabled
        /// reset BackColor and hide the map.
        /// </summary>
        public void SetState(enState state)
        {
            currentState = state;

            switch (state)
            {
                case enState.Active:
                {
                    if (selectionMode == MultiwellSelection.enSelectionMode.Single)
                    { 
                        // Single mode renders a new bitmap at the current Width and Height on
                        // every call, so the image always matches the panel size.
                        BackgroundImage = mouseOver ? svgPanels.WellMouseOver.GetBitmap(Width, Height)  : svgPanels.WellActive.GetBitmap(Width, Height);
                    }
                    else
                    {
                        BackgroundImage = mouseOver ? imageWellMouseOverGroup : imageWellActiveGroup;
                    }
                    pictureBox.Visible = true;
                    break;
                }

                case enState.Deactivated:
                {
                    // Deactivated ignores hover, so a hovered well shows its plain deactivated
                    // image.
                    BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellDeactivated.GetBitmap(Width, Height) : imageWellDeactivatedGroup;
                    
                    BackColor = defaultBackColor;
                    pictureBox.Visible = false;
                    break;
                }

                case enState.Disabled:
                {
                    BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellDisabled.GetBitmap(Width, Height) : imageWellDisabledGroup;
                    BackColor = defaultBackColor;
                    pictureBox.Visible = false;
                    break;
                }

                case enState.Focused:
                {
                    if (selectionMode == MultiwellSelection.enSelectionMode.Single)
                    {
                        BackgroundImage = mouseOver ? svgPanels.WellMouseOver.GetBitmap(Width, Height) : svgPanels.WellFocusSelected.GetBitmap(Width, Height);
                    }
                    else
                    {
                        BackgroundImage = mouseOver ? imageWellMouseOverGroup : imageWellFocusSelectedGroup;
                    }
                    pictureBox.Visible = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Disposes the previous map, then takes the given bitmap as the new image; activityMap
        /// must be non-null because its Size is read to resize and center the box.
        /// </summary>
        internal void SetActivityMap(Bitmap activityMap)
        {
            pictureBox.Image?.Dispose();

            pictureBox.Image = activityMap;
            SetPictureBoxCoordinates(activityMap.Size);
        }

        /// <summary>
        /// Keeps the current box size and position; the next size change falls back to the default
        /// square because no image is set.
        /// </summary>
        internal void ClearActivityMap()
        {
            pictureBox.Image = null;
        }

        /// <summary>
        /// Disabled wells ignore all clicks. A left click acts only on Active wells, so clicking a
        /// Focused well raises nothing.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (currentState == enState.Disabled)
                return;

            // Left Mouse Button -> select a well
            if (e.Button == MouseButtons.Left)
            {
                if (currentState == enState.Active)
                {
                    if (selectionMode == MultiwellSelection.enSelectionMode.Single)
                        SetState(enState.Focused);
                    EvtWellClicked?.Invoke(this, new WellClickedEventArgs(ID));
                }
            }

            // Right Mouse Button -> deactivate a well
            if (e.Button == MouseButtons.Right)
            {
                // Active and Focused both become Deactivated and only Deactivated returns to
                // Active, so isActive below is false unless the well was Deactivated before the
                // click.
                if (selectionMode == MultiwellSelection.enSelectionMode.Single && AllowActiveStateChange)
                {
                    if (currentState == enState.Deactivated)
                    {
                        SetState(enState.Active);
                    }
                    else
                    {
                        SetState(enState.Deactivated);
                    }

                    if (EvtWellActiveStateChanged != null)
                    {
                        bool isActive = currentState == enState.Active;
                        EvtWellActiveStateChanged(this, new WellActiveStateChangedEventArgs(ID, isActive));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the pressed image; Disabled and Deactivated wells neither change image nor raise
        /// EvtMouseDown.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (currentState == enState.Disabled || currentState == enState.Deactivated)
                return;

            BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellMouseDown.GetBitmap(Width, Height) : imageWellMouseDownGroup;

            EvtMouseDown?.Invoke(this, e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (currentState == enState.Disabled || currentState == enState.Deactivated)
                return;

            // Restores the hover image rather than the state image because the cursor is still
            // over the panel; OnMouseLeave later puts back the image for the state.
            BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellMouseOver.GetBitmap(Width, Height) : imageWellMouseOverGroup;

            EvtMouseUp?.Invoke(this, e);
        }

        /// <summary>
        /// Enter also fires when the cursor moves back from a child control, so the client
        /// rectangle check and the mouseOver flag stop the hover handling from running twice.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            // for why this is necessary, see https://stackoverflow.com/q/2088396
            if (ClientRectangle.Contains(PointToClient(Cursor.Position)) && !mouseOver)
            {
                mouseOver = true;

                // mouseOver is already set, so Disabled and Deactivated wells keep their image
                // here but still remember the hover.
                if (currentState == enState.Disabled || currentState == enState.Deactivated)
                    return;

                BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellMouseOver.GetBitmap(Width, Height) : imageWellMouseOverGroup;

                if (defaultBackColor != mouseOverBackColor)
                {
                    BackColor = mouseOverBackColor;
                }
            }
        }

        /// <summary>
        /// Moving onto the picture box or label raises Leave on the panel even though the cursor is
        /// still inside it; the containment check ignores that case.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // for why this is necessary, see https://stackoverflow.com/q/2088396
            if (!ClientRectangle.Contains(PointToClient(Cursor.Position)))
            {
                mouseOver = false;

                // Disabled has no case, so its image stays as it is; it never receives a hover
                // image anyway.
                switch (currentState)
                {
                    case enState.Active:
                        BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellActive.GetBitmap(Width, Height) : imageWellActiveGroup;
                        // Refresh repaints at once instead of waiting for the next paint message.
                        Refresh();
                        break;

                    case enState.Deactivated:
                        BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellDeactivated.GetBitmap(Width, Height) : imageWellDeactivatedGroup;
                        Refresh();
                        break;

                    case enState.Focused:
                        BackgroundImage = selectionMode == MultiwellSelection.enSelectionMode.Single ? svgPanels.WellFocusSelected.GetBitmap(Width, Height) : imageWellFocusSelectedGroup;
                        Refresh();
                        break;
                }

                if (defaultBackColor != mouseOverBackColor)
                {
                    BackColor = defaultBackColor;
                }
            }
        }

        /// <summary>
        /// Forwarded for every state, unlike Down and Up.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            EvtMouseMove?.Invoke(this, e);
        }

        #region Event handlers for the activity map picture box

        /// <summary>
        /// The arguments are passed through unchanged, so their mouse coordinates are relative to
        /// the picture box, not the panel.
        /// </summary>
        private void OnPictureBoxMouseClick(object sender, MouseEventArgs e)
        {
            OnMouseClick(e);
        }

        private void OnPictureBoxMouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void OnPictureBoxMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void OnPictureBoxMouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void OnPictureBoxMouseEnter(object sender, EventArgs e)
        {
            OnMouseEnter(e);
        }

        private void OnPictureBoxMouseLeave(object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }

        #endregion

        /// <summary>
        /// The side length is recomputed before SetState re-renders at the new size. The box is
        /// then re-centered, keeping the image size if an image is set and otherwise using the new
        /// default square.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {

            UpdatePreferredActivityMapSideLength();
            SetState(currentState);
            
            if (pictureBox.Image != null)
            { 
                SetPictureBoxCoordinates(pictureBox.Image.Size);
            }
            else
            { 
                SetPictureBoxCoordinates(new Size(ActivityMapSideLength, ActivityMapSideLength));
            }

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Gives the side of a square whose diagonal is 95% of the width; for example, Width 100
        /// gives 100 × 1.41421 × 0.95 / 2 = 67.18, which rounds to 67.
        /// </summary>
        private void UpdatePreferredActivityMapSideLength()
        {
            ActivityMapSideLength = (int)Math.Round(Width * Math.Sqrt(2) * 0.95 / 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Centers the box and clamps at zero. For example, a 100×100 panel with a 67×67 box gives
        /// (100 − 67) / 2 = 16.5, which rounds away from zero to 17; a 120-wide box gives −10,
        /// which is clamped to 0, so it overflows to the right.
        /// </summary>
        protected void SetPictureBoxCoordinates(Size newSize)
        {
            // -> compute well center coordinates
            int centerX = (int)Math.Round((Width - newSize.Width) / 2.0, MidpointRounding.AwayFromZero);
            int centerY = (int)Math.Round((Height - newSize.Height) / 2.0, MidpointRounding.AwayFromZero);

            if (centerX < 0)
                centerX = 0;
            if (centerY < 0)
                centerY = 0;

            pictureBox.Location = new Point(centerX, centerY);
            pictureBox.Size = new Size(newSize.Width, newSize.Height);
        }

        /// <summary>
        /// Switching to Groups rebuilds the group bitmaps from the SVG set, which drops any set
        /// from SetGroupColor. No redraw happens here, so the old background stays until the next
        /// SetState or mouse event.
        /// </summary>
        public void SetSelectionMode( MultiwellSelection.enSelectionMode newSelectionMode )
        {
            if (newSelectionMode == selectionMode )
            {
                return;
            }
            else
            { 
                selectionMode = newSelectionMode;
            }
            if (selectionMode == MultiwellSelection.enSelectionMode.Groups)
            {
                imageWellActiveGroup = svgPanels.WellActive.GetBitmap(imageWidth, imageHeight);
                imageWellDeactivatedGroup = svgPanels.WellDeactivated.GetBitmap(imageWidth, imageHeight);
                imageWellDisabledGroup = svgPanels.WellDisabled.GetBitmap(imageWidth, imageHeight);
                imageWellFocusSelectedGroup = svgPanels.WellFocusSelected.GetBitmap(imageWidth, imageHeight);
                imageWellMouseDownGroup = svgPanels.WellFocusSelected.GetBitmap(imageWidth, imageHeight);
                imageWellMouseOverGroup = svgPanels.WellFocusSelected.GetBitmap(imageWidth, imageHeight);
            }
        }

        #region Dispose

        /// <summary>
        /// The picture box is also in Controls; disposing it again after the base call is allowed,
        /// because Dispose may be called more than once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                pictureBox?.Dispose();
            }
        }

        #endregion

        #region Event Classes

        /// <summary>
        /// Active and Focused show the activity map and react to hover; Deactivated and Disabled
        /// hide it, and Disabled also ignores clicks.
        /// </summary>
        public enum enState
        {
            Active,
            Deactivated,
            Disabled,
            Focused
        }

        /// <summary>
        /// Carries only the clicked well's ID.
        /// </summary>
        public class WellClickedEventArgs : EventArgs
        {
            public int WellID { get; }

            public WellClickedEventArgs(int wellID)
            {
                WellID = wellID;
            }
        }

        /// <summary>
        /// IsActive is true only when the toggle left the well Active.
        /// </summary>
        public class WellActiveStateChangedEventArgs : EventArgs
        {
            public int WellID { get; }
            public bool IsActive { get; }

            public WellActiveStateChangedEventArgs(int wellID, bool isActive)
            {
                WellID = wellID;
                IsActive = isActive;
            }
        }

        /// <summary>
        /// One bitmap per visual state, handed to SetGroupColor to color a group of wells in Groups
        /// mode.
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

        #endregion
    }
}
