/*
 * Shows one well of a plate as a scaled image, with a clickable square panel for each electrode,
 * and keeps a selection of electrodes split into numbered groups, each with its own colour.
 * Initialize or SelectWell supply the well and its electrode list. HandleElectrodePanels then
 * rebuilds the panels, PositionElectrodePanels places them on the well's grid, and
 * ColorElectrodePanels paints them. A click toggles the electrode in SelectedGroup, recolours the
 * panels and raises EvtElectrodeSelected. The selection is stored twice, as group-to-list in
 * selectedElectrodes and as electrode-to-group in groupAssignment, and every change must keep both
 * in step. SetGroup must register a group and its colour before electrodes are put in it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using GalmeNex;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class ElectrodeSelection : UserControl
    {
        // Preset to image size
        private const int borderSize = 40;
        /// <summary>
        /// borderSize is the well's margin in units of an image that is imageSize wide.
        /// ScaleWellPanel turns it into pixels: a 220-pixel panel gets a 220*40/440 = 20-pixel
        /// margin.
        /// </summary>
        private const int imageSize = 440;

        private WellIdentifier focusedWellID;

        /// <summary>
        /// Initialize shows imageNoWell for Dish35 plates and builds no electrode panels for them;
        /// every other layout shows imageWell. Dispose releases both metafiles.
        /// </summary>
        private Metafile imageNoWell = new Metafile(new MemoryStream(Branelor.Multiwell.GUI.Properties.Resources.singleWell_notSelected));
        private Metafile imageWell = new Metafile(new MemoryStream(Branelor.Multiwell.GUI.Properties.Resources.singleWell));
        /// <summary>
        /// Holds one Panel per electrode of the focused well, with the electrode stored in its Tag
        /// so the click handler can map a panel back to its electrode. InitializeElectrodePanels
        /// rebuilds it.
        /// </summary>
        private Dictionary<InfoElectrode, Panel> electrodePanels = new Dictionary<InfoElectrode, Panel>();
        /// <summary>
        /// These are the pixel margins of the grid inside panelWell. They start at borderSize and
        /// ScaleWellPanel recomputes them.
        /// </summary>
        private int leftOffset = borderSize;
        private int topOffset = borderSize;

        /// <summary>
        /// This is the reverse index of the selection, mapping each selected electrode to its one
        /// group. The SelectedElectrodes setter fills it with Dictionary.Add, which throws if one
        /// electrode appears in two groups.
        /// </summary>
        protected Dictionary<InfoElectrode, int> groupAssignment = new Dictionary<InfoElectrode, int>();
        private Dictionary<int, List<InfoElectrode>> selectedElectrodes = new Dictionary<int, List<InfoElectrode>>();

        public ElectrodeSelection()
        {
            InitializeComponent();
            DoubleBuffered = true;
            // ColorSelected starts empty, so a group has a colour only after SetGroup has given it
            // one.
            ColorSelected = new Dictionary<int, Color>();
            this.ColorNotSelected = Color.Gray;
            // With MultiSelect off, clicking a free electrode replaces the whole selection of
            // SelectedGroup.
            MultiSelect = false;
        }

        /// <summary>
        /// The plate, well and list are stored even when the guard below fails. In that case
        /// FocusedWell keeps its earlier value and no panels are built, but ScaleWellPanel still
        /// runs.
        /// </summary>
        public void Initialize(InfoPlate plate, WellIdentifier focusedWell, List<InfoElectrode> electrodeList)
        {
            Plate = plate;
            focusedWellID = focusedWell;
            this.ElectrodeList = electrodeList;

            if(Plate != null && Plate.Wells.ContainsKey(focusedWell.ID) && electrodeList != null)
            {
                FocusedWell = Plate.Wells[focusedWell.ID];
                if (Plate.PlateLayout == InfoPlate.enPlateLayout.Dish35)
                {
                    panelWell.BackgroundImage = imageNoWell;
                }
                else
                {
                    panelWell.BackgroundImage = imageWell;                    
                    // Only layouts other than Dish35 clear the selection and build panels here.
                    SetDefaultChannel();
                }
            }
            ScaleWellPanel();
        }

        /// <summary>
        /// Switches to another well of the plate given to Initialize. It keeps the background image
        /// and does not clear SelectedElectrodes, and because ColorElectrodePanels matches by
        /// ChannelID, panels of the new well whose channels were selected before come up coloured.
        /// </summary>
        public void SelectWell(WellIdentifier wellID, List<InfoElectrode> electrodeList)
        {
            this.SuspendLayout();
            focusedWellID = wellID;
            this.ElectrodeList = electrodeList;

            if (Plate != null && Plate.Wells.ContainsKey(wellID.ID) && electrodeList != null)
            {
                FocusedWell = Plate.Wells[wellID.ID];
                // This detaches the old panels. InitializeElectrodePanels repeats the same loop
                // over the same dictionary and also disposes them.
                foreach (var panel in electrodePanels.Values)
                {
                    panelWell.Controls.Remove(panel);
                    panel.MouseClick -= OnElectrodePanelMouseClick;
                }
                HandleElectrodePanels();
            }
            else
            {
                FocusedWell = null;
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// Clicks and SelectAllElectrodes act on this group. It must first be registered through
        /// SetGroup so that ColorElectrodePanels finds a colour for it.
        /// </summary>
        public int SelectedGroup { get; set; }
        public bool MultiSelect { get; set; }

        public event EventHandler<ElectrodeSelectionEventArgs> EvtElectrodeSelected;

        public Color ColorNotSelected { get; }

        public Dictionary<int, Color> ColorSelected { get; }

        /// <summary>
        /// The getter returns the live dictionary. Edits made through it, as SetGroup makes, bypass
        /// the setter, so groupAssignment is not rebuilt and the panels are not repainted.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<int, List<InfoElectrode>> SelectedElectrodes
        {
            get
            {
                return selectedElectrodes;
            }
            set
            {
                // A null or empty dictionary is still stored and empties groupAssignment, but the
                // colours and the event are left as they were.
                selectedElectrodes = value;
                groupAssignment.Clear();
                if (selectedElectrodes != null && selectedElectrodes.Count > 0)
                {
                    foreach (var groupID in selectedElectrodes.Keys)
                        foreach (var electrode in selectedElectrodes[groupID].Where(x => x != null))
                            groupAssignment.Add(electrode, groupID);

                    ColorElectrodePanels();
                    // The event args carry this same dictionary instance, so a handler sees later
                    // changes made to it.
                    EvtElectrodeSelected?.Invoke(this,
                                                 new ElectrodeSelectionEventArgs(FocusedWell, focusedWellID,
                                                                                 selectedElectrodes));
                }
            }
        }


        public InfoPlate Plate { get; private set; }

        public InfoWell FocusedWell { get; private set; }

        public List<InfoElectrode> ElectrodeList { get; private set; }

        /// <summary>
        /// An empty list is added only for a new id, so an existing group keeps its electrodes. The
        /// colour is replaced on every call but reaches the panels only at the next
        /// ColorElectrodePanels.
        /// </summary>
        public void SetGroup(int id, Color selectedColor)
        {
            if (!SelectedElectrodes.ContainsKey(id))
                SelectedElectrodes[id] = new List<InfoElectrode>();

            ColorSelected[id] = selectedColor;
        }

        public void SelectAllElectrodes()
        {
            // This runs only while some electrode is unassigned. Every group keeps its key but
            // loses its electrodes, and the whole list goes to SelectedGroup: with 3 of 16
            // electrodes in group 2 and SelectedGroup 1, group 1 ends with 16 and group 2 with
            // none.
            if (groupAssignment.Count < ElectrodeList.Count)
            {
                var electrodes = new Dictionary<int, List<InfoElectrode>>();
                foreach (var groupID in SelectedElectrodes.Keys)
                    electrodes.Add(groupID, new List<InfoElectrode>());

                foreach (var electrode in ElectrodeList)
                    electrodes[SelectedGroup].Add(electrode);

                // Assigning through the setter rebuilds groupAssignment, repaints the panels and
                // raises EvtElectrodeSelected.
                SelectedElectrodes = electrodes;
            }
        }

        public void DeselectAllElectrodes()
        {
            if (groupAssignment.Count > 0)
            {
                // Groups keep their keys with empty lists, so later clicks in MultiSelect mode
                // still find a list to add to.
                var electrodes = new Dictionary<int, List<InfoElectrode>>();
                foreach (var groupID in SelectedElectrodes.Keys)
                    electrodes.Add(groupID, new List<InfoElectrode>());

                // When no group exists, the setter only empties groupAssignment, because it colours
                // nothing and raises no event for an empty dictionary.
                SelectedElectrodes = electrodes;
            }
        }

        /// <summary>
        /// Well is null when SelectWell was given a well missing from the plate. Electrodes is the
        /// control's own dictionary, not a snapshot.
        /// </summary>
        public class ElectrodeSelectionEventArgs : EventArgs
        {
            public ElectrodeSelectionEventArgs(InfoWell well,
                                               WellIdentifier wellIdentifier,
                                               Dictionary<int, List<InfoElectrode>> electrodes)
            {
                Well = well;
                Electrodes = electrodes;
                WellIdentifier = wellIdentifier;
            }

            public InfoWell Well { get; set; }

            public WellIdentifier WellIdentifier { get; }

            public Dictionary<int, List<InfoElectrode>> Electrodes { get; }
        }

        /// <summary>
        /// Picks the electrode with the smallest GridLocation.Y and breaks ties by the smallest X;
        /// the strict comparisons keep the first of two equal positions. For (2,0), (1,1), (0,1) it
        /// returns (2,0), and an empty list returns a new default InfoElectrode.
        /// </summary>
        public static InfoElectrode GetTopLeftElectrode(List<InfoElectrode> electrodeList)
        {
            var topMost = int.MaxValue;
            var leftMost = int.MaxValue;
            var corner = new InfoElectrode();

            foreach (var electrode in electrodeList)
                if (electrode.GridLocation.Y < topMost ||
                    (electrode.GridLocation.Y == topMost && electrode.GridLocation.X < leftMost))
                {
                    topMost = electrode.GridLocation.Y;
                    leftMost = electrode.GridLocation.X;
                    corner = electrode;
                }
            return corner;
        }


        private void SetDefaultChannel()
        {
            // The setter empties groupAssignment for the empty dictionary; the panels are coloured
            // below.
            SelectedElectrodes = new Dictionary<int, List<InfoElectrode>>();
            HandleElectrodePanels();
        }

        private void HandleElectrodePanels()
        {
            // Layout of both the control and panelWell is suspended so that removing, adding and
            // sizing many panels triggers one layout pass.
            this.SuspendLayout();
            panelWell.SuspendLayout();
            InitializeElectrodePanels();
            ColorElectrodePanels();
            panelWell.ResumeLayout();
            this.ResumeLayout();
        }

        private void InitializeElectrodePanels()
        {
            foreach (var panel in electrodePanels.Values)
            {
                panelWell.Controls.Remove(panel);
                panel.MouseClick -= OnElectrodePanelMouseClick;
                panel.Dispose();
            }
            electrodePanels.Clear();
            // A repeated electrode in ElectrodeList makes Add throw. Panels start in
            // ColorNotSelected and are positioned before they are added to panelWell, in list
            // order.
            foreach (var electrode in ElectrodeList)
            {
                electrodePanels.Add(electrode, new Panel());
                electrodePanels[electrode].Tag = electrode;
                electrodePanels[electrode].BackColor = ColorNotSelected;
                electrodePanels[electrode].MouseClick += OnElectrodePanelMouseClick;
            }

            PositionElectrodePanels();

            foreach (var electrode in ElectrodeList)
                panelWell.Controls.Add(electrodePanels[electrode]);
        }

        private void PositionElectrodePanels()
        {
            // This is skipped until a focused well exists, because ScaleWellPanel calls it even
            // before Initialize has found a well.
            if (panelWell != null && FocusedWell != null)
            {
                var leftElectrodeOffset = leftOffset;
                var topElectrodeOffset = topOffset;
                //Special case (need larger offset for well image to fill up what is actual well area)
                if (Plate.PlateLayout == InfoPlate.enPlateLayout.Sensomotoric12Well)
                {
                    // These layouts enlarge the margin by a factor; with a 40-pixel offset, 1.4
                    // gives 56 pixels and 1.8 gives 72.
                    leftElectrodeOffset = (int)(leftElectrodeOffset * 1.4);
                    topElectrodeOffset = (int)(topElectrodeOffset * 1.4);
                }
                if (Plate.PlateLayout == InfoPlate.enPlateLayout.Vitrovivo24WellPlate)
                {
                    leftElectrodeOffset = (int)(leftElectrodeOffset * 1.8);
                    topElectrodeOffset = (int)(topElectrodeOffset * 1.8);
                }

                var wellSize = Math.Min(panelWell.Width - 2 * leftElectrodeOffset,
                                        panelWell.Height - 2 * topElectrodeOffset);
                // Example: a 440x440 panel with 40-pixel offsets and a 4x4 grid gives wellSize
                // 360, meaSize 360/9 = 40, gridWidth 90 and xOffset 40+45-20 = 65, so the
                // electrode at X=1 sits at x=155. Dividing by 2*max+1 keeps each square smaller
                // than half a grid cell.
                var meaSize = wellSize / (2 * Math.Max(FocusedWell.ElectrodeGridColumns, FocusedWell.ElectrodeGridRows) + 1);
                var gridWidth = wellSize / FocusedWell.ElectrodeGridColumns;
                var gridHeigth = wellSize / FocusedWell.ElectrodeGridRows;
                var xOffset = leftElectrodeOffset + gridWidth / 2 - meaSize / 2;
                var yOffset = topElectrodeOffset + gridHeigth / 2 - meaSize / 2;

                if (Plate.PlateLayout == InfoPlate.enPlateLayout.NetrinTwelfth100wellPlate)
                    xOffset -= meaSize / 2;

                foreach (var electrode in electrodePanels)
                {
                    var xCoord = xOffset + electrode.Key.GridLocation.X * gridWidth;
                    var yCoord = yOffset + electrode.Key.GridLocation.Y * gridHeigth;

                    electrode.Value.Location = new Point(xCoord, yCoord);
                    electrode.Value.Size = new Size(meaSize, meaSize);
                }
            }
        }

        /// <summary>
        /// Colours are keyed by ChannelID. Every panel's channel is first set to ColorNotSelected
        /// so that deselected electrodes revert, then each group overwrites its channels, and a
        /// later group wins when a channel is in two groups. Every group holding electrodes needs
        /// an entry in ColorSelected.
        /// </summary>
        private void ColorElectrodePanels()
        {
            var newStates = new Dictionary<int, Color>();
            foreach (var electrode in electrodePanels)
                newStates[electrode.Key.ChannelID] = ColorNotSelected;

            foreach (var group in SelectedElectrodes.Keys)
                foreach (var electrode in SelectedElectrodes[group].Where(x => x != null))
                    newStates[electrode.ChannelID] = ColorSelected[group];

            foreach (var electrode in electrodePanels)
                electrode.Value.BackColor = newStates[electrode.Key.ChannelID];
        }

        private void ScaleWellPanel()
        {
            // Example: the designer size 451x361 gives a 361-pixel square and offsets of
            // 361*40/440 = 32. The multiplication comes before the integer division, so precision
            // is not lost early.
            var size = Math.Min(Size.Width, Size.Height);
            if (panelWell != null)
            {
                panelWell.Size = new Size(size, size);
                leftOffset = size * borderSize / imageSize;
                topOffset = size * borderSize / imageSize;
                PositionElectrodePanels();
            }
        }

        private void OnElectrodeSelectionSizeChanged(object sender, EventArgs e)
        {
            // This does nothing until Initialize has stored a plate.
            if (Plate != null)
                ScaleWellPanel();
        }

        private void OnElectrodePanelMouseClick(object sender, MouseEventArgs e)
        {
            // Only electrode panels subscribe to this handler, so sender is one of them and its
            // Tag holds an InfoElectrode.
            var clickedElectrode = (InfoElectrode)((Panel)sender).Tag;
            SelectElectrode(clickedElectrode);
        }

        /// <summary>
        /// A subclass can override this. The order is update the maps, recolour, then notify, so
        /// handlers see the new state.
        /// </summary>
        protected virtual void SelectElectrode(InfoElectrode selectedElectrode)
        {
            UpdateGroupAssignmentForSelection(selectedElectrode);
            ColorElectrodePanels();
            EvtElectrodeSelected?.Invoke(this,
                                         new ElectrodeSelectionEventArgs(FocusedWell, focusedWellID,
                                                                         selectedElectrodes));
        }

        /// <summary>
        /// There are three cases. An electrode already in SelectedGroup is removed from both maps,
        /// an electrode in another group is left untouched, and an unassigned one joins
        /// SelectedGroup.
        /// </summary>
        protected virtual void UpdateGroupAssignmentForSelection(InfoElectrode selectedElectrode)
        {
            if (groupAssignment.ContainsKey(selectedElectrode))
            {
                if (groupAssignment[selectedElectrode] == SelectedGroup)
                {
                    SelectedElectrodes[groupAssignment[selectedElectrode]].Remove(selectedElectrode);
                    groupAssignment.Remove(selectedElectrode);
                }
            }
            else
            {
                if (MultiSelect)
                    SelectedElectrodes[SelectedGroup].Add(selectedElectrode);
                else
                {
                    // The ToList snapshot allows removing entries while looping. The group's old
                    // members leave groupAssignment and the list is replaced, so the group ends up
                    // with exactly the clicked electrode.
                    foreach (var assignment in groupAssignment.ToList())
                    {
                        if (assignment.Value == SelectedGroup)
                            groupAssignment.Remove(assignment.Key);
                    }
                    SelectedElectrodes[SelectedGroup] = new List<InfoElectrode> { selectedElectrode };
                }
                groupAssignment[selectedElectrode] = SelectedGroup;
            }
        }

        private void OnElectrodeSelectionPaint(object sender, PaintEventArgs e)
        {
            // This setting applies only to the Graphics of this paint call; the child panels paint
            // with their own.
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                imageWell.Dispose();
                imageNoWell.Dispose();
                // The null check is needed because InitializeComponent here never assigns
                // components.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelWell = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panelWell
            // 
            this.panelWell.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.panelWell.Location = new System.Drawing.Point(0, 0);
            this.panelWell.Name = "panelWell";
            this.panelWell.Size = new System.Drawing.Size(302, 238);
            this.panelWell.TabIndex = 0;
            // 
            // ElectrodeSelection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelWell);
            this.Name = "ElectrodeSelection";
            this.Size = new System.Drawing.Size(451, 361);
            this.SizeChanged += new System.EventHandler(this.OnElectrodeSelectionSizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnElectrodeSelectionPaint);
            this.ResumeLayout(false);

        }

        #endregion Component Designer generated code

        private System.ComponentModel.IContainer components;
        private Panel panelWell;
    }
}
