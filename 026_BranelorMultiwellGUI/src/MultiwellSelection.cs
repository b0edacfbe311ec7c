/*
 * Shows a multiwell plate as a grid of clickable well panels over a scaled plate picture, and
 * tracks the focus, active state and group of each well. Initialize binds an InfoPlate. A plate
 * reset, or the first handle creation, rebuilds the panels in OnInfoPlateEvtReset, and
 * ResizeAndPlaceWellPanels then sizes the plate region, the well region and each panel from fixed
 * plate proportions. In Single mode one active well is focused at a time. In Groups mode, clicks
 * and dragged rectangles reassign wells through the replaceable GroupIDUpdater, and the shared
 * wellIDtoGroupID dictionary is what group events and panel colours are built from. Public setters
 * use Invoke to move onto the UI thread before they touch any control or dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.InstrumentBase;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    ///___________________________________________________________________________________________________
    /// <summary>
    ///  Component for well selection including well state indication.
    /// </summary>
    ///___________________________________________________________________________________________________
    public class MultiwellSelection : UserControl
    {
        /// <summary>
        /// Single lets one active well at a time take the focus. Groups lets clicks and dragged
        /// rectangles assign wells to groups. The mode is read by the click, mouse and layout code,
        /// and it is also passed to every well panel when the panel is created.
        /// </summary>
        public enum enSelectionMode
        {
            Single = 0,
            Groups = 1,
        }

        /// <summary>
        /// Temporary overlay shown while a selection rectangle is dragged. It paints a snapshot of
        /// the plate as its background and, unless hidden, a dotted frame with a fill on top. Only
        /// this overlay repaints on each mouse move, not the plate controls underneath.
        /// </summary>
        private sealed class PanelDrawRectangle : Panel
        {
            /// <summary>
            /// Rectangle in this panel's client coordinates; it is only drawn while hide is false.
            /// </summary>
            private Rectangle drawRectangle;
            private Pen       framePen;
            private Brush     fillBrush;
            /// <summary>
            /// Set by HideDrawRectangle when the dragged rectangle has zero size, and cleared again
            /// by the next SetDrawRectangle.
            /// </summary>
            private bool      hide;

            ///___________________________________________________________________________________________________
            /// <summary>
            ///  Initializes a new instance of the PanelDrawRectangle class.
            /// </summary>
            /// <param name="frameColor">
            ///  The color.
            /// </param>
            /// <param name="lineWidth">
            ///  Width of the line.
            /// </param>
            /// <param name="fillColor">
            ///  The fill color.
            /// </param>
            /// <param name="background">
            ///  The background.
            /// </param>
            ///___________________________________________________________________________________________________
            public PanelDrawRectangle(Color frameColor, float lineWidth, Color fillColor, Bitmap background)
            {
                // Double buffering keeps the snapshot background and the rectangle from
                // flickering, since Invalidate is called on every mouse move.
                DoubleBuffered     = true;
                BackgroundImage    = background;
                framePen           = new Pen(frameColor, lineWidth);
                // The pen straddles the rectangle edge, and the dotted dash style marks the frame
                // as a selection.
                framePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
                framePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                fillBrush          = new SolidBrush(fillColor);
                drawRectangle      = new Rectangle();
            }

            /// <summary>
            /// Sets the draw rectangle.
            /// </summary>
            /// <param name="rectangle">The rectangle.</param>
            public void SetDrawRectangle(Rectangle rectangle)
            {
                hide          = false;
                drawRectangle = rectangle;

                // Invalidate schedules OnPaint, which reads hide and drawRectangle, so the new
                // rectangle appears on the next paint.
                Invalidate();
            }

            /// <summary>
            /// Hides the draw rectangle.
            /// </summary>
            public void HideDrawRectangle()
            {
                hide = true;

                Invalidate();
            }

            ///___________________________________________________________________________________________________
            /// <summary>
            ///  Executes the paint action.
            /// </summary>
            /// <param name="e">
            ///  Paint event information.
            /// </param>
            ///___________________________________________________________________________________________________
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                // base.OnPaint draws the snapshot background first. The frame and then the fill
                // are drawn over it.
                if (!hide)
                {
                    Graphics grfx = e.Graphics;
                    grfx.DrawRectangle(framePen, drawRectangle);
                    grfx.FillRectangle(fillBrush, drawRectangle);
                }
            }

            ///___________________________________________________________________________________________________
            /// <summary>
            ///  Releases the pen and brush used for drawing.
            /// </summary>
            /// <param name="disposing">
            ///  true to disposing.
            /// </param>
            ///___________________________________________________________________________________________________
            protected override void Dispose(bool disposing)
            {
                // The pen and brush belong to this panel and are released only on explicit
                // disposal.
                if (disposing)
                {
                    fillBrush?.Dispose();
                    framePen?.Dispose();
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// EventArgs for the group selection event.
        /// </summary>
        public class GroupSelectionEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the group selection.
            /// </summary>
            /// <value>The group selection.</value>
            public Dictionary<int, List<int>> GroupSelection { get; private set; }
            /// <summary>
            /// Gets or sets a dictionary associating well ids with group ids.
            /// </summary>
            public Dictionary<int, int> WellIDToGroupID { get; set; }
            /// <summary>
            /// Gets or sets a value indicating whether [this event was triggered by a single well click]
            /// </summary>
            /// <value><c>true</c> if [is single well click]; otherwise, <c>false</c>.</value>
            public bool IsSingleWellClick { get; set; }
            /// <summary>
            /// The clicked well. Only valid when <see cref="IsSingleWellClick"/>is true.
            /// </summary>
            public int ClickedWell { get; set; }
            /// <summary>
            /// Initializes a new instance of the <see cref="GroupSelectionEventArgs" /> class.
            /// </summary>
            /// <param name="groupSelection">The group selection.</param>
            /// <param name="wellIDToGroupID"></param>
            /// <param name="singleWellClick"></param>
            /// <param name="clickedWell"></param>
            public GroupSelectionEventArgs(Dictionary<int, List<int>> groupSelection, Dictionary<int, int> wellIDToGroupID, bool singleWellClick = false, int clickedWell = -1)
            {
                // Both dictionaries are stored by reference. The callers in this control pass the
                // control's own wellIDtoGroupID, so handlers that keep the args see later changes
                // to it.
                GroupSelection = groupSelection;
                WellIDToGroupID = wellIDToGroupID;
                IsSingleWellClick = singleWellClick;
                // -1 is the default for events that were not caused by a single well click.
                ClickedWell = clickedWell;
            }
        }

        /// <summary>
        /// EventArgs for the activity map size event.
        /// </summary>
        public class ActivityMapSizeEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the final activity size.
            /// </summary>
            /// <value>The activity map size.</value>
            public int ActivityMapSideLength { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ActivityMapSizeEventArgs" /> class.
            /// </summary>
            /// <param name="sideLength">The side length.</param>
            public ActivityMapSizeEventArgs(int sideLength)
            {
                // The raisers in this control take this value from the first well panel.
                ActivityMapSideLength = sideLength;
            }
        }


        #region Types

        /// <summary>
        /// Grid dimensions copied from the plate in OnInfoPlateEvtReset. ResizeAndPlaceWellPanels
        /// uses them to divide the well region into equal cells.
        /// </summary>
        private int                                         columns;
        private int                                         rows;
        /// <summary>
        /// Returned by the lookup methods when no well matches. It is also the focused ID when the
        /// plate has no wells.
        /// </summary>
        private const int                                   invalidWellID = -1;
        /// <summary>
        /// Maps each well ID to its grid column (X) and row (Y). The disabled filler panels added
        /// for 72-well layouts are included.
        /// </summary>
        private Dictionary<int, System.Drawing.Point>       wellLocations = new Dictionary<int, System.Drawing.Point>();
        /// <summary>
        /// Every panel by ID, real wells and filler panels alike; cleared and refilled on each
        /// plate reset.
        /// </summary>
        private Dictionary<int, WellPanelWithLabel>         wellPanels    = new Dictionary<int, WellPanelWithLabel>();
        /// <summary>
        /// Set to the top-left well after each reset. Focus is only drawn in Single mode.
        /// </summary>
        private int                                         focusedWellID = invalidWellID;
        /// <summary>
        /// Only real wells get an entry, each starting as active on reset; filler panels have none.
        /// </summary>
        private Dictionary<int,bool>                        activatedWells = new Dictionary<int, bool>();  // ID -> activeState?
        /// <summary>
        /// Plate bound by Initialize and null until then. GroupSelectionMouseDown reads its
        /// WellCount, so Initialize must come before any group mouse input.
        /// </summary>
        protected InfoPlate                                 plate;
        private InfoPlate.enPlateLayout                     currentLayout;
        /// <summary>
        /// Set on every size change and cleared by the next timer tick; OnTimerResizeTick uses it
        /// to wait for the size to settle.
        /// </summary>
        private bool                                        resizingInProgress;
        /// <summary>
        /// Debounce timer for resizing. Its interval and Tick handler are set in the constructor.
        /// </summary>
        private System.Windows.Forms.Timer                  timerResize = new System.Windows.Forms.Timer();
        /// <summary>
        /// Group that clicks and rectangles assign wells to. InvalidGroupID stands for no group.
        /// </summary>
        private int                                         currentGroupID = InvalidGroupID;
        private enSelectionMode                             selectionMode;
        /// <summary>
        /// True from the first mouse move away from the press point until release. While it is
        /// true, the overlay panel replaces the plate region on screen.
        /// </summary>
        private volatile bool                               drawingRectangle = false;
        private bool                                        mouseDown = false;
        /// <summary>
        /// Screen coordinates, because every mouse handler passes Control.MousePosition.
        /// </summary>
        private System.Drawing.Point                        mouseDownPosition;
        private System.Drawing.Point                        mouseCurrentPosition;
        /// <summary>
        /// Selection rectangle in screen coordinates, kept normalised so Width and Height are never
        /// negative.
        /// </summary>
        private System.Drawing.Rectangle                    drawRectangle;
        /// <summary>
        /// Replaced by a fresh overlay in each InitDrawRectangle and disposed in
        /// RemoveDrawRectangle.
        /// </summary>
        private PanelDrawRectangle                          panelDrawRectangle = new PanelDrawRectangle(Color.Black, 1.0f, Color.Gray, new Bitmap(10, 10));
        /// <summary>
        /// Registered group IDs. The constructor adds InvalidGroupID first, SetGroup only appends,
        /// and RemoveGroup refuses InvalidGroupID, so groupIDs[0] is always InvalidGroupID.
        /// </summary>
        private List<int>                                   groupIDs = new List<int> ();
        /// <summary>
        /// Colour of each group. ResizeAndPlaceWellPanels sets it briefly to Color.Empty to force
        /// the group bitmaps to be rendered again.
        /// </summary>
        private Dictionary<int, Color>                      groupIDtoColor = new Dictionary<int, Color> ();
        /// <summary>
        /// Prerendered well bitmaps for each group, sized to the current wells and handed to panels
        /// by UpdateGroupAssigmentGUI.
        /// </summary>
        private Dictionary<int, WellPanel.WellPanelBitmapSet> groupIDBitmaps = new Dictionary<int, WellPanel.WellPanelBitmapSet>();
        /// <summary>
        /// Group of each real well, InvalidGroupID when the well is ungrouped. Rebuilt on every
        /// reset and passed by reference in every GroupSelectionEventArgs.
        /// </summary>
        private Dictionary<int, int>                        wellIDtoGroupID = new Dictionary<int, int> ();
        private bool                                        allowActiveStateChange = true;
        /// <summary>
        /// Set by Finish. Once it is true, OnInfoPlateEvtReset returns without rebuilding anything.
        /// </summary>
        private bool                                        isFinishing = false;
        /// <summary>
        /// Shared SVG templates. They are used for the group bitmaps and handed to every
        /// WellPanelWithLabel, and CreateWellPanelBitmapSet recolours them temporarily.
        /// </summary>
        private Utils.SvgWellPanels                         svgPanels;

        /// <summary>
        /// Plate pictures picked by PlacePlateImage according to well count; disposed together with
        /// the control.
        /// </summary>
        Metafile  backgroundImage24Well  = new Metafile(new System.IO.MemoryStream(Properties.Resources.Multiwell_24well_plate_no_wells1));
        Metafile  backgroundImage96Well  = new Metafile(new System.IO.MemoryStream(Properties.Resources.Multiwell_96well_plate_no_wells1));
        Bitmap    backgroundImageNoHardware = new Bitmap(Properties.Resources.Multiwell_Undefined_Plate);

        /// <summary>
        /// Size of the reference plate picture. The relative and per-well constants below use these
        /// units and are scaled to the drawn size.
        /// </summary>
        private const int   plateWidth          = 740;
        private const int   plateHeight         = 520;
        private const double topLeftWellRelativeX = 0.060810810810810814;    // 45/740
        private const double topLeftWellRelativeY = 0.08653846153846154;    // 45 / 520
        /// <summary>
        /// Well pitch and inner margin on the reference plate for 24-well plates. Plates with 72 or
        /// 96 wells use the 55-unit values below.
        /// </summary>
        private const int   wellWidth24Well     = 110;
        private const int   wellHeight24Well    = 110;
        private const double wellMargin24Well   = 5;    // 5/110
        private const int   wellWidth96Well     = 55;
        private const int   wellHeight96Well    = 55;
        private const double wellMargin96Well   = 2.5;    // 2.5/55

        /// <summary>
        /// Group ID meaning that a well belongs to no group; it is drawn with white well bitmaps.
        /// </summary>
        public  const int   InvalidGroupID      = -1;        

        #endregion

        #region Events
        /// <summary>
        /// Raised when the focused well changes through a click, or through SetFocusedWell when
        /// launchEvent is true.
        /// </summary>
        public event EventHandler<WellPanel.WellClickedEventArgs> EvtWellFocused;
        /// <summary>
        /// Raised for active-state changes forwarded from panels, and by SetWellStates when
        /// launchEvent is true.
        /// </summary>
        public event EventHandler<WellPanel.WellActiveStateChangedEventArgs> EvtWellActiveStateChanged;
        /// <summary>
        /// Occurs when the group selection changed.
        /// </summary>
        public event EventHandler<GroupSelectionEventArgs> EvtGroupSelection;
        /// <summary>
        /// Occurs when the activity map side length changed.
        /// </summary>
        public event EventHandler<ActivityMapSizeEventArgs> EvtActivityMapSize;
        /// <summary>
        /// Occurs when a new InfoPlate has been loaded and is fully applied in this GUI.
        /// </summary>
        public event EventHandler<EventArgs> EvtReset;
        /// <summary>
        /// Occurs when the handle of this component has been created and all events have been connected.
        /// </summary>
        public event EventHandler EvtHandleCreatedFinished;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the preferred activity map side length.
        /// </summary>
        /// <value>The preferred activity map side length.</value>
        public int PreferredActivityMapSideLength
        {
            get
            {
                // ResizeAndPlaceWellPanels gives every panel the same size, so the first panel
                // stands for all of them. Returns 1 when no panels exist.
                return wellPanels.Count > 0 ? wellPanels.First().Value.ActivityMapSideLength : 1;
            }
        }

        /// <summary>
        /// The currently selected group to which clicked wells get assigned.
        /// </summary>
        public int CurrentGroupID
        {
            get { return currentGroupID; }
            // Changing the group recolours nothing. It only affects later clicks and rectangles
            // and the fill colour of the next rectangle.
            set { currentGroupID = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the active state of the inner wells can be changed by clicks
        /// </summary>
        /// <value><c>true</c> if [allow active state change]; otherwise, <c>false</c>.</value>
        public bool AllowActiveStateChange
        {
            get { return allowActiveStateChange; }
            set
            {
                // Existing panels are updated here. Panels created later copy the value in
                // OnInfoPlateEvtReset.
                allowActiveStateChange = value;
                foreach(var wellPanel in wellPanels.Values)
                {
                    // The filler panels of 72-well layouts receive the flag too, since they are in
                    // wellPanels.
                    wellPanel.AllowActiveStateChange = allowActiveStateChange;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether mouse clicks are currently being processed
        /// </summary>
        /// <value><c>true</c> if [allow mouse clicks]; otherwise, <c>false</c>.</value>
        public bool AllowMouseClick { get; set; }

        /// <summary>
        /// Gets the group identifier updater.
        /// </summary>
        /// <value>True for: bool isSingleClick. 
        /// The blue dot (isSingleClick true) means: ID - Assignment not current? Go ID assignment - ID is not deactivation : ID is deactivation
        /// The red box (isSingleClick false) means: ID - Assignment not current? Go ID assignment : ID is deactivation</value>
        public Func<(int currentGroupID, int selectionGroupID, bool isSingleClick), int> GroupIDUpdater { get; set; }
        #endregion
        #region Constructors
        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Initializes a new instance of the MultiwellSelection control.
        /// </summary>
        ///___________________________________________________________________________________________________
        public MultiwellSelection()
        {
            // InitializeComponent must run first, because the mouse hookups below use
            // panelPlateRegion and panelWellRegion.
            InitializeComponent();

            // Load custom SVG panels
            svgPanels = new SvgWellPanels();

            DoubleBuffered = true;
            // The plate setup is deferred until the handle exists; OnHandleCreated completes it.
            HandleCreated += OnHandleCreated;
            // The no-group entry is registered with a white bitmap set at a placeholder size of
            // 37x37. In Groups mode, ResizeAndPlaceWellPanels renders it again at the real well
            // size.
            groupIDs.Add(InvalidGroupID);
            groupIDtoColor.Add(InvalidGroupID, Color.White);
            groupIDBitmaps.Add(InvalidGroupID, CreateWellPanelBitmapSet(Color.White, new Size(37, 37)));
            CurrentGroupID = InvalidGroupID;

            // The timer starts stopped; OnSizeChanged starts it.
            timerResize.Stop();
            timerResize.Interval = 250;
            timerResize.Tick += OnTimerResizeTick;

            // Draw Rectangle WorkArround: For the first time, Events from WellPanels aren't called if the Mousedown is on a WellPanel, not on the WellRegion
            panelPlateRegion.MouseDown += OnPanelPlateRegionMouseDown;
            panelPlateRegion.MouseMove += OnPanelPlateRegionMouseMove;
            panelPlateRegion.MouseUp += OnPanelPlateRegionMouseUp;
            // The plate region, the well region and the well panels all feed the same three
            // rectangle-selection steps, so a drag works wherever it starts.
            panelWellRegion.MouseDown += OnPanelWellRegionMouseDown;
            panelWellRegion.MouseMove += OnPanelWellRegionMouseMove;
            panelWellRegion.MouseUp += OnPanelWellRegionMouseUp;

            // Setting the property rather than the field also pushes the value to existing panels,
            // though none exist yet at this point.
            AllowActiveStateChange = true;
            AllowMouseClick = true;
            // Default updater. For a single click it toggles: the well gets the selection group
            // unless it is already in it, and then it goes back to InvalidGroupID. For rectangles
            // and programmatic changes it always returns the selection group. Example: a well in
            // group 3 with current group 3 becomes -1 on a single click, and 3 again on the next
            // click.
            GroupIDUpdater = (state) => state.isSingleClick ? (state.currentGroupID != state.selectionGroupID ? state.selectionGroupID : InvalidGroupID) : state.selectionGroupID;
        }
        #endregion

        /// <summary>
        /// Covers an Initialize call made before the handle existed. OnInfoPlateEvtReset returned
        /// early then, so a bound plate with an empty well region means the build is still pending.
        /// </summary>
        private void OnHandleCreated(object sender, EventArgs e)
        {
            if(plate == null || panelWellRegion.Controls.Count != 0)
            { return; }

            OnInfoPlateEvtReset(plate, EventArgs.Empty); // the initialization from the plate was skipped, because the handle was not previously created => we create the plate now
            // First size report after the deferred build; later reports come from the resize
            // timer.
            if (EvtActivityMapSize != null && wellPanels.Count > 0)
            {
                if(wellPanels.First().Value != null)
                {
                    EvtActivityMapSize(this, new ActivityMapSizeEventArgs(wellPanels.First().Value.ActivityMapSideLength));
                }
            }

            // Raised only on the path that performed the deferred build; the early return above
            // skips it.
            EvtHandleCreatedFinished?.Invoke(this, EventArgs.Empty);
            
        }

        ///___________________________________________________________________________________________________
        /// <summary>
        /// Creates a set of well panel bitmaps from a base color
        /// </summary>
        /// <param name="groupColor">Color of the 'active' well</param>
        /// <param name="size">The size.</param>
        /// <returns>WellPanelBitmapSet.</returns>
        ///___________________________________________________________________________________________________
        private WellPanel.WellPanelBitmapSet CreateWellPanelBitmapSet(Color groupColor, Size size)
        {
            // Renders the six well states from the shared SVG templates, which use white as the
            // placeholder for the group colour.
            var result = new WellPanel.WellPanelBitmapSet();
            // A zero dimension falls back to 100 pixels, so GetBitmap never receives a zero size.
            int width = (size.Width == 0) ? 100 : size.Width;
            int height = (size.Height == 0) ? 100 : size.Height; // sometimes the size is zero when this method is called.

            // Pressed wells use the group colour darkened to 90 percent per channel, truncated.
            // For example, (200, 40, 100) becomes (180, 36, 90).
            Color mouseDownColor = Color.FromArgb((int) (groupColor.R * 0.9), (int)(groupColor.G * 0.9), (int)(groupColor.B * 0.9));
            Color mouseOverColor = GetMouseOverColor(groupColor);


            // Each template is recoloured in place, so the order replace, render, restore must be
            // kept. A template left coloured would no longer contain white for the next call to
            // replace.
            svgPanels.WellActive.ReplaceColor(System.Drawing.Color.White, groupColor);
            svgPanels.WellFocusSelected.ReplaceColor(System.Drawing.Color.White, groupColor);
            svgPanels.WellMouseDown.ReplaceColor(System.Drawing.Color.White, mouseDownColor);
            svgPanels.WellMouseOver.ReplaceColor(System.Drawing.Color.White, mouseOverColor);

            // The deactivated and disabled bitmaps come from templates that are never recoloured,
            // so they look the same for every group.
            result.BitmapWellActive = svgPanels.WellActive.GetBitmap(width, height);
            result.BitmapWellDeactivated = svgPanels.WellDeactivated.GetBitmap(width, height);
            result.BitmapWellDisabled = svgPanels.WellDisabled.GetBitmap(width, height);
            result.BitmapWellFocusSelected = svgPanels.WellFocusSelected.GetBitmap(width, height);
            result.BitmapWellMouseDown = svgPanels.WellMouseDown.GetBitmap(width, height);
            result.BitmapWellMouseOver = svgPanels.WellMouseOver.GetBitmap(width, height);

            // Reset SVG to base case
            svgPanels.WellActive.ReplaceColor(groupColor, System.Drawing.Color.White);
            svgPanels.WellFocusSelected.ReplaceColor(groupColor, System.Drawing.Color.White);
            svgPanels.WellMouseDown.ReplaceColor(mouseDownColor, System.Drawing.Color.White);
            svgPanels.WellMouseOver.ReplaceColor(mouseOverColor, System.Drawing.Color.White);

            return result;
        }

        
        /// <summary>
        /// Brightens each channel by 30 percent and clamps it at 255. Any result below 60 is
        /// replaced with 100, so dark colours still show a visible hover. Example: (200, 40, 100)
        /// gives 260, 52 and 130, which become (255, 100, 130).
        /// </summary>
        private Color GetMouseOverColor(Color baseColor)
        {
            int r = (int)(baseColor.R * 1.3);
            int g = (int)(baseColor.G * 1.3);
            int b = (int)(baseColor.B * 1.3);
            if (r > 255)
            {
                r = 255;
            }
            else if (r < 60)
            {
                r = 100;
            }
            if (g > 255)
            {
                g = 255;
            }
            else if (g < 60)
            {
                g = 100;
            }
            if (b > 255)
            {
                b = 255;
            }
            else if (b < 60)
            {
                b = 100;
            }
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Delegates like this one let a public method call itself again on the UI thread through
        /// Invoke, with the same arguments.
        /// </summary>
        delegate void DelegateInitialize(InfoPlate infoPlate, enSelectionMode selectionMode);

        ///___________________________________________________________________________________________________
        /// <summary>
        ///  This function initializes all settings (known sites, selected channel, etc.) of the controls
        ///  - with respect to plate settings.
        /// </summary>
        /// <param name="infoPlate">
        ///  The plate information.
        /// </param>
        /// <param name="mode">
        ///  The selection mode.
        /// </param>
        ///___________________________________________________________________________________________________
        public void Initialize(InfoPlate infoPlate, enSelectionMode mode)
        {
            // Invoke blocks the calling thread until the UI thread has finished the whole
            // initialisation.
            if (InvokeRequired)
            {
                Invoke(new DelegateInitialize(Initialize), infoPlate, mode);
                return;
            }

            // Unsubscribing from the previous plate stops its later resets from rebuilding this
            // control.
            if (plate != null)
            {
                plate.EvtReset -= OnInfoPlateEvtReset;
            }
            // The mode must be stored before the reset below, because panel creation and focus
            // setup read it.
            selectionMode = mode;
            plate = infoPlate;
            plate.EvtReset += OnInfoPlateEvtReset;
            // If the handle does not exist yet, OnInfoPlateEvtReset skips this rebuild and
            // OnHandleCreated performs it later.
            OnInfoPlateEvtReset(infoPlate, EventArgs.Empty);
        }
        
        /// <summary>
        /// This function is called if the activity map size is finalized (no more updates to this GUI are expected)
        /// </summary>
        public void Finish()
        {
            // After this call, neither the plate's event nor a direct call to OnInfoPlateEvtReset
            // rebuilds the wells. The existing panels stay as they are.
            if (plate != null)
            {
                plate.EvtReset -= OnInfoPlateEvtReset;
            }
            isFinishing = true;
        }

        delegate void DelegateOnInfoPlateEvtReset(object sender, EventArgs e);
        
        ///___________________________________________________________________________________________________
        /// <summary>
        /// Resets the GUI after a new InfoPlate has been loaded
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        ///  Event information.
        /// </param>
        ///___________________________________________________________________________________________________
        private void OnInfoPlateEvtReset(object sender, EventArgs e)
        {
            if (IsDisposed || !IsHandleCreated || isFinishing)
            {
                // avoid any problems with invoke and disposing
                return;
            }

            // Plate resets can arrive on another thread, so the whole rebuild runs on the UI
            // thread.
            if (InvokeRequired)
            {
                Invoke(new DelegateOnInfoPlateEvtReset(OnInfoPlateEvtReset), sender, e);
                return;
            }

            // The well region is hidden so half-built panels are not shown while they are removed
            // and recreated.
            panelWellRegion.Visible = false;

            // Only the click and active-state handlers are detached here; each panel is disposed
            // right after.
            foreach (WellPanelWithLabel wellPanel in wellPanels.Values)
            {
                wellPanel.EvtWellClicked -= OnWellPanelEvtWellClicked;
                wellPanel.EvtWellActiveStateChanged -= OnWellPanelEvtWellActiveStateChanged;
                if (!IsDisposed)
                {
                    panelWellRegion.Controls.Remove(wellPanel);
                }

                wellPanel.Dispose();
            }

            wellPanels.Clear();
            wellLocations.Clear();
            activatedWells.Clear();

            // Checked again after the teardown, so a disposed control gets no new panels.
            if (IsDisposed)
            {
                return;
            }

            // The sender must be the InfoPlate. Initialize and OnHandleCreated both pass the plate
            // itself.
            InfoPlate infoPlate = (InfoPlate)sender;
            currentLayout = infoPlate.PlateLayout;
            PlacePlateImage(infoPlate.WellCount);
            panelPlateRegion.Visible = true;
            columns = infoPlate.Columns;
            rows = infoPlate.Rows;

            // Undefined layouts and empty plates get only the plate picture and no panels.
            if (currentLayout != InfoPlate.enPlateLayout.Undefined
                && infoPlate.WellCount > 0)
            {
                // create wells
                foreach (var wellInfo in infoPlate.Wells.Values)
                {
                    // InfoSite only carries the values across. Its GridX and GridY become the
                    // panel's column and row in wellLocations.
                    InfoSite site = new InfoSite();
                    site.ID = wellInfo.ID;
                    site.Name = wellInfo.Label;
                    site.GridX = wellInfo.GridLocation.X;
                    site.GridY = wellInfo.GridLocation.Y;
                    site.X = wellInfo.Location.X;
                    site.Y = wellInfo.Location.Y;
                    wellLocations.Add(site.ID, new System.Drawing.Point(site.GridX, site.GridY));

                    WellPanelWithLabel wellPanel = new WellPanelWithLabel(site.ID, site.Name, selectionMode, new Size(100, 100), svgPanels);
                    // Labels start hidden; SetWellLabels can show them.
                    wellPanel.SetLabelVisibility(false);
                    wellPanel.AllowActiveStateChange = AllowActiveStateChange;
                    wellPanel.EvtWellClicked += OnWellPanelEvtWellClicked;
                    wellPanel.EvtWellActiveStateChanged += OnWellPanelEvtWellActiveStateChanged;
                    wellPanel.EvtMouseDown += OnWellPanelEvtMouseDown;
                    wellPanel.EvtMouseMove += OnWellPanelEvtMouseMove;
                    wellPanel.EvtMouseUp += OnWellPanelEvtMouseUp;
                    wellPanels.Add(wellPanel.ID, wellPanel);
                    // Every real well starts out active.
                    activatedWells.Add(wellPanel.ID, true);
                }

                // create fake panels to fit up to a 24 well plate (this way, we can represent e.g. 6-well plates on the same panel which are faked as 24-well plates in the kernel)
                int highestWellID = infoPlate.Wells.Keys.ToList().Max() + 1;
                // Only the two 72-well layouts get filler panels. The outer loop visits rows 0 and
                // 7 (row += 7 then reaches 14 and stops) and makes one disabled, unlabelled panel
                // per column. Their IDs count up from the highest real ID plus one. Filler panels
                // get no event handlers and no group or active-state entries.
                if (currentLayout == InfoPlate.enPlateLayout.Plate_72W500_100FMA ||
                    currentLayout == InfoPlate.enPlateLayout.Plate_72W500_100PMA)
                {
                    for (int row = 0; row < 8; row += 7)
                    {
                        // top and bottom row
                        for (int col = 0; col < columns; col++)
                        {
                            InfoSite site = new InfoSite();
                            site.ID = highestWellID;
                            site.GridX = col;
                            site.GridY = row;
                            wellLocations.Add(site.ID, new System.Drawing.Point(site.GridX, site.GridY));

                            WellPanelWithLabel wellPanel = new WellPanelWithLabel(site.ID, site.Name, selectionMode, new Size(100, 100), svgPanels);
                            wellPanel.AllowActiveStateChange = AllowActiveStateChange;
                            wellPanel.SetState(WellPanel.enState.Disabled);
                            wellPanel.SetLabelVisibility(false);
                            wellPanels.Add(wellPanel.ID, wellPanel);

                            highestWellID++;
                        }
                    }
                }
            }

            // create well panels
            focusedWellID = GetTopLeftWellID(infoPlate.Wells);
            // Every real well starts in groupIDs[0], which is InvalidGroupID. Assignments are
            // therefore cleared on each reset, while the group list, colours and bitmaps survive.
            wellIDtoGroupID.Clear();
            foreach (var wellID in infoPlate.Wells.Keys)
            {
                wellIDtoGroupID.Add(wellID, groupIDs[0]);
            }
            // In Groups mode focusedWellID is still set, but no panel is drawn as focused here.
            if (selectionMode == enSelectionMode.Single // only in single mode
                && currentLayout != InfoPlate.enPlateLayout.Undefined
                && wellPanels.ContainsKey(focusedWellID))
            {   // init the top-left cosmetically focused well
                wellPanels[focusedWellID].SetState(WellPanel.enState.Focused);
            }

            // Panels are sized and placed before they are added to the well region, and the region
            // is shown only after all of them are in.
            ResizeAndPlaceWellPanels();
            foreach (var wellPanel in wellPanels.Values)
            {
                panelWellRegion.Controls.Add(wellPanel);
            }
            panelWellRegion.Visible = true;


            // EvtReset tells listeners that the new plate is fully displayed.
            EvtReset?.Invoke(this, new EventArgs());
        }

        
        /// <summary>
        /// Picks the background by well count: 0 shows the undefined-plate picture, 24 the 24-well
        /// picture, and 72 and 96 share the 96-well picture. Any other count leaves the previous
        /// image in place.
        /// </summary>
        private void PlacePlateImage(int wellCount)
        {
            switch (wellCount)
            {
                case 0:
                    panelPlateRegion.BackgroundImage = backgroundImageNoHardware;
                    break;
                case 24:
                    panelPlateRegion.BackgroundImage = backgroundImage24Well;
                    break;
                case 72:
                case 96:
                    panelPlateRegion.BackgroundImage = backgroundImage96Well;
                    break;
            }
        }

        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Gets the topmost, leftmost well ID in a given dictionary of InfoWell objects.
        /// </summary>
        /// <param name="wellInfo">
        ///  The wellinformation.
        /// </param>
        /// <returns>
        ///  The top left well identifier.
        /// </returns>
        ///___________________________________________________________________________________________________
        private int GetTopLeftWellID(Dictionary<int, InfoWell> wellInfo)
        {
            // Finds the smallest row, then the smallest column within that row. Example: wells at
            // grid (2,0), (0,1) and (1,0) give the one at (1,0). An empty dictionary returns
            // invalidWellID.
            int topLeftWellID   = invalidWellID;
            int topLeftWellX    = int.MaxValue;
            int topLeftWellY    = int.MaxValue;

            foreach (var infoWell in wellInfo.Values)
            {
                if ((infoWell.GridLocation.Y < topLeftWellY) || ((infoWell.GridLocation.Y == topLeftWellY) && (infoWell.GridLocation.X < topLeftWellX)))
                {
                    topLeftWellX    = infoWell.GridLocation.X;
                    topLeftWellY    = infoWell.GridLocation.Y;
                    topLeftWellID   = infoWell.ID;
                }
            }

            return topLeftWellID;
        }

        delegate int DelegateGetWellID(System.Drawing.Point gridLocation);
        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Returns the well ID at a given grid location.
        /// </summary>
        /// <param name="gridLocation">
        ///  The grid location.
        /// </param>
        /// <returns>
        ///  The well identifier.
        /// </returns>
        ///___________________________________________________________________________________________________
        public int GetWellID(System.Drawing.Point gridLocation)
        {
            // Invoke returns the result from the UI thread as an object, hence the cast.
            if (InvokeRequired)
            {
                return (int)Invoke(new DelegateGetWellID(GetWellID), gridLocation);
            }

            int result = invalidWellID;

            // Linear scan over all locations, filler panels included. Returns invalidWellID when
            // no well sits at the given column and row.
            foreach (var wellLocation in wellLocations)
            {
                if (wellLocation.Value.X == gridLocation.X && wellLocation.Value.Y == gridLocation.Y)
                {
                    result = wellLocation.Key;
                }
            }

            return result;
        }

        delegate System.Drawing.Point DelegateGetGridLocation(int wellID);
        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Returns the grid location of a given well ID.
        /// </summary>
        /// <param name="wellID">
        ///  The well identifier.
        /// </param>
        /// <returns>
        ///  The grid location.
        /// </returns>
        ///___________________________________________________________________________________________________
        public System.Drawing.Point GetGridLocation(int wellID)
        {
            if(InvokeRequired)
            {
                return (System.Drawing.Point)Invoke(new DelegateGetGridLocation(GetGridLocation), wellID);
            }

            // Defaults to (-1, -1) when the ID is unknown.
            System.Drawing.Point result = new System.Drawing.Point(invalidWellID, invalidWellID);
            foreach (var wellLocation in wellLocations)
            {
                if (wellLocation.Key == wellID)
                {
                    result.X = wellLocation.Value.X;
                    result.Y = wellLocation.Value.Y;
                }
            }
            return result;
        }

        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Executes the "well clicked event".
        /// </summary>
        /// <param name="sender">
        ///  Source of the event.
        /// </param>
        /// <param name="obj">
        ///  Well clicked event information.
        /// </param>
        ///___________________________________________________________________________________________________
        private void OnWellPanelEvtWellClicked(object sender, WellPanel.WellClickedEventArgs e)
        {
            // With AllowMouseClick false, clicks change neither the focus nor any group.
            if(!AllowMouseClick)
            { return; }

            if(selectionMode == enSelectionMode.Single)
            {
                // In Single mode only a different, active well can take the focus; clicks on
                // deactivated wells are ignored here.
                if (focusedWellID != e.WellID &&
                    activatedWells[e.WellID] == true &&
                    focusedWellID != e.WellID)
                {
                    // The previously focused well falls back to the look that matches its recorded
                    // active state.
                    if (activatedWells[focusedWellID])
                    {
                        wellPanels[focusedWellID].SetState(WellPanel.enState.Active);
                    }
                    else
                    {
                        wellPanels[focusedWellID].SetState(WellPanel.enState.Deactivated);
                    }
                    // This method does not set the clicked panel's state itself; EvtWellFocused
                    // reports the new ID.
                    focusedWellID = e.WellID;
                    EvtWellFocused?.Invoke(this, new WellPanel.WellClickedEventArgs(focusedWellID));
                }
            }
            else 
            {
                // In Groups mode the click goes through GroupIDUpdater with isSingleClick true.
                // With the default updater, a second click on a well in the current group removes
                // it from the group.
                wellIDtoGroupID[e.WellID] = GroupIDUpdater((wellIDtoGroupID[e.WellID], CurrentGroupID, true));

                UpdateGroupAssigmentGUI(new List<int>() {e.WellID});
                // The event carries the clicked well, so handlers can tell a click from a
                // rectangle.
                EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID, true,  e.WellID));
            }
        }

        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Executes the "well active state changed event".
        /// </summary>
        /// <param name="sender">
        ///  Source of the event.
        /// </param>
        /// <param name="obj">
        ///  Well active state changed event information.
        /// </param>
        ///___________________________________________________________________________________________________
        private void OnWellPanelEvtWellActiveStateChanged(object sender, WellPanel.WellActiveStateChangedEventArgs e)
        {
            // Recorded first, so later focus changes and SetFocusedWell calls see the new state.
            activatedWells[e.WellID] = e.IsActive;
            if (e.IsActive)
            {
                // A reactivated focused well gets its focus look back. Deactivation leaves the
                // panel's own look untouched.
                if (e.WellID == focusedWellID)
                {
                    wellPanels[e.WellID].SetState(WellPanel.enState.Focused);
                }
            }

            // Forwarded as a new args object holding the same values.
            EvtWellActiveStateChanged?.Invoke(this, new WellPanel.WellActiveStateChangedEventArgs(e.WellID, e.IsActive));
        }

        /// <summary>
        /// Each of the nine mouse handlers passes the screen cursor position rather than
        /// e.Location, because their senders have different client coordinate systems. Only the
        /// left button in Groups mode counts.
        /// </summary>
        private void OnPanelPlateRegionMouseDown(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseDown(Control.MousePosition);
            }
        }

        private void OnPanelPlateRegionMouseMove(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseMove(Control.MousePosition);
            }
        }

        private void OnPanelPlateRegionMouseUp(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseUp(Control.MousePosition);
            }
        }

        private void OnPanelWellRegionMouseDown(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseDown(Control.MousePosition);
            }
        }

        private void OnPanelWellRegionMouseMove(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseMove(Control.MousePosition);
            }
        }

        private void OnPanelWellRegionMouseUp(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseUp(Control.MousePosition);
            }
        }

        private void OnWellPanelEvtMouseDown(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseDown(Control.MousePosition);
            }
        }

        private void OnWellPanelEvtMouseMove(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseMove(Control.MousePosition);
            }
        }

        private void OnWellPanelEvtMouseUp(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            { return; }

            if (selectionMode == enSelectionMode.Groups &&
                e.Button == MouseButtons.Left)
            {
                GroupSelectionMouseUp(Control.MousePosition);
            }
        }

        /// <summary>
        /// Starts a possible rectangle, but does nothing for a plate without wells. No overlay
        /// exists until the mouse actually moves.
        /// </summary>
        private void GroupSelectionMouseDown(System.Drawing.Point mousePosition)
        {
            if (plate.WellCount > 0)
            {
                mouseDown = true;
                mouseDownPosition = new System.Drawing.Point(mousePosition.X, mousePosition.Y);
                mouseCurrentPosition = new System.Drawing.Point(mousePosition.X, mousePosition.Y);
            }
        }

        /// <summary>
        /// Ignored unless a press was recorded. The overlay is created once, on the first move away
        /// from the press point, and is then resized on every move.
        /// </summary>
        private void GroupSelectionMouseMove(System.Drawing.Point mousePosition)
        {
            if (mouseDown)
            {
                mouseCurrentPosition = new System.Drawing.Point(mousePosition.X, mousePosition.Y);

                if ((mouseCurrentPosition.X != mouseDownPosition.X || mouseCurrentPosition.Y != mouseDownPosition.Y))
                {
                    if (!drawingRectangle)
                    {
                        drawingRectangle = true;
                        InitDrawRectangle();
                    }
                    UpdateDrawRectangle(mouseDownPosition, mouseCurrentPosition);
                }
            }
        }

        /// <summary>
        /// Collects the wells touched by the rectangle in well-region coordinates, the same space
        /// as the panels' Left and Top, and then reassigns them. Only wells that have an entry in
        /// wellIDtoGroupID count, which excludes filler panels.
        /// </summary>
        private void UpdateGroupAssignmentFromDrawRectangle(System.Drawing.Rectangle drawRect)
        {
            List<int> affectedWellIDs = new List<int> ();

            // select the wells which have been completely or partly selected by drawing the rectangle
            // by screen positions
            foreach (var wellPanel in wellPanels.Values)
            {
                // A well counts at once if any of its four corners lies inside the rectangle.
                if (drawRect.Contains(new System.Drawing.Point(wellPanel.Left, wellPanel.Top))     ||
                    drawRect.Contains(new System.Drawing.Point(wellPanel.Left, wellPanel.Bottom))  ||
                    drawRect.Contains(new System.Drawing.Point(wellPanel.Right, wellPanel.Top))    ||
                    drawRect.Contains(new System.Drawing.Point(wellPanel.Right, wellPanel.Bottom)))
                {
                    if (wellIDtoGroupID.ContainsKey(wellPanel.ID))
                    {
                        affectedWellIDs.Add(wellPanel.ID);
                    }
                }
                else
                {   // if there is no intersection by cornerpoints search for intersections situated inside the rect
                    // Covers rectangles that touch a panel without containing any of its corners:
                    // a band cutting across the well, an overlap at one of its corners, or a
                    // rectangle lying wholly inside the panel.
                    Rectangle panelRect = new Rectangle(wellPanel.Left, wellPanel.Top, wellPanel.Width, wellPanel.Height);

                    if (((panelRect.Left <= drawRect.Left && panelRect.Right >= drawRect.Left) ||
                         (panelRect.Left <= drawRect.Right && panelRect.Right >= drawRect.Right)) && 
                           panelRect.Top > drawRect.Top && panelRect.Bottom < drawRect.Bottom ||
                        ((panelRect.Top <= drawRect.Top && panelRect.Bottom >= drawRect.Top) ||
                         (panelRect.Top <= drawRect.Bottom && panelRect.Bottom >= drawRect.Bottom)) &&
                           panelRect.Left > drawRect.Left && panelRect.Right < drawRect.Right ||
                           (((panelRect.Left <= drawRect.Left && panelRect.Right >= drawRect.Left) ||
                         (panelRect.Left <= drawRect.Right && panelRect.Right >= drawRect.Right)) &&
                           ((panelRect.Top <= drawRect.Top && panelRect.Bottom >= drawRect.Top) ||
                         (panelRect.Top <= drawRect.Bottom && panelRect.Bottom >= drawRect.Bottom))) ||
                        panelRect.Contains(new System.Drawing.Point(drawRect.Left, drawRect.Top)) ||
                        panelRect.Contains(new System.Drawing.Point(drawRect.Left, drawRect.Bottom)) ||
                        panelRect.Contains(new System.Drawing.Point(drawRect.Right, drawRect.Top)) ||
                        panelRect.Contains(new System.Drawing.Point(drawRect.Right, drawRect.Bottom)))
                    {
                        if (wellIDtoGroupID.ContainsKey(wellPanel.ID))
                        {
                            affectedWellIDs.Add(wellPanel.ID);
                        }
                    }
                }
            }

            // A rectangle that hits exactly one well is treated as a click on it, with
            // isSingleClick true, but only when the rectangle lies wholly within that panel. A
            // rectangle that merely overlaps that one well from outside leaves its group
            // unchanged.
            if(affectedWellIDs.Count == 1)
            {
                WellPanel panel = wellPanels[affectedWellIDs.First()];
                if (drawRect.Left >= panel.Left &&
                    drawRect.Right <= panel.Right &&
                    drawRect.Top >= panel.Top &&
                    drawRect.Bottom <= panel.Bottom)
                {
                    wellIDtoGroupID[panel.ID] = GroupIDUpdater((wellIDtoGroupID[panel.ID], CurrentGroupID, true));
                }
            }
            else
            {
                // With two or more hit wells, each goes through the updater with isSingleClick
                // false. With the default updater every hit well joins the current group.
                foreach (var wellID in affectedWellIDs)
                {
                    wellIDtoGroupID[wellID] = GroupIDUpdater((wellIDtoGroupID[wellID], CurrentGroupID, false));
                }
            }

            // Every hit panel is recoloured, even one whose group did not change.
            UpdateGroupAssigmentGUI(affectedWellIDs);
        }

        /// <summary>
        /// Only a drawn rectangle triggers the group update and the event. A press and release
        /// without movement only resets mouseDown, leaving the click to the panel's own click
        /// event.
        /// </summary>
        private void GroupSelectionMouseUp(System.Drawing.Point mousePosition)
        {
            if (drawingRectangle)
            {
                mouseCurrentPosition    = new System.Drawing.Point(mousePosition.X, mousePosition.Y);
                // ok, here we got the difficult part. We have to find out which panels have been intersected by the drawn rectangle
                // first, transform to the user control coordinate system
                UpdateGroupAssignmentFromDrawRectangle(panelWellRegion.RectangleToClient(drawRectangle));

                // Cleared before the overlay is removed, so the next drag builds a fresh overlay
                // in InitDrawRectangle.
                drawingRectangle = false;
                RemoveDrawRectangle();

                // Raised once per drag with the complete group map.
                EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID));
            }
            mouseDown = false;
        }

        private void InitDrawRectangle()
        {
            // Snapshots the plate region, well panels included, into the overlay's background and
            // then hides the real plate region. While dragging, only the overlay repaints.
            drawRectangle = new Rectangle();

            // create GUI
            Bitmap bitmap = new System.Drawing.Bitmap(panelPlateRegion.Width, panelPlateRegion.Height);
            // DrawToBitmap is placed between the panels' Before and After calls, which each panel
            // handles itself.
            BeforeDrawToBitmap();
            panelPlateRegion.DrawToBitmap(bitmap, panelPlateRegion.ClientRectangle);
            AfterDrawtoBitmap();

            Color frameColor     = Color.Black;
            // The fill is the current group colour at alpha 90 of 255. It stays translucent white
            // when the group has no colour or its colour is Transparent.
            Color fillColor      = Color.FromArgb(90, Color.White);
            if (groupIDtoColor.ContainsKey(currentGroupID) && groupIDtoColor[currentGroupID] != Color.Transparent)
            {
                fillColor = Color.FromArgb(90, groupIDtoColor[currentGroupID]);
            }

            panelDrawRectangle    = new PanelDrawRectangle(frameColor, 1.5f, fillColor, bitmap);
            panelDrawRectangle.Location = new System.Drawing.Point(0, 0);
            // The overlay covers the control's whole client area from (0, 0), which matches the
            // PointToClient conversion in UpdateDrawRectangle.
            panelDrawRectangle.Size = ClientRectangle.Size;

            Controls.Add(panelDrawRectangle);
            panelDrawRectangle.BringToFront();

            panelPlateRegion.Visible = false;
            // Layout stays suspended while the region is hidden; RemoveDrawRectangle resumes it.
            panelPlateRegion.SuspendLayout();

            Invalidate();
        }

        private void UpdateDrawRectangle(System.Drawing.Point mouseDownPos, System.Drawing.Point mouseCurrentPos)
        {
            // Builds a normalised rectangle from two screen points. Example: a press at (300, 200)
            // with the cursor at (250, 260) gives X 250, Y 200, width 50 and height 60. Only the
            // location is converted to this control's client coordinates.
            if (mouseDownPos.X != mouseCurrentPos.X || mouseDownPos.Y != mouseCurrentPos.Y)
            {
                drawRectangle.X         = Math.Min(mouseDownPos.X, mouseCurrentPos.X);
                drawRectangle.Y         = Math.Min(mouseDownPos.Y, mouseCurrentPos.Y);
                drawRectangle.Width     = Math.Abs(mouseDownPos.X - mouseCurrentPos.X);
                drawRectangle.Height    = Math.Abs(mouseDownPos.Y - mouseCurrentPos.Y);

                panelDrawRectangle.SetDrawRectangle(new Rectangle(PointToClient(drawRectangle.Location), drawRectangle.Size));
            }
            else
            {   // hide rectangle, because width and height are zero
                panelDrawRectangle.HideDrawRectangle();
            }
        }

        private void RemoveDrawRectangle()
        {
            // Undoes InitDrawRectangle: removes and disposes the overlay, then shows the live
            // plate region again.
            Controls.Remove(panelDrawRectangle);
            panelDrawRectangle.Dispose();
            panelPlateRegion.ResumeLayout();
            panelPlateRegion.Visible = true;
        }
     
        private void ResizeAndPlaceWellPanels()
        {
            // Fits the plate picture into the control at the 740:520 ratio, then derives the well
            // region and each well cell from it. Example with the initial 701x420: 701/420 (1.669)
            // is wider than 740/520 (1.423), so the height of 420 is kept and the width becomes
            // (int)(420 * 1.4231) = 597.
            SuspendLayout();

            // Fit the image to current= Control size resp. maintain proportions
            double width = Width;
            double height = Height;
            double controlRatio = width / height;
            double imageRatio = (double)plateWidth / plateHeight;

            int imageWidthUsed;
            int imageHeightUsed;
            if (controlRatio > imageRatio)
            {   // control is too wide to keep aspect ratio => fix its width by the heigth
                // The height limits the plate here, and the width follows from the ratio.
                imageHeightUsed = Height;
                imageWidthUsed = (int)(imageHeightUsed * imageRatio); // double rounding does not hurt here
            }
            else
            {   // control is too small => fix its height by the width
                imageWidthUsed = ClientRectangle.Width;
                imageHeightUsed = (int)(imageWidthUsed / imageRatio); // double rounding does not hurt here
            }            
            // Only the plate region is sized. Its background uses Zoom layout from
            // InitializeComponent, and the region already has the picture's ratio.
            panelPlateRegion.Size = new Size(imageWidthUsed, imageHeightUsed);
            
            // Fit the well panels into the panelPlateRegion
            // Calculate plate specific fixed sizes and positions
            System.Drawing.Point topLeftWell = new System.Drawing.Point((int)Math.Round(imageWidthUsed * topLeftWellRelativeX, MidpointRounding.AwayFromZero), (int)Math.Round(imageHeightUsed * topLeftWellRelativeY, MidpointRounding.AwayFromZero));
            // The well region's offset is the relative top-left well position, scaled. For 597x420
            // that gives Round(36.30) = 36 and Round(36.35) = 36.
            panelWellRegion.Location = topLeftWell;

            // These stay zero for plates other than 24, 72 or 96 wells and before Initialize,
            // which gives an empty well region.
            double wellRegionWidth  = 0;
            double wellRegionHeight = 0;
            double wellMargin       = 0;

            if (plate != null)
            {
                if (plate.WellCount == 24)
                {
                    // The region size is the column or row count times the scaled reference pitch.
                    // With 597x420, 6 columns and 4 rows: width 597*6*110/740 = 532.46, height
                    // 420*4*110/520 = 355.38, margin (532.46/6)*5/110 = 4.03.
                    wellRegionWidth = (((double)imageWidthUsed * columns * wellWidth24Well)  / plateWidth);
                    wellRegionHeight = (((double)imageHeightUsed * rows * wellHeight24Well) / plateHeight);

                    wellMargin = ((wellRegionWidth / columns) * wellMargin24Well) / wellWidth24Well;
                }
                else if (plate.WellCount == 72 || plate.WellCount == 96)
                {
                    wellRegionWidth =  (((double) imageWidthUsed * columns * wellWidth96Well)  / plateWidth);
                    wellRegionHeight = (((double)imageHeightUsed * rows * wellHeight96Well) / plateHeight);

                    // The same formulas with the 55-unit pitch, so 72-well plates are laid out
                    // like 96-well plates.
                    wellMargin = ((wellRegionWidth / columns) * wellMargin96Well) / wellWidth96Well;
                }
            }

            panelWellRegion.Size = new Size((int)Math.Round(wellRegionWidth,  MidpointRounding.AwayFromZero), 
                                            (int)Math.Round(wellRegionHeight, MidpointRounding.AwayFromZero));

            // Place WellPanelControls
            double wellWidth = (wellRegionWidth / columns) - 2 * wellMargin;
            // Each well is its cell minus a margin on both sides. Continuing the example: 88.74 -
            // 8.07 = 80.67 wide and 88.85 - 8.07 = 80.78 high.
            double wellHeight = (wellRegionHeight / rows) - 2 * wellMargin;
            // Two pixels are added after truncation, giving 82x82 in the example.
            Size wellSize = new Size((int)wellWidth + 2, (int)wellHeight + 2);
            foreach (var wellPanel in wellPanels.Values)
            {
                wellPanel.Size = wellSize;
                int col = wellLocations[wellPanel.ID].X;
                int row = wellLocations[wellPanel.ID].Y;
                // Column c starts after c full wells plus 2c+1 margins. In the example, column 1
                // gives (int)(80.67 + 3 * 4.03) = 92.
                int left = (int)(col * wellWidth + (2 * col + 1) * wellMargin);
                int top = (int)(row * wellHeight + (2 * row + 1) * wellMargin);
                wellPanel.Location = new System.Drawing.Point(left, top);
            }

            // Group bitmaps depend on the well size. Each group's colour is first set to
            // Color.Empty, so SetGroup sees a change and renders again at the new size; then all
            // wells are recoloured. This must follow the size assignment above, because SetGroup
            // reads the first panel's size.
            if (selectionMode == enSelectionMode.Groups)
            {
                foreach (var groupID in groupIDs)
                {
                    Color groupColor = groupIDtoColor[groupID];
                    groupIDtoColor[groupID] = Color.Empty;
                    SetGroup(groupID, groupColor);
                }
                if(plate != null) UpdateGroupAssigmentGUI(plate.Wells.Keys.ToList());
            }

            ResumeLayout();
        }

        delegate void DelegateSetActivityMap(int wellID, Bitmap singleWellStateBitmap);
        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Replaces the well state bitmap the current well state bitmap for the well with the specified ID.
        /// </summary>
        /// <param name="wellID">
        ///  The well.
        /// </param>
        /// <param name="singleWellStateBitmap">
        ///  The bitmap.
        /// </param>
        ///___________________________________________________________________________________________________
        public void SetActivityMap(int wellID, Bitmap singleWellStateBitmap)
        {
            // BeginInvoke returns at once, unlike the Invoke used elsewhere, so the calling thread
            // does not wait for the UI.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetActivityMap(SetActivityMap), wellID, singleWellStateBitmap);
                return;
            }

            // Unknown IDs are dropped, including maps that arrive before any panels exist.
            if (wellPanels.ContainsKey(wellID))
            {
                wellPanels[wellID].SetActivityMap(singleWellStateBitmap);
            }
        }

        delegate void DelegateSetFocusedWell(int wellID, bool launchEvent);
        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Sets the focused well.
        /// </summary>
        /// <param name="wellID">
        ///  Identifier for the well.
        /// </param>
        ///___________________________________________________________________________________________________
        public void SetFocusedWell(int wellID, bool launchEvent)
        {
            if(InvokeRequired)
            {
                Invoke(new DelegateSetFocusedWell(SetFocusedWell), wellID, launchEvent);
                return;
            }

            // Focus exists only in Single mode. Unknown IDs and the ID that already has focus are
            // ignored.
            if (selectionMode != enSelectionMode.Single)
            {
                return;
            }

            if (wellLocations.ContainsKey(wellID))
            {
                if (focusedWellID == wellID)
                {
                    return;
                }

                // A deactivated previous well keeps its look, and a deactivated target is not
                // drawn as focused. focusedWellID moves to the target in either case.
                if (activatedWells[focusedWellID])
                {
                    wellPanels[focusedWellID].SetState(WellPanel.enState.Active);
                }

                if (activatedWells[wellID])
                {
                    wellPanels[wellID].SetState(WellPanel.enState.Focused);
                }

                focusedWellID = wellID;
                // With launchEvent false, callers can set the focus from elsewhere without getting
                // an event back.
                if (launchEvent)
                {
                    EvtWellFocused?.Invoke(this, new WellPanel.WellClickedEventArgs(wellID));
                }
            }
        }

        delegate void DelegateSetGroup(int groupID, Color groupColor);
        ///___________________________________________________________________________________________________
        /// <summary>
        /// Set the group color for a given groupID. If the group does not exist, it will be created.
        /// </summary>
        /// <param name="groupID">The group's identifier.</param>
        /// <param name="groupColor">The group color.</param>
        ///___________________________________________________________________________________________________
        public void SetGroup(int groupID, Color groupColor)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetGroup(SetGroup), groupID, groupColor);
                return;
            }

            // Registers a new group or recolours an existing one. Bitmaps are rendered at the
            // first panel's size, or at 37x37 when no panels exist yet.
            bool groupColorChanged = true;
            if (groupIDs.Contains(groupID))
            {   // change the color of the existing group
                // With the same colour, nothing is rendered again and no wells are redrawn.
                if (groupIDtoColor[groupID] == groupColor)
                {
                    groupColorChanged = false;
                }
                else
                {
                    groupIDtoColor[groupID] = groupColor;
                    Size wellSize = (wellPanels.Count > 0) ? wellPanels.First().Value.Size : new Size(37, 37);
                    groupIDBitmaps[groupID] = CreateWellPanelBitmapSet(groupColor, wellSize);
                }
            }
            else
            {   // add a new group with this color
                groupIDs.Add(groupID);
                groupIDtoColor.Add(groupID, groupColor);
                Size wellSize = (wellPanels.Count > 0) ? wellPanels.First().Value.Size : new Size(37, 37);
                groupIDBitmaps.Add(groupID, CreateWellPanelBitmapSet(groupColor, wellSize));
            }

            // Only wells already assigned to the group are redrawn, and a new group has none yet.
            if (groupColorChanged && GroupIDtoWellIDs().ContainsKey(groupID))
            {
                List<int> affectedWells = GroupIDtoWellIDs()[groupID];
                UpdateGroupAssigmentGUI(affectedWells);
            }
        }

        delegate void DelegateSetWellBackColors(List<int> wells, Color color);
        /// <summary>
        /// Sets the background color of specific wells.
        /// </summary>
        /// <param name="wells">The IDs of the wells for which to change the background.</param>
        /// <param name="color">The color.</param>
        public void SetWellBackColors(List<int> wells, Color color)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetWellBackColors(SetWellBackColors), wells, color);
                return;
            }

            // IDs without a panel are skipped. The same colour is passed for both back colours.
            foreach (var id in wells)
            {
                if (wellPanels.ContainsKey(id))
                {
                    wellPanels[id].SetBackColors(color, color);
                }
            }
        }

        delegate void DelegateRemoveGroup(int groupID, bool launchEvent);
        /// <summary>
        /// Removes a group from the well grouping.
        /// </summary>
        /// <param name="groupID">The group id.</param>
        public void RemoveGroup(int groupID, bool launchEvent)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateRemoveGroup(RemoveGroup), groupID, launchEvent);
                return;
            }

            if (groupIDs.Contains(groupID) && groupID != InvalidGroupID)
            {   // Do not allow removal of well IDs as only placeholder to give "no group" identity 
                // The group's wells are released while the group is still registered, because
                // ClearGroupSelection ignores unknown groups. Removing the group first would leave
                // those wells pointing at an ID that is no longer registered.
                ClearGroupSelection(groupID, false);
                groupIDs.Remove(groupID);
                groupIDtoColor.Remove(groupID);
                groupIDBitmaps.Remove(groupID);

                if(launchEvent)
                {
                    // One event covers the whole removal; the inner clear is called with
                    // launchEvent false.
                    EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID));
                }
            }
        }

        delegate void DelegateClearGroups(bool launchEvent);
        /// <summary>
        /// Clears the assignments of all wells to groups.
        /// </summary>
        public void ClearGroups(bool launchEvent)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateClearGroups(ClearGroups), launchEvent);
                return;
            }

            // A copy is iterated because RemoveGroup changes groupIDs. InvalidGroupID is never
            // removed, so afterwards only the no-group entry remains.
            foreach (int groupID in groupIDs.ToList())
            {
                RemoveGroup(groupID, false);
            }

            if (launchEvent)
            {
                EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID));
            }
        }

        /// <summary>
        /// Returns a dictionary with the experiment's group IDs as keys and lists of well IDs they contain as values.
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, List<int>> GroupIDtoWellIDs()
        {
            // Builds a fresh map from wellIDtoGroupID on each call and skips ungrouped wells, so a
            // group without wells has no key. Example: {1: 2, 2: -1, 3: 2} gives {2: [1, 3]}.
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>> ();

            foreach(var wellToGroupPair in wellIDtoGroupID)
            {
                int wellID  = wellToGroupPair.Key;
                int groupID = wellToGroupPair.Value;

                if (groupID == InvalidGroupID)
                {
                    continue;
                }

                if (!result.ContainsKey(groupID))
                {
                    result.Add(groupID, new List<int> ());
                }

                result[groupID].Add(wellID);
            }

            return result;
        }

        delegate void DelegateSetGroupSelection(int groupID, List<int> wellIDs, bool launchEvent);
        /// <summary>
        /// Sets the group selection for a given groupID.
        /// </summary>
        /// <param name="groupID">The group identifier.</param>
        /// <param name="wellIDs">The well ids.</param>
        public void SetGroupSelection(int groupID, List<int> wellIDs, bool launchEvent)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetGroupSelection(SetGroupSelection), groupID, wellIDs, launchEvent);
                return;
            }

            // Ignored outside Groups mode and for unregistered groups.
            if (selectionMode != enSelectionMode.Groups || !groupIDs.Contains(groupID))
            {
                return;
            }

            List<int> affectedWellIDs = new List<int> ();

            // Wells that leave the group go through the updater with InvalidGroupID as the target.
            // With the default updater they end up ungrouped.
            if (GroupIDtoWellIDs().ContainsKey(groupID))
            {
                foreach(int wellID in GroupIDtoWellIDs()[groupID])
                {   // set formerly selected wells to default group if they are not selected now
                    if (!wellIDs.Contains(wellID))
                    {
                        wellIDtoGroupID[wellID] = GroupIDUpdater((wellIDtoGroupID[wellID], InvalidGroupID, false));
                        affectedWellIDs.Add(wellID);
                    }
                }
            }

            foreach (int wellID in wellIDs)
            {   // set formerly not selected wells to the desired group
                // Unknown well IDs and wells already in the group are skipped, so only changed
                // wells are redrawn.
                if (wellIDtoGroupID.ContainsKey(wellID) && wellIDtoGroupID[wellID] != groupID)
                {
                    wellIDtoGroupID[wellID] = GroupIDUpdater((wellIDtoGroupID[wellID], groupID, false));
                    affectedWellIDs.Add(wellID);
                }
            }

            UpdateGroupAssigmentGUI(affectedWellIDs);

            if (launchEvent)
            {
                EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID));
            }
        }

        delegate void DelegateClearGroupSelections(bool launchEvent);
        /// <summary>
        /// Clears the selections of all well groups.
        /// </summary>
        public void ClearGroupSelections(bool launchEvent)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateClearGroupSelections(ClearGroupSelections), launchEvent);
                return;
            }

            // Clearing InvalidGroupID does nothing, because GroupIDtoWellIDs never lists it.
            foreach (int groupID in groupIDs)
            {
                ClearGroupSelection(groupID, false);
            }

            if (launchEvent)
            {
                EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID));
            }
        }

        delegate void DelegateClearGroupSelection(int groupID, bool launchEvent);
        /// <summary>
        /// Clears the selection of a given groupID.
        /// </summary>
        /// <param name="groupID">The group identifier.</param>
        public void ClearGroupSelection(int groupID, bool launchEvent)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateClearGroupSelection(ClearGroupSelection), groupID, launchEvent);
                return;
            }

            if (selectionMode != enSelectionMode.Groups || !groupIDs.Contains(groupID))
            {
                return;
            }

            // The map is taken before the loop, so changes to wellIDtoGroupID inside the loop do
            // not alter the list being walked.
            Dictionary<int, List<int>> groupToWells = GroupIDtoWellIDs();

            if (groupToWells.ContainsKey(groupID))
            {
                List<int> affectedWellIDs = groupToWells[groupID];

                foreach(int wellID in affectedWellIDs)
                {
                    wellIDtoGroupID[wellID] = GroupIDUpdater((wellIDtoGroupID[wellID], InvalidGroupID, false));
                }

                UpdateGroupAssigmentGUI(affectedWellIDs);
            }

            if (launchEvent)
            {
                EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(GroupIDtoWellIDs(), wellIDtoGroupID));
            }
        }

        private void UpdateGroupAssigmentGUI(List<int> affectedWellIDs)
        {
            foreach (int wellID in affectedWellIDs)
            {
                // A well whose group is not registered, for example one set through
                // SetGroupIDForWell with an unknown ID, keeps its current bitmap.
                if (wellIDtoGroupID.ContainsKey(wellID) &&
                    wellPanels.ContainsKey(wellID) &&
                    groupIDs.Contains(wellIDtoGroupID[wellID]))
                {
                    wellPanels[wellID].SetGroupColor(groupIDBitmaps[wellIDtoGroupID[wellID]]);
                }
            }
        }

        delegate void DelegateSetActiveStates(Dictionary<int, WellPanel.enState> activeStates, bool launchEvent);
        /// <summary>
        /// Applies only states that differ from the panel's current one. Active and Focused count
        /// as active and every other state as inactive. focusedWellID is not changed here.
        /// </summary>
        public void SetWellStates(Dictionary<int, WellPanel.enState> activeStates, bool launchEvent)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetActiveStates(SetWellStates), activeStates, launchEvent);
                return;
            }

            foreach (var activeState in activeStates)
            {
                if (wellPanels.ContainsKey(activeState.Key) && wellPanels[activeState.Key].GetState() != activeState.Value)
                {
                    wellPanels[activeState.Key].SetState(activeState.Value);

                    bool isActive = (activeState.Value == WellPanel.enState.Active || activeState.Value == WellPanel.enState.Focused);
                    activatedWells[activeState.Key] = isActive;
                    if (launchEvent)
                    {
                        EvtWellActiveStateChanged?.Invoke(this, new WellPanel.WellActiveStateChangedEventArgs(activeState.Key, isActive));
                    }
                }
            }
        }

        /// <summary>
        /// Filler panels of 72-well layouts are included, since every panel is walked.
        /// </summary>
        public Dictionary<int, WellPanel.enState> GetWellStates()
        {
            Dictionary<int, WellPanel.enState> result = new Dictionary<int, WellPanel.enState> ();

            foreach (var wellPanel in wellPanels)
            {
               result.Add(wellPanel.Key, wellPanel.Value.GetState());
            }

            return result;
        }

        delegate void DelegateSetWellLabels(Dictionary<int, string> labels, bool visible);
        /// <summary>
        /// IDs without a panel are ignored. The visibility flag applies to every well labelled in
        /// this call.
        /// </summary>
        public void SetWellLabels(Dictionary<int, string> labels, bool visible = true)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetWellLabels(SetWellLabels), labels, visible);
                return;
            }

            foreach (var id in labels.Keys)
            {
                if (wellPanels.ContainsKey(id))
                {
                    wellPanels[id].SetLabel(labels[id]);
                    wellPanels[id].SetLabelVisibility(visible);
                }
            }
        }

        #region Overrides
        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Executes the size change action.
        /// </summary>
        /// <param name="e">
        ///  Event information.
        /// </param>
        ///___________________________________________________________________________________________________
        protected override void OnSizeChanged(EventArgs e)
        {
            // The layout is recomputed on every size change. The wells stay hidden, and the
            // activity map size is reported only once the size has settled.
            base.OnSizeChanged(e);
            resizingInProgress = true;
            panelWellRegion.Visible = false;
            // The timer is started only when idle, so a stream of size changes does not restart
            // the 250 ms period; the flag set above delays the stop instead.
            if (!timerResize.Enabled) //start timer if not yet started
            { timerResize.Start(); }
            ResizeAndPlaceWellPanels();
        }

        ///___________________________________________________________________________________________________
        /// <summary>
        /// Called when the resize timer has elapsed without new OnSizeChanged() calls
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        ///  Event information.
        /// </param>
        ///___________________________________________________________________________________________________
        private void OnTimerResizeTick(object sender, EventArgs e)
        {
            // A tick that finds the flag set only clears it, so stopping needs one full quiet
            // interval. Example: with changes at 0, 100 and 200 ms, the tick at 250 ms clears the
            // flag and the tick at 500 ms stops the timer and reports.
            if(resizingInProgress)
            {
                resizingInProgress = false;
                return;
            }

            timerResize.Stop();

            if (EvtActivityMapSize != null && wellPanels.Count > 0)
            {
                if(wellPanels.First().Value != null)
                {
                    EvtActivityMapSize(this, new ActivityMapSizeEventArgs(wellPanels.First().Value.ActivityMapSideLength));
                }
            }

            // The well region reappears only after the size has settled.
            panelWellRegion.Visible = true;
        }
        #endregion

        /// <summary>
        /// Forwarded to every panel before the plate is painted into a bitmap. InitDrawRectangle
        /// pairs it with AfterDrawtoBitmap.
        /// </summary>
        public void BeforeDrawToBitmap()
        {
            foreach (var wellPanel in wellPanels.Values)
            {
                wellPanel.BeforeDrawToBitmap();
            }
        }

        public void AfterDrawtoBitmap()
        {
            foreach (var wellPanel in wellPanels.Values)
            {
                wellPanel.AfterDrawToBitmap();
            }
        }

        /// <summary>
        /// Changes the mode of this control and of the existing panels. Group bitmaps and focus are
        /// not rebuilt.
        /// </summary>
        public void SetSelectionMode(enSelectionMode newSelectionMode)
        {
            selectionMode = newSelectionMode;
            foreach(var wellPanel in wellPanels.Values)
            {
                wellPanel.SetSelectionMode(newSelectionMode);
            }
        }

        /// <summary>
        /// Writes the entry directly, with no check, redraw or event. An unknown well ID adds a new
        /// entry, and UpdateGroupAssigmentGUI later skips wells whose group is unregistered.
        /// </summary>
        public void SetGroupIDForWell(int wellID, int groupID)
        {
            wellIDtoGroupID[wellID] = groupID;
        }

        #region Framework-Based -> Do not modify
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelPlateRegion;
        private System.Windows.Forms.Panel panelWellRegion;

        ///___________________________________________________________________________________________________
        /// <summary>
        ///  Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">
        ///  true if resources should be disposed, false if not.
        /// </param>
        ///___________________________________________________________________________________________________
        protected override void Dispose(bool disposing)
        {
            // Releases the plate pictures, the current overlay, the resize timer and the
            // components container.
            if(disposing)
            {
                backgroundImageNoHardware.Dispose();
                backgroundImage96Well.Dispose();
                backgroundImage24Well.Dispose();
                panelDrawRectangle?.Dispose();
                timerResize?.Dispose();
                components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the two nested panels. The well region is a child of the plate region, and the
        /// well panels are children of the well region, so their coordinates are relative to it.
        /// The sizes and locations set here are replaced by ResizeAndPlaceWellPanels.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelPlateRegion = new System.Windows.Forms.Panel();
            this.panelWellRegion = new System.Windows.Forms.Panel();
            this.panelPlateRegion.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelPlateRegion
            // 
            this.panelPlateRegion.BackColor = System.Drawing.Color.Transparent;
            this.panelPlateRegion.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.panelPlateRegion.Controls.Add(this.panelWellRegion);
            this.panelPlateRegion.Location = new System.Drawing.Point(0, 0);
            this.panelPlateRegion.Name = "panelPlateRegion";
            this.panelPlateRegion.Size = new System.Drawing.Size(405, 225);
            this.panelPlateRegion.TabIndex = 3;
            // 
            // panelWellRegion
            // 
            this.panelWellRegion.BackColor = System.Drawing.Color.Transparent;
            this.panelWellRegion.Location = new System.Drawing.Point(45, 38);
            this.panelWellRegion.Name = "panelWellRegion";
            this.panelWellRegion.Size = new System.Drawing.Size(114, 123);
            this.panelWellRegion.TabIndex = 2;
            // 
            // MultiwellSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.panelPlateRegion);
            this.Name = "MultiwellSelection";
            this.Size = new System.Drawing.Size(701, 420);
            this.panelPlateRegion.ResumeLayout(false);
            this.ResumeLayout(false);
        }
 
        #endregion
    }
}
