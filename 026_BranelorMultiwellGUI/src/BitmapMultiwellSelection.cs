/*
 * Draws a multiwell plate as one control and turns mouse input into either a single focused well
 * with active and deactivated states, or into group assignments of wells. A plate background image
 * sits behind a picture box, and the picture box shows one composite bitmap of all well panels.
 * ResetPlate turns a plate into well panels keyed by well ID, together with their grid locations.
 * ResizeAndPlaceWellPanels scales them to the control, and CreateWellsBitmap paints them; most
 * visual changes call it again. In group mode the map from well ID to group ID is the shared
 * state: clicks and drag rectangles change it through GroupIDUpdater, UpdateGroupAssignmentGui
 * swaps in each group's bitmap set, and EvtGroupSelection reports the result. Most public setters
 * marshal onto the UI thread, and well states given before the window handle exists are held until
 * OnHandleCreated.
 */
namespace Branelor.Multiwell.GUI
{
    using Branelor.Multiwell.GUI.Utils;
    using Multiwell.Settings.Pipetting;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Windows.Forms;
    using GalmeNex;

    public class BitmapMultiwellSelection : UserControl
    {
        /// <summary>
        /// Grid position of each well panel as (column, row), keyed by well ID;
        /// SetAllWellPanelSizesAndLocations turns these cells into pixel locations.
        /// </summary>
        private readonly Dictionary<int, Point> wellLocations = new Dictionary<int, Point>();
        /// <summary>
        /// Every drawn well panel keyed by well ID, including the disabled filler panels added for
        /// the two 72-well layouts; ResetPlate rebuilds it from scratch.
        /// </summary>
        private readonly Dictionary<int, BitmapWellPanel> wellPanels = new Dictionary<int, BitmapWellPanel>();
        private int columns;
        private int rows;
        private const int invalidWellID = -1;
        /// <summary>
        /// ID of the focused well in single mode, or -1 while none has been set.
        /// </summary>
        private int focusedWellID = invalidWellID;
        /// <summary>
        /// Plate currently shown; its reset event stays subscribed while it is held, and Initialize
        /// or Finish removes that subscription.
        /// </summary>
        protected IWellPlate plate;
        private enSelectionMode selectionMode;
        private enBackgroundDrawMode drawMode;
        /// <summary>
        /// Overlay for the drag rectangle; InitDrawRectangle replaces it with a new panel each time
        /// a drag starts, and RemoveDrawRectangle detaches and disposes it.
        /// </summary>
        private PanelDrawRectangle panelDrawRectangle = new PanelDrawRectangle(Color.Black, 1f, Color.Gray, new Bitmap(10, 10));
        /// <summary>
        /// Whether each real well is activated; it decides whether a well that loses focus goes
        /// back to Active or Deactivated. Filler panels never get an entry.
        /// </summary>
        private readonly Dictionary<int, bool> activatedWells = new Dictionary<int, bool>();
        /// <summary>
        /// Set once a left-button drag in group mode has moved away from its start point, and
        /// cleared again on mouse up.
        /// </summary>
        private volatile bool drawingRectangle;
        private bool mouseDown;
        /// <summary>
        /// Press and current pointer positions in screen coordinates, because the handlers pass
        /// Control.MousePosition rather than event coordinates.
        /// </summary>
        private Point mouseDownPosition;
        private Point mouseCurrentPosition;
        /// <summary>
        /// Current drag rectangle in screen coordinates, normalised so width and height are never
        /// negative.
        /// </summary>
        private Rectangle drawRectangle;
        /// <summary>
        /// Registered group IDs. The constructor adds InvalidGroupID and RemoveGroup refuses to
        /// remove it, so wells with no group always have a white bitmap set to fall back to.
        /// </summary>
        private readonly List<int> groupIDs = new List<int>();
        private readonly Dictionary<int, Color> groupIDtoColor = new Dictionary<int, Color>();
        /// <summary>
        /// Bitmap set of each group, rendered at the current well panel size;
        /// ResizeAndPlaceWellPanels regenerates them on resize in group-colour mode.
        /// </summary>
        private readonly Dictionary<int, BitmapWellPanel.WellPanelBitmapSet> groupIDBitmaps = new Dictionary<int, BitmapWellPanel.WellPanelBitmapSet>();
        /// <summary>
        /// Group of each real well, with InvalidGroupID meaning none. Keys come from the plate's
        /// well IDs, so filler panels are never grouped.
        /// </summary>
        private readonly Dictionary<int, int> wellIDtoGroupID = new Dictionary<int, int>();
        /// <summary>
        /// Plate artwork; PlacePlateImage picks one of these four images by well count.
        /// </summary>
        private Metafile backgroundImage24Well = new Metafile(new System.IO.MemoryStream(Properties.Resources.Multiwell_24well_plate_no_wells1));
        private Metafile backgroundImage96Well = new Metafile(new System.IO.MemoryStream(Properties.Resources.Multiwell_96well_plate_no_wells1));
        private Bitmap backgroundImageNoHardware = new Bitmap(Properties.Resources.Multiwell_Undefined_Plate);
        private Bitmap backgroundImageEmptyPlate = new Bitmap(Properties.Resources.Multiwell_Empty_Plate);
        /// <summary>
        /// Set by Finish; after that, plate reset notifications are ignored.
        /// </summary>
        private bool isFinishing;

        private SvgWellPanels svgPanels;
        /// <summary>
        /// Well states passed to SetWellStates before the handle existed. SetInitialStates applies
        /// them once, without events, and then sets the field back to null.
        /// </summary>
        private Dictionary<int, BitmapWellPanel.enState> initialActiveStates = null;

        private System.ComponentModel.IContainer components = null;
        
        public event EventHandler<WellPanel.WellClickedEventArgs> EvtWellFocused;         
        public event EventHandler<WellPanel.WellActiveStateChangedEventArgs> EvtWellActiveStateChanged;        
        public event EventHandler<GroupSelectionEventArgs> EvtGroupSelection;       
        public event EventHandler<ActivityMapSizeEventArgs> EvtActivityMapSize;                              
        public event EventHandler<EventArgs> EvtReset;        
        public event EventHandler EvtHandleCreatedFinished;

        #region special values

        /// <summary>
        /// Side length of the first well panel's activity map, or 1 while there are no panels.
        /// </summary>
        public int PreferredActivityMapSideLength
        {
            get {
                if (wellPanels.Count > 0)
                {
                    return wellPanels.First().Value.ActivityMapSideLength;
                }
                return 1;
            }
        }

        #endregion special values

        #region setting plate size, locations

        /// <summary>
        /// Size of the reference plate artwork in its own units. Well sizes, margins and the
        /// top-left well offset are expressed in this 740 by 520 frame and scaled to the real panel
        /// size.
        /// </summary>
        private const int plateWidth = 740;
        private const int plateHeight = 520;
        /// <summary>
        /// Top-left corner of the well grid as a fraction of plate width and height: 45 units in
        /// from the left and from the top.
        /// </summary>
        private const double topLeftWellRelativeX = 45.0 / 740.0;
        private const double topLeftWellRelativeY = 45.0 / 520.0;
        /// <summary>
        /// Cell size and margin in reference units for 24-well plates, then for 96-well and 72-well
        /// plates.
        /// </summary>
        private const int wellSize24Well = 110;
        private const double wellMargin24Well = 5;
        private const int wellSize96Well = 55;
        private const double wellMargin96Well = 2.5;        

        #endregion setting plate size, locations

        /// <summary>
        /// Builds the child controls, registers the white no-group entry, wires the mouse handlers
        /// of both the plate panel and the well picture box, enables clicks and activation changes,
        /// and installs the default group rule.
        /// </summary>
        public BitmapMultiwellSelection()
        {
            this.InitializeComponent();
            svgPanels = new SvgWellPanels();

            this.DoubleBuffered = true;

            this.HandleCreated += OnHandleCreated;
            
            // The no-group entry gets a white bitmap set at 37 by 37, so UpdateGroupAssignmentGui
            // can always repaint wells that leave a group.
            groupIDs.Add(InvalidGroupID);
            groupIDtoColor.Add(InvalidGroupID, Color.White);
            groupIDBitmaps.Add(InvalidGroupID, CreateWellPanelBitmapSet(Color.White, new Size(37, 37)));
            CurrentGroupID = InvalidGroupID;


#pragma warning disable RCS1235

            // Handlers on the plate background only drive group dragging and clear hover; handlers
            // on the well picture box also hit-test wells in single mode.
            this.panelPlateRegion.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPanelPlateRegionMouseDown);
            this.panelPlateRegion.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnPanelPlateRegionMouseMove);
            this.panelPlateRegion.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPanelPlateRegionMouseUp);

            this.pictureBoxPlateRegion.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPanelWellRegionMouseDown);
            this.pictureBoxPlateRegion.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnPanelWellRegionMouseMove);
            this.pictureBoxPlateRegion.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnPanelWellRegionMouseUp);
            AllowActiveStateChange = true;
            AllowMouseClick = true;
            // Default rule. A single hit (doesBelongToTheGroup true) toggles: a well already in
            // the target group goes to InvalidGroupID, otherwise it joins. Drags and programmatic
            // calls pass false and always assign the target group. Example: a well in group 3
            // clicked with current group 3 becomes -1, and a second click puts it back in 3.
            GroupIDUpdater = (state) => state.doesBelongToTheGroup ? state.wellGroupID == state.groupID ? InvalidGroupID : state.groupID : state.groupID;
        }

        /// <summary>
        /// If a plate was set before the handle existed, this rebuilds the panels while keeping the
        /// focused well, applies stored well states and raises EvtHandleCreatedFinished. With no
        /// plate nothing happens and the event is not raised.
        /// </summary>
        private void OnHandleCreated(object sender, EventArgs e)
        {
            if (plate != null)
            {
                ResetPlate(plate, resetFocusedWell: false);
                SetInitialStates();
                EvtHandleCreatedFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reports the first panel's activity map size, then applies states stored by SetWellStates
        /// while the handle was missing; it must run after the panels exist.
        /// </summary>
        private void SetInitialStates()
        {
            if (wellPanels.Count > 0)
            {
                if (wellPanels.First().Value != null)
                {
                    EvtActivityMapSize?.Invoke(this, new ActivityMapSizeEventArgs(wellPanels.First().Value.ActivityMapSideLength));
                }
            }
            if(initialActiveStates != null)
            {
                SetWellStates(initialActiveStates, launchEvent: false);
                initialActiveStates = null;
            }
        }

        #region creating bitmaps from svg wellpanel
        /// <summary>
        /// Renders the six well images for one group colour at the given size; a width or height of
        /// zero falls back to 100. The pressed colour scales each channel by 0.9, so (200, 100, 50)
        /// becomes (180, 90, 45), and FromArgb with three values makes it opaque.
        /// </summary>
        private BitmapWellPanel.WellPanelBitmapSet CreateWellPanelBitmapSet(Color groupColor, Size size)
        {
            BitmapWellPanel.WellPanelBitmapSet wellPanelBitmapSet = new BitmapWellPanel.WellPanelBitmapSet();

            var width = size.Width == 0 ? 100 : size.Width;
            var height = size.Height == 0 ? 100 : size.Height;
            Color groupColorMouseDown = Color.FromArgb((int)(groupColor.R * 0.9),
                                            (int)(groupColor.G * 0.9),
                                            (int)(groupColor.B * 0.9));
            Color groupColorMouseOver = this.GetMouseOverColor(groupColor);


            // The shared SVG templates are white. The four coloured states are recoloured,
            // rasterised and then turned back to white below, because the next call again looks
            // for white to replace.
            svgPanels.WellActive.ReplaceColor(Color.White, groupColor);
            svgPanels.WellFocusSelected.ReplaceColor(Color.White, groupColor);
            svgPanels.WellMouseDown.ReplaceColor(Color.White, groupColorMouseDown);
            svgPanels.WellMouseOver.ReplaceColor(Color.White, groupColorMouseOver);

            wellPanelBitmapSet.BitmapWellActive = svgPanels.WellActive.GetBitmap(width, height);
            // Deactivated and disabled images do not take the group colour.
            wellPanelBitmapSet.BitmapWellDeactivated = svgPanels.WellDeactivated.GetBitmap(width, height);
            wellPanelBitmapSet.BitmapWellDisabled = svgPanels.WellDisabled.GetBitmap(width, height);
            wellPanelBitmapSet.BitmapWellFocusSelected = svgPanels.WellFocusSelected.GetBitmap(width, height);
            wellPanelBitmapSet.BitmapWellMouseDown = svgPanels.WellMouseDown.GetBitmap(width, height);
            wellPanelBitmapSet.BitmapWellMouseOver = svgPanels.WellMouseOver.GetBitmap(width, height);         
            
            svgPanels.WellActive.ReplaceColor(groupColor, Color.White);
            svgPanels.WellFocusSelected.ReplaceColor(groupColor, Color.White);
            svgPanels.WellMouseDown.ReplaceColor(groupColorMouseDown, Color.White);
            svgPanels.WellMouseOver.ReplaceColor(groupColorMouseOver, Color.White);

            return wellPanelBitmapSet;
        }

        /// <summary>
        /// Scales each channel by 1.3 and caps it at 255; a channel still below 60 after scaling is
        /// raised to 100, so dark colours get a visible hover. Example: (200, 40, 30) gives 260, 52
        /// and 39, which become (255, 100, 100). White stays white.
        /// </summary>
        private Color GetMouseOverColor(Color baseColor)
        {
            int R_mouseOver = (int)(baseColor.R * 1.3);
            int G_mouseOver = (int)(baseColor.G * 1.3);
            int B_mouseOver = (int)(baseColor.B * 1.3);

            if (R_mouseOver > 0xFF)
            {
                R_mouseOver = 0xFF;
            }
            else if (R_mouseOver < 60)
            {
                R_mouseOver = 100;
            }
            if (G_mouseOver > 0xFF)
            {
                G_mouseOver = 0xFF;
            }
            else if (G_mouseOver < 60)
            {
                G_mouseOver = 100;
            }
            if (B_mouseOver > 0xFF)
            {
                B_mouseOver = 0xFF;
            }
            else if (B_mouseOver < 60)
            {
                B_mouseOver = 100;
            }
            return Color.FromArgb(R_mouseOver, G_mouseOver, B_mouseOver);
        }

        #endregion creating bitmaps from svg wellpanel

        #region setting new plate

        /// <summary>
        /// Delegates of this kind let Invoke or BeginInvoke rerun the same public method on the UI
        /// thread.
        /// </summary>
        private delegate void DelegateInitialize(IWellPlate infoPlate, enSelectionMode selectionMode, enBackgroundDrawMode drawMode);

        /// <summary>
        /// Runs synchronously on the UI thread and moves the reset subscription from the old plate
        /// to the new one, so only one plate drives resets. It stores both modes and rebuilds the
        /// panels with focus reset. Initial states and the activity map size event follow only when
        /// the handle exists; otherwise OnHandleCreated does them.
        /// </summary>
        public void Initialize(IWellPlate infoPlate, enSelectionMode selectMode, enBackgroundDrawMode drawingMode)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateInitialize(Initialize), infoPlate, selectMode, drawingMode);
            }
            else
            {
                if (plate != null)
                {
                    this.plate.EvtReset -= this.OnInfoPlateEvtReset;
                }
                selectionMode = selectMode;
                drawMode = drawingMode;
                this.plate = infoPlate;
                this.plate.EvtReset += this.OnInfoPlateEvtReset;
                this.ResetPlate(infoPlate, resetFocusedWell: true);
                if (this.IsHandleCreated)
                {
                    SetInitialStates();
                }
            }
        }

        /// <summary>
        /// Detaches from the plate's reset event and sets isFinishing, so a reset that is already
        /// on its way is dropped.
        /// </summary>
        public void Finish()
        {
            if (plate != null)
            {
                this.plate.EvtReset -= this.OnInfoPlateEvtReset;
            }
            isFinishing = true;
        }

        private delegate void DelegateOnInfoPlateEvtReset(object sender, EventArgs e);

        /// <summary>
        /// Skipped when the control is disposed, has no handle or is finishing; otherwise
        /// marshalled to the UI thread and rebuilt with focus reset. The sender is rebuilt, not the
        /// stored plate, and a sender that is not an IWellPlate only clears the panels.
        /// </summary>
        private void OnInfoPlateEvtReset(object sender, EventArgs e)
        {
            if (this.IsDisposed || !this.IsHandleCreated || isFinishing)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateOnInfoPlateEvtReset(this.OnInfoPlateEvtReset), sender, e);
            }
            else
            {
                this.ResetPlate(sender as IWellPlate, true);
            }
        }                

        /// <summary>
        /// Clears panels, locations and activation first, so a disposed control or a null plate
        /// ends up empty. InfoPlate and InfoLabware build their own panels, while any other plate
        /// type keeps the empty maps. Every non-null plate then gets layout, the composite bitmap
        /// and EvtReset.
        /// </summary>
        private void ResetPlate(IWellPlate sender, bool resetFocusedWell = true)
        {
            wellPanels.Clear();
            wellLocations.Clear();
            activatedWells.Clear();
            if (this.IsDisposed || sender == null)
            {
                return;
            }

            if (sender is InfoPlate)
            {
                ResetInfoPlate(sender as InfoPlate, resetFocusedWell);
            }
            else if (sender is InfoLabware)
            {
                ResetInfoLabware(sender as InfoLabware, resetFocusedWell);
            }

            this.ResizeAndPlaceWellPanels();
            EvtReset?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Builds a full rectangular grid with IDs in row-major order, ID = row × Columns + column;
        /// with 6 columns, row 1 column 2 is well 8. Every well starts activated, ungrouped and
        /// with its label hidden. Nothing is built and no focus event is raised when the labware
        /// has no wells.
        /// </summary>
        private void ResetInfoLabware(InfoLabware labware, bool resetFocusedWell)
        {
            PlacePlateImage(labware.WellCount);
            this.panelPlateRegion.Visible = true;
            this.columns = plate.Columns;
            this.rows = plate.Rows;

            if (labware.WellCount > 0)
            {
                for (int i = 0; i < labware.Rows; i++)
                {
                    for (int j = 0; j < labware.Columns; j++)
                    {
                        int wellID = i * labware.Columns + j;
                        string label = labware.GetWellLabel(wellID);
                        wellLocations.Add(wellID, new Point(x: j, y: i));
                        // Panels start at 100 by 100; ResizeAndPlaceWellPanels gives them their
                        // real size after ResetPlate has built them.
                        BitmapWellPanel wellPanel = new BitmapWellPanel(wellID, label, drawMode, new Size(100, 100), svgPanels);
                        wellPanel.SetLabelVisible(false);
                        wellPanels.Add(wellPanel.ID, wellPanel);
                        activatedWells.Add(wellPanel.ID, true);
                    }
                }

                if (resetFocusedWell)
                {
                    // Focus goes to well 0, the top-left cell in the row-major numbering.
                    focusedWellID = 0;
                }
                wellIDtoGroupID.Clear();
                foreach (int wellID in labware.GetWellIDs())
                {
                    wellIDtoGroupID.Add(wellID, InvalidGroupID);
                }
                // Only single mode draws the focused well as Focused; in group mode no well shows
                // focus.
                if (selectionMode == enSelectionMode.Single && this.wellPanels.ContainsKey(focusedWellID))
                {
                    this.wellPanels[focusedWellID].SetState(BitmapWellPanel.enState.Focused);
                }
                EvtWellFocused?.Invoke(this, new WellPanel.WellClickedEventArgs(focusedWellID));
            }
        }

        /// <summary>
        /// Places wells at their GridLocation instead of deriving positions from IDs, so plates
        /// with gaps keep their layout. Undefined layouts and empty plates get no panels, but
        /// focus, the group map and the focus event are still updated.
        /// </summary>
        private void ResetInfoPlate(InfoPlate newPlate, bool resetFocusedWell)
        {
            var layout = newPlate.PlateLayout;
            this.PlacePlateImage(newPlate.WellCount);
            this.panelPlateRegion.Visible = true;

            this.columns = newPlate.Columns;
            this.rows = newPlate.Rows;

            if (layout != InfoPlate.enPlateLayout.Undefined && newPlate.WellCount > 0)
            {
                foreach (var well in newPlate.Wells.Values)
                {
                    Point location = new Point(x: well.GridLocation.X, y: well.GridLocation.Y);
                    wellLocations.Add(well.ID, location);
                    BitmapWellPanel wellPanel = new BitmapWellPanel(well.ID, well.Label, drawMode, new Size(100, 100), svgPanels);
                    wellPanel.SetLabelVisible(false);
                    wellPanels.Add(wellPanel.ID, wellPanel);
                    activatedWells.Add(wellPanel.ID, true);
                }

                // Filler IDs start above every real well ID, so they never collide with a real
                // well.
                int disabledWellID = newPlate.GetWellIDs().Max() + 1;
                // The two 72-well layouts get a disabled panel in every column of rows 0 and 7;
                // the loop steps from 0 straight to 7. If the highest well ID were 71 with 12
                // columns, fillers would take IDs 72 to 95. They never enter activatedWells or
                // wellIDtoGroupID, so clicks, states and groups skip them.
                if (layout == InfoPlate.enPlateLayout.Plate_72W500_100FMA || layout == InfoPlate.enPlateLayout.Plate_72W500_100PMA)
                {
                    for (int r = 0; r < 8; r += 7)
                    {
                        for (int c = 0; c < columns; c++)
                        {
                            wellLocations.Add(disabledWellID, new Point(c, r));
                            BitmapWellPanel wellPanel = new BitmapWellPanel(disabledWellID, string.Empty, drawMode, new Size(100, 100), svgPanels);
                            wellPanel.SetState(BitmapWellPanel.enState.Disabled);
                            wellPanel.SetLabelVisible(false);
                            wellPanels.Add(wellPanel.ID, wellPanel);
                            disabledWellID++;
                        }
                    }
                }
            }
            if (resetFocusedWell)
            {
                // Focus goes to the top-left well by GridLocation, not to the lowest ID.
                this.focusedWellID = this.GetTopLeftWellID(newPlate.Wells);
            }
            wellIDtoGroupID.Clear();
            foreach (int wellID in newPlate.Wells.Keys)
            {
                wellIDtoGroupID.Add(wellID, InvalidGroupID);
            }
            if (selectionMode == enSelectionMode.Single)
            {
                if (layout != InfoPlate.enPlateLayout.Undefined && this.wellPanels.ContainsKey(focusedWellID))
                {
                    this.wellPanels[focusedWellID].SetState(BitmapWellPanel.enState.Focused);
                }
            }
            // Raised even for an undefined layout; the ID is -1 when the plate has no wells and
            // focus was reset.
            EvtWellFocused?.Invoke(this, new WellPanel.WellClickedEventArgs(focusedWellID));
        }

        /// <summary>
        /// 72-well plates reuse the 96-well artwork; 0 wells shows the no-hardware image, and any
        /// other count shows an empty plate.
        /// </summary>
        private void PlacePlateImage(int wellCount)
        {
            switch (wellCount)
            {
                case 0:
                    this.panelPlateRegion.BackgroundImage = this.backgroundImageNoHardware;
                    break;

                case 24:
                    this.panelPlateRegion.BackgroundImage = this.backgroundImage24Well;
                    break;

                case 96:
                case 72:
                    this.panelPlateRegion.BackgroundImage = this.backgroundImage96Well;
                    break;

                default:
                    this.panelPlateRegion.BackgroundImage = this.backgroundImageEmptyPlate;
                    break;
            }
        }

        #endregion setting new plate

        /// <summary>
        /// Picks the well in the lowest row, then the leftmost well in that row; an exact tie keeps
        /// the first one found. Wells at (3,0), (1,0) and (0,1) give the one at (1,0). An empty
        /// dictionary gives -1.
        /// </summary>
        private int GetTopLeftWellID(Dictionary<int, InfoWell> wellInfo)
        {
            int topLeftWellID = invalidWellID;
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            foreach (var well in wellInfo.Values)
            {
                if (well.GridLocation.Y < minY || (well.GridLocation.Y == minY && well.GridLocation.X < minX))
                {
                    minX = well.GridLocation.X;
                    minY = well.GridLocation.Y;
                    topLeftWellID = well.ID;
                }
            }
            return topLeftWellID;
        }

        /// <summary>
        /// Paints every panel into one bitmap for the picture box. Panels here are not child
        /// controls, so any visual change only shows after this runs. With no panels it returns and
        /// leaves the current image in place.
        /// </summary>
        private void CreateWellsBitmap()
        {
            if (wellPanels.Count == 0)
            {
                return;
            }
            
            // The old image is detached before it is disposed, so the picture box never holds a
            // disposed image.
            var wellsImage = pictureBoxPlateRegion.Image;
            pictureBoxPlateRegion.Image = null;
            wellsImage?.Dispose();                        

            // The bitmap reaches the furthest right and bottom panel edges; the picture box
            // stretches it to its own size.
            Bitmap b = new Bitmap(wellPanels.Values.Max(x => x.Location.X + x.Width),
                                  wellPanels.Values.Max(x => x.Location.Y + x.Height));

            using (Graphics g = Graphics.FromImage(b))
            {
                foreach (BitmapWellPanel wp in wellPanels.Values)
                {
                    var wpBitmap = wp.GetBitmap();
                    if (wp.Location.X > int.MinValue && wp.Location.Y > int.MinValue)
                    {                        
                        g.DrawImage(wpBitmap, wp.Location);
                    }
                }
            }
            pictureBoxPlateRegion.Image = b;
        }

        #region mouse events

        /// <summary>
        /// Only left-button presses in group mode are forwarded. Screen coordinates from
        /// Control.MousePosition are used rather than e.Location, so the drag code treats events
        /// from this panel and from the picture box alike.
        /// </summary>
        private void OnPanelPlateRegionMouseDown(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            {
                return;
            }
            if (selectionMode == enSelectionMode.Groups && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                GroupSelectionMouseDown(MousePosition);
            }
        }

        private void OnPanelPlateRegionMouseMove(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            {
                return;
            }
            if (selectionMode == enSelectionMode.Groups && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                GroupSelectionMouseMove(MousePosition);
            }
            // Moving over the plate background outside the well grid clears the hover highlight.
            SetMouseOver(null);
        }

        private void OnPanelPlateRegionMouseUp(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            {
                return;
            }
            if (selectionMode == enSelectionMode.Groups && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                GroupSelectionMouseUp(MousePosition);
            }
        }

        /// <summary>
        /// In group mode this feeds the shared drag logic. In single mode it presses the well under
        /// the cursor and rebuilds the composite, so the pressed image shows.
        /// </summary>
        private void OnPanelWellRegionMouseDown(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            {
                return;
            }
            if (selectionMode == enSelectionMode.Groups && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                GroupSelectionMouseDown(MousePosition);
            }

            if (selectionMode == enSelectionMode.Single)
            {
                BitmapWellPanel panel = this.GetWellPanelUnderMouse();
                panel?.OnMouseDown();
                CreateWellsBitmap();
            }
        }

        private void OnPanelWellRegionMouseMove(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            {
                return;
            }
            if (selectionMode == enSelectionMode.Groups && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                GroupSelectionMouseMove(MousePosition);
            }

            if (selectionMode == enSelectionMode.Single)
            {
                BitmapWellPanel panel = this.GetWellPanelUnderMouse();
                SetMouseOver(panel);
            }
        }

        private void OnPanelWellRegionMouseUp(object sender, MouseEventArgs e)
        {
            if (!AllowMouseClick)
            {
                return;
            }
            if (selectionMode == enSelectionMode.Groups && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                GroupSelectionMouseUp(MousePosition);
            }

            if (selectionMode == enSelectionMode.Single)
            {
                BitmapWellPanel panel = this.GetWellPanelUnderMouse();
                panel?.OnMouseUp();


                if (panel != null)
                {
                    // The click goes to the panel under the cursor at release, which may differ
                    // from the one pressed.
                    OnWellPanelClick(panel, e);
                }
                CreateWellsBitmap();
            }
        }

        /// <summary>
        /// Disabled wells ignore clicks. A left click acts only on a well whose state is Active, so
        /// clicking the Focused well or a Deactivated well does nothing. A right click toggles
        /// activation only in single mode with AllowActiveStateChange set.
        /// </summary>
        private void OnWellPanelClick(BitmapWellPanel panel, MouseEventArgs e)
        {
            if (!AllowMouseClick || panel == null)
            {
                return;
            }

            BitmapWellPanel.enState oldState = panel.GetState();
            if (oldState == BitmapWellPanel.enState.Disabled)
            {
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left && oldState == BitmapWellPanel.enState.Active)
            {
                if (this.selectionMode == enSelectionMode.Single)
                {
                    panel.SetState(BitmapWellPanel.enState.Focused);
                    // Focus moves only to an activated well. The previously focused well returns
                    // to Active or Deactivated according to activatedWells, and EvtWellFocused is
                    // raised once with the new ID.
                    if (this.focusedWellID != panel.ID && this.activatedWells[panel.ID])
                    {
                        if (this.wellPanels.ContainsKey(focusedWellID))
                        {
                            if (this.activatedWells[focusedWellID])
                            {
                                this.wellPanels[focusedWellID].SetState(BitmapWellPanel.enState.Active);
                            }
                            else
                            {
                                this.wellPanels[focusedWellID].SetState(BitmapWellPanel.enState.Deactivated);
                            }
                        }
                        this.focusedWellID = panel.ID;

                        this.EvtWellFocused?.Invoke(this, new WellPanel.WellClickedEventArgs(this.focusedWellID));
                    }
                }
                else
                {
                    // In group mode a click is a toggle, and the event is flagged as a single-well
                    // click with the clicked well's ID.
                    var groupID = GroupIDUpdater((wellIDtoGroupID[panel.ID], CurrentGroupID, true));
                    wellIDtoGroupID[panel.ID] = groupID;
                    UpdateGroupAssignmentGui(new List<int> { panel.ID });
                    this.EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(this.GroupIDtoWellIDs(), wellIDtoGroupID, singleWellClick: true, clickedWell: panel.ID));
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Right && selectionMode == enSelectionMode.Single && AllowActiveStateChange)
            {
                // Any state other than Deactivated, Focused included, becomes Deactivated, and
                // Deactivated becomes Active.
                if (oldState == BitmapWellPanel.enState.Deactivated)
                {
                    panel.SetState(BitmapWellPanel.enState.Active);
                }
                else
                {
                    panel.SetState(BitmapWellPanel.enState.Deactivated);
                }
                BitmapWellPanel.enState newState = panel.GetState();
                // Both the activatedWells update and the return of a reactivated focused well to
                // Focused happen inside this check for a subscriber.
                if (this.EvtWellActiveStateChanged != null)
                {
                    var isActive = newState == BitmapWellPanel.enState.Active;
                    this.activatedWells[panel.ID] = isActive;
                    if (isActive && panel.ID == this.focusedWellID)
                    {
                        this.wellPanels[panel.ID].SetState(BitmapWellPanel.enState.Focused);
                    }
                    this.EvtWellActiveStateChanged(this, new WellPanel.WellActiveStateChangedEventArgs(panel.ID, isActive));
                }
            }
        }

        /// <summary>
        /// Converts the cursor to picture box coordinates and returns the first panel whose
        /// rectangle contains it, or null over the gaps between wells.
        /// </summary>
        private BitmapWellPanel GetWellPanelUnderMouse()
        {
            Point mouseLocation = this.pictureBoxPlateRegion.PointToClient(Cursor.Position);
            foreach (BitmapWellPanel panel in wellPanels.Values)
            {
                Rectangle rectPanel = new Rectangle(panel.Location, panel.Size);

                if (rectPanel.Contains(mouseLocation))
                {
                    return panel;
                }
            }
            return null;
        }

        /// <summary>
        /// Leaves the hover flag on at most one panel and rebuilds the composite only when the
        /// hovered panel changed, so moving within one well does not redraw.
        /// </summary>
        private void SetMouseOver(BitmapWellPanel panel)
        {
            var oldPanel = wellPanels.Values.FirstOrDefault(x => x.MouseOver);

            foreach (var p in wellPanels.Values)
            {
                p.SetMouseOver(false);
            }

            panel?.SetMouseOver(true);
            var newPanel = wellPanels.Values.FirstOrDefault(x => x.MouseOver);

            if (oldPanel != newPanel)
            {
                this.CreateWellsBitmap();
            }
        }

        #endregion mouse events

        #region resizing

        /// <summary>
        /// Fits the plate to the control, computes well size and margin, and places the panels. In
        /// group-colour mode it then re-renders every group's bitmap set and reapplies them. Panel
        /// sizes must be set first, because SetGroup takes the bitmap size from the first panel.
        /// </summary>
        private void ResizeAndPlaceWellPanels()
        {
            this.SuspendLayout();

            LetPlateTouchBorders(out double plateWidth, out double plateHeight);
            
            var size = GetWellSize(plateWidth, plateHeight, out double wellWidthFinal, out double wellHeightFinal, out double wellMargin);            
            
            SetAllWellPanelSizesAndLocations(size, wellWidthFinal, wellHeightFinal, wellMargin);
            
            if (drawMode == enBackgroundDrawMode.GroupColors)
            {
                foreach (int groupID in groupIDs)
                {
                    Color color = groupIDtoColor[groupID];
                    // Setting the colour to Color.Empty makes SetGroup see a change, so it
                    // re-renders the set at the new size instead of returning early.
                    groupIDtoColor[groupID] = Color.Empty;
                    SetGroup(groupID, color);
                }

                if (plate != null)
                {
                    UpdateGroupAssignmentGui(plate.GetWellIDs());
                }
            }
            CreateWellsBitmap();
            this.ResumeLayout();
        }

        /// <summary>
        /// Each cell is the well plus a margin on both sides, so column c starts at c × wellWidth +
        /// (2c + 1) × margin. With a well width of 96.08 and a margin of 4.80, column 2 starts at
        /// 192.16 + 24.02, that is pixel 216.
        /// </summary>
        private void SetAllWellPanelSizesAndLocations(Size size, double wellWidth, double wellHeight, double wellMargin)
        {
            foreach (BitmapWellPanel wp in wellPanels.Values)
            {
                wp.ChangeSize(size);

                int column = wellLocations[wp.ID].X;
                int row = wellLocations[wp.ID].Y;
                int x = (int)(column * wellWidth + (2 * column + 1) * wellMargin);
                int y = (int)(row * wellHeight + (2 * row + 1) * wellMargin);

                wp.Location = new Point(x: x, y: y);
            }
        }

        /// <summary>
        /// The local wellWidth and wellHeight are the extent of the whole grid, which also sizes
        /// the picture box; the out values are per well. For 24 wells, 6 columns and a 711-wide
        /// plate: grid width = 711 × 6 × 110 / 740 = 634.1, margin = 634.1 / 6 × 5 / 110 = 4.80,
        /// well width = 105.69 − 9.61 = 96.08, giving a panel width of 98. Without a plate, the
        /// grid size is zero.
        /// </summary>
        private Size GetWellSize(double plateWidth, double plateHeight, out double wellWidthFinal, out double wellHeightFinal, out double wellMargin)
        {
            var wellWidth = 0d;
            var wellHeight = 0d;
            wellMargin = 0d;
            if (this.plate != null)
            {
                if (this.plate.WellCount == 24)
                {
                    wellWidth = plateWidth * columns * wellSize24Well / BitmapMultiwellSelection.plateWidth;
                    wellHeight = plateHeight * rows * wellSize24Well / BitmapMultiwellSelection.plateHeight;
                    wellMargin = (wellWidth / columns) * (wellMargin24Well / wellSize24Well);
                }
                else if (this.plate.WellCount == 96 || this.plate.WellCount == 72)
                {
                    wellWidth = plateWidth * columns * wellSize96Well / BitmapMultiwellSelection.plateWidth;
                    wellHeight = plateHeight * rows * wellSize96Well / BitmapMultiwellSelection.plateHeight;
                    wellMargin = (wellWidth / columns) * (wellMargin24Well / wellSize24Well);
                }
                else
                {
                    // For other well counts, the cell size averages 6/columns and 4/rows against
                    // the 110-unit 24-well cell; a 12 by 8 plate gives (0.5 + 0.5) / 2 × 110 = 55,
                    // the 96-well cell size.
                    double relativeSize = ((6.0 / (double)this.plate.Columns) + (4.0 / (double)this.plate.Rows)) / 2;
                    relativeSize *= 110;

                    wellWidth = (plateWidth * columns * relativeSize) / BitmapMultiwellSelection.plateWidth;
                    wellHeight = (plateHeight * rows * relativeSize) / BitmapMultiwellSelection.plateHeight;

                    wellMargin = (wellWidth / columns) * (wellMargin24Well / wellSize24Well);
                }
            }

            pictureBoxPlateRegion.Size = new Size((int)Math.Round(wellWidth, MidpointRounding.AwayFromZero),
                                                    (int)Math.Round(wellHeight, MidpointRounding.AwayFromZero));

            wellWidthFinal = wellWidth / columns - (2 * wellMargin);
            wellHeightFinal = wellHeight / rows - (2 * wellMargin);

            // Panels are made two pixels larger than the computed well in each direction.
            var size = new Size((int)wellWidthFinal + 2, (int)wellHeightFinal + 2);
            return size;
        }

        /// <summary>
        /// Fits the 740:520 plate artwork (ratio about 1.423) inside the control: it fills the
        /// height when the control is relatively wider, otherwise the width. A 1000 by 500 control
        /// has ratio 2, so the plate is 711 by 500. The picture box then goes to the top-left well
        /// offset: round(711 × 45 / 740) = 43 and round(500 × 45 / 520) = 43.
        /// </summary>
        private void LetPlateTouchBorders(out double plateWidth, out double plateHeight)
        {
            double clientAspectRatio = (double)this.Width / (double)this.Height;
            double plateImageAspectRatio = (double)BitmapMultiwellSelection.plateWidth / (double)BitmapMultiwellSelection.plateHeight;

            if (clientAspectRatio > plateImageAspectRatio)
            {
                plateHeight = this.Height;
                plateWidth = (int)(plateHeight * plateImageAspectRatio);
            }
            else
            {
                plateWidth = this.ClientRectangle.Width;
                plateHeight = (int)(plateWidth / plateImageAspectRatio);
            }
            this.panelPlateRegion.Size = new Size((int)plateWidth, (int)plateHeight);

            int wellLocationX = (int)Math.Round(plateWidth * topLeftWellRelativeX, MidpointRounding.AwayFromZero);
            int wellLocationY = (int)Math.Round(plateHeight * topLeftWellRelativeY, MidpointRounding.AwayFromZero);

            this.pictureBoxPlateRegion.Location = new Point(x: wellLocationX, y: wellLocationY);
        }

        #endregion resizing

        #region group selection

        /// <summary>
        /// Group ID meaning no group; it is also the initial CurrentGroupID.
        /// </summary>
        public const int InvalidGroupID = -1;

        /// <summary>
        /// Tracking starts only when the plate has wells. Both positions start at the press point,
        /// so a release without movement counts as a point click.
        /// </summary>
        private void GroupSelectionMouseDown(Point mousePosition)
        {
            if (plate.WellCount > 0)
            {
                this.mouseDown = true;
                this.mouseDownPosition = new Point(mousePosition.X, mousePosition.Y);
                this.mouseCurrentPosition = new Point(mousePosition.X, mousePosition.Y);
            }
        }

        private void GroupSelectionMouseMove(Point mousePosition)
        {
            if (this.mouseDown)
            {
                this.mouseCurrentPosition = new Point(mousePosition.X, mousePosition.Y);
                if (mouseCurrentPosition.X != this.mouseDownPosition.X || this.mouseCurrentPosition.Y != this.mouseDownPosition.Y)
                {
                    // The overlay is created on the first move away from the press point; later
                    // moves only resize the rectangle.
                    if (!this.drawingRectangle)
                    {
                        this.drawingRectangle = true;
                        InitDrawRectangle();
                    }
                    UpdateDrawRectangle(mouseDownPosition, mouseCurrentPosition);
                }
            }
        }

        /// <summary>
        /// drawRect is in picture box coordinates. A panel is hit if one of its corners lies in the
        /// rectangle; otherwise it is hit if the rectangle's edges cross it or the rectangle's
        /// corners lie in it, which catches thin rectangles that only cut through a well. Only
        /// wells in the group map are taken, so filler panels are skipped.
        /// </summary>
        private void UpdateGroupAssignmentFromDrawRectangle(Rectangle drawRect)
        {
            List<int> affectedWellIDs = new List<int>();

            foreach (var panel in wellPanels.Values)
            {
                if (drawRect.Contains(new Point(panel.Location.X, panel.Location.Y)) ||
                    drawRect.Contains(new Point(panel.Location.X, panel.Location.Y + panel.Height)) ||
                    drawRect.Contains(new Point(panel.Location.X + panel.Width, panel.Location.Y)) ||
                    drawRect.Contains(new Point((panel.Location.X + panel.Width), (panel.Location.Y + panel.Height))))
                {
                    if (wellIDtoGroupID.ContainsKey(panel.ID))
                    {
                        affectedWellIDs.Add(panel.ID);
                    }
                }
                else
                {
                    Rectangle panelRect = new Rectangle(panel.Location.X, panel.Location.Y, panel.Width, panel.Height);
                    bool leftInside = panelRect.Left <= drawRect.Left && panelRect.Right >= drawRect.Left ||
                                      (panelRect.Left <= drawRect.Right && panelRect.Right >= drawRect.Right);
                    bool leftInsideSmaller = panelRect.Left > drawRect.Left && panelRect.Right < drawRect.Right;
                    bool topInside = panelRect.Top <= drawRect.Top && panelRect.Bottom >= drawRect.Top ||
                                      (panelRect.Top <= drawRect.Bottom && panelRect.Bottom >= drawRect.Bottom);
                    bool topInsideSmaller = panelRect.Top > drawRect.Top && panelRect.Bottom < drawRect.Bottom;
                    if ((leftInside && topInsideSmaller) || (topInside && leftInsideSmaller) ||
                        (leftInside && topInside) ||
                        panelRect.Contains(new Point(drawRect.Left, drawRect.Top)) ||
                        panelRect.Contains(new Point(drawRect.Left, drawRect.Bottom)) ||
                        panelRect.Contains(new Point(drawRect.Right, drawRect.Top)) ||
                        panelRect.Contains(new Point(drawRect.Right, drawRect.Bottom)))
                    {
                        if (wellIDtoGroupID.ContainsKey(panel.ID))
                        {
                            affectedWellIDs.Add(panel.ID);
                        }
                    }
                }
            }

            // A rectangle lying wholly inside one well acts like a click and toggles that well.
            // Otherwise every hit well is assigned to the current group without toggling, so
            // dragging over wells already in the group leaves them there.
            if (affectedWellIDs.Count == 1)
            {
                var panel = this.wellPanels[affectedWellIDs[0]];
                if (drawRect.Left >= panel.Location.X && drawRect.Right <= panel.Location.X + panel.Width &&
                        drawRect.Top >= panel.Location.Y && drawRect.Bottom <= panel.Location.Y + panel.Height)
                {
                    var groupID = GroupIDUpdater((wellIDtoGroupID[panel.ID], CurrentGroupID, true));
                    wellIDtoGroupID[panel.ID] = groupID;
                }
                else
                {
                    wellIDtoGroupID[panel.ID] = GroupIDUpdater((wellIDtoGroupID[panel.ID], CurrentGroupID, false));
                }
            }
            else
            {
                foreach (int affectedID in affectedWellIDs)
                {                    
                    var groupID = GroupIDUpdater((wellIDtoGroupID[affectedID], CurrentGroupID, false));
                    wellIDtoGroupID[affectedID] = groupID;
                }
            }
            UpdateGroupAssignmentGui(affectedWellIDs);
        }

        /// <summary>
        /// After a drag, the screen-space rectangle is converted to picture box coordinates,
        /// applied, and the overlay is removed; without a drag, the release counts as a click.
        /// EvtGroupSelection is raised in both cases, even when no well changed.
        /// </summary>
        private void GroupSelectionMouseUp(Point mousePosition)
        {
            if (this.drawingRectangle)
            {
                this.mouseCurrentPosition = new Point(mousePosition.X, mousePosition.Y);
                this.UpdateGroupAssignmentFromDrawRectangle(this.pictureBoxPlateRegion.RectangleToClient(drawRectangle));
                this.drawingRectangle = false;
                this.RemoveDrawRectangle();
            }
            else
            {
                this.mouseCurrentPosition = new Point(mousePosition.X, mousePosition.Y);
                this.UpdateGroupAssigmentFromPoint();
            }
            this.EvtGroupSelection?.Invoke(this, new GroupSelectionEventArgs(this.GroupIDtoWellIDs(), wellIDToGroupID: wellIDtoGroupID));
            this.mouseDown = false;
        }

        /// <summary>
        /// Toggles only the first mapped well that contains the release point, then repaints.
        /// </summary>
        private void UpdateGroupAssigmentFromPoint()
        {
            List<int> affectedWellIDs = new List<int>();
            Point mouseUpLocation = this.pictureBoxPlateRegion.PointToClient(new Point(this.mouseCurrentPosition.X, this.mouseCurrentPosition.Y));
            foreach (var panel in wellPanels.Values)
            {
                Rectangle panelRect = new Rectangle(panel.Location.X, panel.Location.Y, panel.Width, panel.Height);
                if (panelRect.Contains(mouseUpLocation))
                {
                    if (wellIDtoGroupID.ContainsKey(panel.ID))
                    {
                        affectedWellIDs.Add(panel.ID);
                        var groupID = GroupIDUpdater((wellIDtoGroupID[panel.ID], this.CurrentGroupID, true));
                        wellIDtoGroupID[panel.ID] = groupID;
                        break;
                    }
                }
            }
            UpdateGroupAssignmentGui(affectedWellIDs);
        }

        /// <summary>
        /// Maps (the well's current group, the target group, whether this is a toggle-style single
        /// hit) to the well's new group. Every group change in this class goes through it, so
        /// replacing it changes clicks, drags and programmatic calls alike.
        /// </summary>
        public Func<(int wellGroupID, int groupID, bool doesBelongToTheGroup), int> GroupIDUpdater { get; set; }
        
        /// <summary>
        /// Snapshots the plate panel, wells included, as the overlay's background and then hides
        /// the live plate, so only the overlay repaints during the drag. The fill is the current
        /// group's colour at alpha 90, or translucent white when the group is unknown or
        /// Transparent.
        /// </summary>
        private void InitDrawRectangle()
        {
            drawRectangle = default(Rectangle);

            Bitmap bmpOfPanelPlateRegion = new Bitmap(width: this.panelPlateRegion.Width, height: this.panelPlateRegion.Height);
            this.panelPlateRegion.DrawToBitmap(bmpOfPanelPlateRegion, targetBounds: this.panelPlateRegion.ClientRectangle);
            Color drawColor = Color.Black;
            Color fillColor = Color.FromArgb(90, Color.White);
            if (this.groupIDtoColor.ContainsKey(this.CurrentGroupID))
            {
                if (this.groupIDtoColor[this.CurrentGroupID] != Color.Transparent)
                {
                    fillColor = Color.FromArgb (90, this.groupIDtoColor[this.CurrentGroupID]);
                }
            }
            panelDrawRectangle = new PanelDrawRectangle(frameColor: drawColor,
                                                        lineWidth: 1.5f, 
                                                        fillColor: fillColor, 
                                                        background: bmpOfPanelPlateRegion);
            panelDrawRectangle.Location = new Point(0, 0);
            // The overlay covers the whole control, so UpdateDrawRectangle converts the screen
            // rectangle into this control's client coordinates.
            panelDrawRectangle.Size = this.ClientRectangle.Size;
            this.Controls.Add(panelDrawRectangle);
            panelDrawRectangle.BringToFront();
            
            this.panelPlateRegion.Visible=false;
            // InitDrawRectangle suspends the plate panel's layout here; RemoveDrawRectangle
            // resumes it, so the two must come in pairs.
            this.panelPlateRegion.SuspendLayout();

            this.Invalidate();
        }

        /// <summary>
        /// Normalises two corners into a rectangle: a press at (50, 80) with the pointer at (20,
        /// 100) gives X 20, Y 80, width 30 and height 20. Equal points hide the rectangle instead.
        /// </summary>
        private void UpdateDrawRectangle(Point mouseDownPos, Point mouseCurrentPos)
        {
            if (mouseDownPos.X != mouseCurrentPos.X || mouseDownPos.Y != mouseCurrentPos.Y)
            {
                drawRectangle.X = Math.Min(mouseDownPos.X, mouseCurrentPos.X);
                drawRectangle.Y = Math.Min(mouseDownPos.Y, mouseCurrentPos.Y);
                drawRectangle.Width = Math.Abs(mouseDownPos.X - mouseCurrentPos.X);
                drawRectangle.Height = Math.Abs(mouseDownPos.Y - mouseCurrentPos.Y);

                this.panelDrawRectangle.SetDrawRectangle(new Rectangle(location: this.PointToClient(drawRectangle.Location),
                                                                       size: drawRectangle.Size));
            }
            else
            {
                this.panelDrawRectangle.HideDrawRectangle();
            }
        }

        /// <summary>
        /// Undoes InitDrawRectangle: removes and disposes the overlay, resumes the plate panel's
        /// layout and shows it again.
        /// </summary>
        private void RemoveDrawRectangle()
        {            
            this.Controls.Remove(panelDrawRectangle);
            panelDrawRectangle.Dispose();

            this.panelPlateRegion.ResumeLayout();
            this.panelPlateRegion.Visible = true;
        }

        #endregion group selection

        #region public access

        private delegate void DelegateSetActivityMap(int wellID, Bitmap singleWellStateBitmap);

        /// <summary>
        /// Unlike the other setters, this one posts with BeginInvoke, so the calling thread does
        /// not wait. Unknown IDs are ignored, and each accepted call rebuilds the composite.
        /// </summary>
        public void SetActivityMap(int wellID, Bitmap singleWellStateBitmap)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetActivityMap(this.SetActivityMap), wellID, singleWellStateBitmap);
            }
            else
            {
                if (wellPanels.ContainsKey(wellID))
                {
                    this.wellPanels[wellID].SetActivityMap(singleWellStateBitmap);
                    this.CreateWellsBitmap();
                }
            }
        }

        private delegate void DelegateSetFocusedWell(int wellID, bool launchEvent);

        /// <summary>
        /// Works only in single mode. For a known well, the old focused well returns to Active only
        /// if it is activated, and the new one is drawn Focused only if it is activated; the ID is
        /// stored either way. An unknown ID is stored without drawing or event.
        /// </summary>
        public void SetFocusedWell(int wellID, bool launchEvent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetFocusedWell(this.SetFocusedWell), wellID, launchEvent);
            }
            else
            {
                if (selectionMode != enSelectionMode.Single)
                {
                    return;
                }
                if (wellLocations.ContainsKey(wellID))
                {
                    if (this.focusedWellID == wellID)
                    {
                        return;
                    }
                    if (this.activatedWells.ContainsKey(this.focusedWellID))
                    {
                        if (this.activatedWells[this.focusedWellID] && wellPanels.ContainsKey(focusedWellID))
                        {
                            this.wellPanels[this.focusedWellID].SetState(BitmapWellPanel.enState.Active);
                        }
                    }
                    if (this.activatedWells.ContainsKey(wellID))
                    {
                        if (this.activatedWells[wellID] && wellPanels.ContainsKey(wellID))
                        {
                            this.wellPanels[wellID].SetState(BitmapWellPanel.enState.Focused);
                        }
                    }
                    this.focusedWellID = wellID;
                    if (launchEvent)
                    {
                        this.EvtWellFocused?.Invoke(this, new WellPanel.WellClickedEventArgs(wellID));
                    }
                    return;
                }
                else
                {
                    this.focusedWellID = wellID;
                }
            }
        }

        private delegate void DelegateSetGroup(int groupID, Color groupColor);

        /// <summary>
        /// Registers a new group or recolours an existing one, rendering its bitmap set at the
        /// current panel size, or 37 by 37 while there are no panels. Giving the same colour again
        /// re-renders and repaints nothing; otherwise the group's wells are repainted.
        /// </summary>
        public void SetGroup(int groupID, Color groupColor)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetGroup(this.SetGroup), groupID, groupColor);
            }
            else
            {
                bool shouldUpdatePanels = true;
                if (groupIDs.Contains(groupID))
                {
                    if (groupIDtoColor[groupID] == groupColor)
                    {
                        shouldUpdatePanels = false;
                    }
                    else
                    {
                        groupIDtoColor[groupID] = groupColor;
                        Size size = wellPanels.Count > 0 ? wellPanels.Values.First().Size : new Size(37, 37);
                        groupIDBitmaps[groupID] = CreateWellPanelBitmapSet(groupColor, size);
                    }
                }
                else
                {
                    groupIDs.Add(groupID);
                    groupIDtoColor.Add(groupID, groupColor);
                    Size size = wellPanels.Count > 0 ? wellPanels.Values.First().Size : new Size(37, 37);
                    groupIDBitmaps.Add(groupID, CreateWellPanelBitmapSet(groupColor, size));
                }

                if (shouldUpdatePanels && this.GroupIDtoWellIDs().ContainsKey(groupID))
                {
                    List<int> wellIDs = this.GroupIDtoWellIDs()[groupID];
                    this.UpdateGroupAssignmentGui(wellIDs);
                }
            }
        }

        private delegate void DelegateSetWellBackColors(List<int> wells, Color color);

        /// <summary>
        /// Gives each known panel the same colour for both of its back colours; unknown IDs are
        /// skipped.
        /// </summary>
        public void SetWellBackColors(List<int> wells, Color color)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetWellBackColors(SetWellBackColors), wells, color);
            }
            else
            {
                foreach (int wellID in wells)
                {
                    if (wellPanels.ContainsKey(wellID))
                    {
                        wellPanels[wellID].SetBackColors(color, color);
                    }
                }
            }
        }

        private delegate void DelegateRemoveGroup(int groupID, bool launchEvent);

        /// <summary>
        /// InvalidGroupID and unknown groups are ignored. The group's wells are first sent back to
        /// no group (in group mode) and repainted while its bitmaps still exist; then its ID,
        /// colour and bitmaps are dropped.
        /// </summary>
        public void RemoveGroup(int groupID, bool launchEvent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateRemoveGroup(this.RemoveGroup), groupID, launchEvent);
            }
            else
            {
                if (!groupIDs.Contains(groupID)  || groupID == InvalidGroupID)
                {
                    return;
                }

                this.ClearGroupSelection(groupID, false);
                groupIDs.Remove(groupID);
                groupIDtoColor.Remove(groupID);
                groupIDBitmaps.Remove(groupID);

                if (launchEvent)
                {
                    this.EvtGroupSelection?.Invoke(this,
                                                   new GroupSelectionEventArgs(GroupIDtoWellIDs(),
                                                                               wellIDToGroupID: wellIDtoGroupID));
                }
            }
        }

        private delegate void DelegateClearGroups(bool launchEvent);

        /// <summary>
        /// Iterates over a copy because RemoveGroup changes groupIDs. InvalidGroupID survives,
        /// since RemoveGroup skips it, so only the white no-group entry remains. At most one event
        /// is raised, at the end.
        /// </summary>
        public void ClearGroups(bool launchEvent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateClearGroups(this.ClearGroups), launchEvent);
            }
            else
            {
                foreach (int groupID in groupIDs.ToList())
                {
                    this.RemoveGroup(groupID, false);
                }

                if (launchEvent)
                {
                    this.EvtGroupSelection?.Invoke(this,
                                                   new GroupSelectionEventArgs(GroupIDtoWellIDs(),
                                                                               wellIDToGroupID: wellIDtoGroupID));
                }
            }
        }

        /// <summary>
        /// Inverts the well-to-group map into group → wells, leaving out ungrouped wells; a group
        /// without wells has no key. It is built fresh on each call.
        /// </summary>
        private Dictionary<int, List<int>> GroupIDtoWellIDs()
        {
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
            foreach (KeyValuePair<int, int> w in wellIDtoGroupID)
            {
                int wellID = w.Key;
                int groupID = w.Value;

                if (groupID != InvalidGroupID)
                {
                    if (!result.ContainsKey(groupID))
                    {
                        result.Add(groupID, new List<int>());
                    }

                    result[groupID].Add(wellID);
                }
            }
            return result;
        }

        private delegate void DelegateSetGroupSelection(int groupID, List<int> wellIDs, bool launchEvent);

        /// <summary>
        /// Makes the list the group's membership: wells of the group missing from the list go to
        /// InvalidGroupID, and listed wells outside it are moved in, both without toggling.
        /// Example: group 2 holds {1, 2} and the list is {2, 3}; well 1 becomes ungrouped, well 3
        /// joins, and only wells 1 and 3 are repainted. Unknown groups and unmapped IDs are
        /// ignored.
        /// </summary>
        public void SetGroupSelection(int groupID, List<int> wellIDs, bool launchEvent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetGroupSelection(this.SetGroupSelection), groupID, wellIDs, launchEvent);
            }
            else
            {
                if (!groupIDs.Contains(groupID))
                {
                    return;
                }

                //clear previous selection of the group                
                List<int> affectedWells = new List<int>();
               
                if (GroupIDtoWellIDs().ContainsKey(groupID))
                {
                    foreach (int affectedID in GroupIDtoWellIDs()[groupID])
                    {
                        if (!wellIDs.Contains(affectedID))
                        {                            
                            var newGroupID = GroupIDUpdater((wellIDtoGroupID[affectedID], InvalidGroupID, false));
                            wellIDtoGroupID[affectedID] = newGroupID;
                            affectedWells.Add(affectedID);
                        }
                    }
                }

                //select the new wells for the group
                foreach (int id in wellIDs)
                {
                    // Wells already in the group are skipped, so they are not counted as affected
                    // or repainted.
                    if (wellIDtoGroupID.ContainsKey(id) && wellIDtoGroupID[id] != groupID)
                    {
                        var newGroupID = GroupIDUpdater((wellIDtoGroupID[id], groupID, false));
                        wellIDtoGroupID[id] = newGroupID;
                        affectedWells.Add(id);
                    }
                }

                this.UpdateGroupAssignmentGui(affectedWells);
                if (launchEvent)
                {
                    this.EvtGroupSelection?.Invoke(this,
                                                   new GroupSelectionEventArgs(GroupIDtoWellIDs(),
                                                                               wellIDToGroupID: wellIDtoGroupID));
                }
            }
        }

        private delegate void DelegateClearGroupSelection(int groupID, bool launchEvent);

        /// <summary>
        /// Acts only in group mode and for registered groups: every well of the group is sent to
        /// InvalidGroupID through GroupIDUpdater and repainted.
        /// </summary>
        public void ClearGroupSelection(int groupID, bool launchEvent)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateClearGroupSelection(this.ClearGroupSelection), groupID, launchEvent);
            }
            else
            {
                if (selectionMode != enSelectionMode.Groups || !groupIDs.Contains(groupID))
                {
                    return;
                }

                Dictionary<int, List<int>> groupToWells = GroupIDtoWellIDs();
                if (groupToWells.ContainsKey(groupID))
                {
                    List<int> affectedWells = groupToWells[groupID];
                    foreach (int id in affectedWells)
                    {
                        var newGroupID = GroupIDUpdater((wellIDtoGroupID[id], InvalidGroupID, false));
                        wellIDtoGroupID[id] = newGroupID;
                    }
                    this.UpdateGroupAssignmentGui(affectedWells);
                }

                if (launchEvent)
                {
                    this.EvtGroupSelection?.Invoke(this,
                                                   new GroupSelectionEventArgs(GroupIDtoWellIDs(),
                                                                               wellIDToGroupID: wellIDtoGroupID));
                }
            }
        }

        /// <summary>
        /// Gives each affected panel the bitmap set of its group; a well whose group is not
        /// registered keeps its current look. The composite is rebuilt once at the end, even for an
        /// empty list.
        /// </summary>
        private void UpdateGroupAssignmentGui(List<int> affectedWellIDs)
        {
            foreach (int wellID in affectedWellIDs)
            {
                if (this.wellIDtoGroupID.ContainsKey(wellID))
                {
                    if (wellPanels.ContainsKey(wellID) && groupIDs.Contains(wellIDtoGroupID[wellID]))
                    {
                        wellPanels[wellID].SetGroupColor(groupIDBitmaps[wellIDtoGroupID[wellID]]);
                    }
                }
            }
            this.CreateWellsBitmap();
        }

        private delegate void DelegateSetActiveStates(Dictionary<int, BitmapWellPanel.enState> activeStates, bool launchEvent);

        /// <summary>
        /// Before the handle exists, the states are stored (the last call wins) and applied later
        /// without events, whatever launchEvent says. After that, only wells whose state actually
        /// changes are touched; unknown IDs are skipped.
        /// </summary>
        public void SetWellStates(Dictionary<int, BitmapWellPanel.enState> activeStates, bool launchEvent)
        {
            if (!this.IsHandleCreated)
            {
                initialActiveStates = activeStates;
                return;
            }
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetActiveStates(SetWellStates), activeStates, launchEvent);
            }
            else
            {
                foreach (var key in activeStates.Keys)
                {
                    if (wellPanels.ContainsKey(key) && wellPanels[key].GetState() != activeStates[key])
                    {
                        wellPanels[key].SetState(activeStates[key]);
                        // Active and Focused both count as activated, which keeps later focus
                        // moves consistent with the new state.
                        bool activated = activeStates[key] == BitmapWellPanel.enState.Active ||
                                         activeStates[key] == BitmapWellPanel.enState.Focused;
                        activatedWells[key] = activated;
                        if (launchEvent)
                        {
                            EvtWellActiveStateChanged?.Invoke(this,
                                                      new WellPanel.WellActiveStateChangedEventArgs(key, activated));
                        }
                    }
                }
                CreateWellsBitmap();
            }
        }

        /// <summary>
        /// Returns a fresh snapshot of every panel's state, including the disabled filler panels of
        /// the 72-well layouts.
        /// </summary>
        public Dictionary<int, BitmapWellPanel.enState> GetWellStates()
        {
            Dictionary<int, BitmapWellPanel.enState> activeStates = new Dictionary<int, BitmapWellPanel.enState>();
            foreach (var wellPanel in wellPanels)
            {
                activeStates.Add(wellPanel.Key, wellPanel.Value.GetState());
            }
            return activeStates;
        }

        private delegate void DelegateSetWellLabels(Dictionary<int, string> labels, bool visible);

        /// <summary>
        /// Sets label text and visibility on known panels only, then rebuilds the composite once.
        /// </summary>
        public void SetWellLabels(Dictionary<int, string> labels, bool visible = true)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetWellLabels(SetWellLabels), labels, visible);
            }
            else
            {
                foreach (int wellID in labels.Keys)
                {
                    if (wellPanels.ContainsKey(wellID))
                    {
                        wellPanels[wellID].SetLabel(labels[wellID]);
                        wellPanels[wellID].SetLabelVisible(visible);
                    }
                }
                CreateWellsBitmap();
            }
        }

        #region ActivityMapSizeEventArgs

        /// <summary>
        /// Carries the activity map side length of the first well panel after a layout change or
        /// initial setup.
        /// </summary>
        public class ActivityMapSizeEventArgs : EventArgs
        {
            public int ActivityMapSideLength { get; private set; }

            public ActivityMapSizeEventArgs(int sideLength)
            {
                this.ActivityMapSideLength = sideLength;
            }
        }

        #endregion ActivityMapSizeEventArgs

        /// <summary>
        /// Layout runs before the base call, so SizeChanged handlers already see the new positions.
        /// The size event is raised only when panels exist and the handle is created.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            ResizeAndPlaceWellPanels();
            base.OnSizeChanged(e);
            if (wellPanels.Count > 0 && this.IsHandleCreated)
            {
                this.EvtActivityMapSize?.Invoke(this, new ActivityMapSizeEventArgs(wellPanels.First().Value.ActivityMapSideLength));
            }
        }

        /// <summary>
        /// Changes how later input is handled and passes the draw mode on to each panel.
        /// </summary>
        public void SetSelectionMode(enSelectionMode newSelectionMode, enBackgroundDrawMode newDrawMode)
        {
            selectionMode = newSelectionMode;
            drawMode = newDrawMode;
            foreach (BitmapWellPanel wellPanel in wellPanels.Values)
            {
                wellPanel.SetDrawMode(newDrawMode);
            }
        }

        /// <summary>
        /// GroupColors makes ResizeAndPlaceWellPanels re-render and reapply the group bitmap sets.
        /// </summary>
        public enum enBackgroundDrawMode
        {
            White = 0,
            GroupColors
        };


        /// <summary>
        /// Single focuses one well and toggles activation; Groups assigns wells to CurrentGroupID
        /// by click or drag.
        /// </summary>
        public enum enSelectionMode
        {
            Single = 0,
            Groups,
        };

        #region GroupSelectionEventArgs

        /// <summary>
        /// IsSingleWellClick stays false and ClickedWell stays -1 unless the event comes from a
        /// single-well click in group mode. WellIDToGroupID receives the control's own dictionary,
        /// so it reflects later changes.
        /// </summary>
        public class GroupSelectionEventArgs : EventArgs
        {
            public Dictionary<int, List<int>> GroupSelection { get; private set; }
            public Dictionary<int, int> WellIDToGroupID { get; set; }
            public bool IsSingleWellClick { get; set; }
            public int ClickedWell { get; set; }

            public GroupSelectionEventArgs(Dictionary<int, List<int>> groupSelection, Dictionary<int, int> wellIDToGroupID, bool singleWellClick = false, int clickedWell = -1)
            {
                this.GroupSelection = groupSelection;
                this.WellIDToGroupID = wellIDToGroupID;
                this.IsSingleWellClick = singleWellClick;
                this.ClickedWell = clickedWell;
            }
        }

        #endregion GroupSelectionEventArgs

        /// <summary>
        /// Offset of the well grid within the plate panel, set by LetPlateTouchBorders.
        /// </summary>
        public Point PlateLocation => pictureBoxPlateRegion.Location;

        /// <summary>
        /// Size of the whole well grid, set by GetWellSize.
        /// </summary>
        public Size PlateSize => pictureBoxPlateRegion.Size;



        /// <summary>
        /// Target group for clicks and drags in group mode; it also tints the drag overlay.
        /// </summary>
        public int CurrentGroupID { get; set; } = InvalidGroupID;

        /// <summary>
        /// Writes the map directly and adds an entry if the well is missing, bypassing
        /// GroupIDUpdater, repainting and events.
        /// </summary>
        public void SetGroupIDForWell(int wellID, int groupID)
        {
            this.wellIDtoGroupID[wellID] = groupID;
        }

        /// <summary>
        /// Gates right-click activation toggling in single mode.
        /// </summary>
        public bool AllowActiveStateChange { get; set; }


        /// <summary>
        /// When false, every mouse handler returns at once.
        /// </summary>
        public bool AllowMouseClick { get; set; }
        
        #endregion public access

        #region paint background

        private PictureBox pictureBoxPlateRegion;
        private Panel panelPlateRegion;

        /// <summary>
        /// Builds the plate panel, with zoomed background artwork, and the picture box inside it
        /// that stretches the composite well bitmap. The sizes and positions set here are replaced
        /// by LetPlateTouchBorders and GetWellSize on the first layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelPlateRegion = new System.Windows.Forms.Panel();
            this.pictureBoxPlateRegion = new System.Windows.Forms.PictureBox();
            this.panelPlateRegion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlateRegion)).BeginInit();
            this.SuspendLayout();
            // 
            // panelPlateRegion
            // 
            this.panelPlateRegion.BackColor = System.Drawing.Color.Transparent;
            this.panelPlateRegion.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.panelPlateRegion.Controls.Add(this.pictureBoxPlateRegion);
            this.panelPlateRegion.Location = new System.Drawing.Point(0, 0);
            this.panelPlateRegion.Margin = new System.Windows.Forms.Padding(0);
            this.panelPlateRegion.Name = "panelPlateRegion";
            this.panelPlateRegion.Size = new System.Drawing.Size(405, 225);
            this.panelPlateRegion.TabIndex = 4;
            // 
            // pictureBoxPlateRegion
            // 
            this.pictureBoxPlateRegion.Location = new System.Drawing.Point(112, 51);
            this.pictureBoxPlateRegion.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxPlateRegion.Name = "pictureBoxPlateRegion";
            this.pictureBoxPlateRegion.Size = new System.Drawing.Size(98, 102);
            this.pictureBoxPlateRegion.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxPlateRegion.TabIndex = 0;
            this.pictureBoxPlateRegion.TabStop = false;
            // 
            // BitmapMultiwellSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelPlateRegion);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "BitmapMultiwellSelection";
            this.Size = new System.Drawing.Size(497, 313);
            this.panelPlateRegion.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlateRegion)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Overlay that paints a snapshot background plus the drag rectangle, with a dotted outline
        /// and a translucent fill.
        /// </summary>
        private sealed class PanelDrawRectangle : Panel
        {
            private Rectangle drawRectangle;
            private Pen framePen;
            private Brush fillBrush;
            private bool hide;
            

            public PanelDrawRectangle(Color frameColor, float lineWidth, Color fillColor, Bitmap background)
            {
                this.DoubleBuffered = true;
                this.BackgroundImage = background;
                this.framePen = new Pen(frameColor, lineWidth);
                this.framePen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
                this.framePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;                

                this.fillBrush = new SolidBrush(fillColor);
                this.drawRectangle = default(Rectangle);                
            }

            public void SetDrawRectangle(Rectangle rectangle)
            {
                this.hide = false;
                this.drawRectangle = rectangle;
                this.Invalidate();
            }

            public void HideDrawRectangle()
            {
                hide = true;
                this.Invalidate();
            }

            /// <summary>
            /// The fill is drawn after the outline, over the inner half of the centre-aligned line.
            /// </summary>
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);

                if (!this.hide)
                {
                    Graphics gr = e.Graphics;
                    gr.DrawRectangle(this.framePen, this.drawRectangle);
                    gr.FillRectangle(this.fillBrush, drawRectangle);
                }
            }

            /// <summary>
            /// Releases the pen and brush created in the constructor.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    fillBrush?.Dispose();
                    framePen?.Dispose();
                }
                
                base.Dispose(disposing);
            }
        }
        
        #endregion paint background

        /// <summary>
        /// Releases the drag overlay, the 24-well, 96-well and no-hardware images, and the designer
        /// components before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                panelDrawRectangle?.Dispose();
                backgroundImage24Well?.Dispose();
                backgroundImage96Well?.Dispose();
                backgroundImageNoHardware?.Dispose();
                this.components?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

#pragma warning restore RCS1235
