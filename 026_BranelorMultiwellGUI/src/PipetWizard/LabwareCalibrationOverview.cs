/*
 * A WinForms control for the labware calibration step of the pipetting wizard. Populate groups
 * each pipette's slot calibrations by deck slot into tip-rack and other-labware maps. It builds
 * one LabwareCalibrationInterface row per slot and draws a picture in each occupied grid slot,
 * leaving grey slot numbers in the empty ones. The control starts on a confirmation page; Confirm
 * swaps that page for the rows and raises EvtConfirmedPlacement. Row calibrate clicks and offset
 * resets are re-raised as this control's events, and callers push results, calibration data and
 * pipette selection back down by slot or labware ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration.Labware;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.GUI.PipetWizard {

	public class LabwareCalibrationOverview : UserControl {
		public event EventHandler<LabwareCalibrationEventArgs> EvtLabwareCalibrate;
		public event EventHandler<CalibrationDataView.CalibrationResetEventArgs> EvtCalibrationOffsetsReset;
		public event EventHandler EvtConfirmedPlacement;

		/// <summary>
		/// Maps a slot to every tip-rack calibration at that slot, one entry per pipette; the first
		/// entry's labware stands for the whole slot.
		/// </summary>
		private Dictionary<int, List<InfoSlotCalibration>> tipRackCalibrations;
		/// <summary>
		/// Same grouping as the tip-rack map, for all labware that is not a tip rack.
		/// </summary>
		private Dictionary<int, List<InfoSlotCalibration>> labwareCalibrations;
		/// <summary>
		/// Holds one row per slot for both maps, so a slot may appear in only one of them; a second
		/// Add for the same slot throws.
		/// </summary>
		private Dictionary<int, LabwareCalibrationInterface> calibrationInterfaces;
		/// <summary>
		/// Deck slots that have a grid cell: 1, 2, 3, 5, 6, 9, 10 and 11, with 5 being the MEA
		/// plate area. Calibrations at other slots get a row but no picture.
		/// </summary>
		private Dictionary<int, Label> slotLabels;
		private Dictionary<int, LabwareImageWithLabel> slotPictures;
		private Settings.Pipetting.PipetAutomationSettings settings;
		/// <summary>
		/// Keyed by labware OpentronsID and kept so that Populate can re-apply the last data to the
		/// rows it rebuilds.
		/// </summary>
		private Dictionary<string, LabwareCalibrationInfo> calibrationData;
		private bool isPreparation;

		public LabwareCalibrationOverview() {
			this.InitializeComponent();

			this.tipRackCalibrations = new Dictionary<int, List<InfoSlotCalibration>>();
			this.labwareCalibrations = new Dictionary<int, List<InfoSlotCalibration>>();
			this.calibrationInterfaces = new Dictionary<int, LabwareCalibrationInterface>();

			this.slotLabels = new Dictionary<int, Label>() {
				{1, this.labelSlot1},
				{2, this.labelSlot2},
				{3, this.labelSlot3},
				{5, this.labelMeaPlate},
				{6, this.labelSlot6},
				{9, this.labelSlot9},
				{10, this.labelSlot10},
				{11, this.labelSlot11}
			};
			this.slotPictures = new Dictionary<int, LabwareImageWithLabel>() {
				{1, new LabwareImageWithLabel() { Dock = DockStyle.Fill}},
				{2, new LabwareImageWithLabel() { Dock = DockStyle.Fill}},
				{3, new LabwareImageWithLabel() { Dock = DockStyle.Fill}},
				{5, new LabwareImageWithLabel() { Dock = DockStyle.None, Anchor = AnchorStyles.None}},
				{6, new LabwareImageWithLabel() { Dock = DockStyle.Fill}},
				{9, new LabwareImageWithLabel() { Dock = DockStyle.Fill}},
				{10, new LabwareImageWithLabel() { Dock = DockStyle.Fill}},
				{11, new LabwareImageWithLabel() { Dock = DockStyle.Fill}}
			};

			this.calibrationData = new Dictionary<string, LabwareCalibrationInfo>();
		}

		/// <summary>
		/// Rebuilds the whole view from scratch, so it can be called again with new calibrations;
		/// old rows are disposed before the panels and maps are cleared.
		/// </summary>
		public void Populate(PipetAutomationSettings settings, List<InfoPipetteCalibration> pipetteCalibrations, bool isPrep) {
			this.settings = settings;
			this.isPreparation = isPrep;
			foreach(var calibrationInterface in this.calibrationInterfaces.Values) {
				calibrationInterface.Dispose();
			}
			this.panelLabware.Controls.Clear();
			this.panelTipRacks.Controls.Clear();
			this.calibrationInterfaces.Clear();
			this.tipRackCalibrations.Clear();
			this.labwareCalibrations.Clear();

			foreach(var pipetteCalibration in pipetteCalibrations) {
				foreach(var slotCalibration in pipetteCalibration.TipRackCalibrations) {
					if(!this.tipRackCalibrations.ContainsKey(slotCalibration.Slot)) {
						this.tipRackCalibrations.Add(slotCalibration.Slot, new List<InfoSlotCalibration>());
					}
					this.tipRackCalibrations[slotCalibration.Slot].Add(slotCalibration);
				}
				foreach(var slotCalibration in pipetteCalibration.NonTipRackCalibrations) {
					if(!this.labwareCalibrations.ContainsKey(slotCalibration.Slot)) {
						this.labwareCalibrations.Add(slotCalibration.Slot, new List<InfoSlotCalibration>());
					}
					this.labwareCalibrations[slotCalibration.Slot].Add(slotCalibration);
				}
			}

			foreach(int slot in this.tipRackCalibrations.Keys.OrderBy(x => x)) {
				var calibrationInterface = new LabwareCalibrationInterface();
				calibrationInterface.Populate(slot, this.tipRackCalibrations[slot][0].Labware,
					this.tipRackCalibrations[slot].Select(x => x.Pipette).ToList(), true);
				calibrationInterface.EvtCalibrate += this.OnTipRackCalibrate;
				calibrationInterface.EvtCalibrationOffsetsReset += this.OnCalibrationsOffsetsReset;
				calibrationInterface.Dock = DockStyle.Top;
				// In a run (not preparation) with a 24-well MEA plate and the multi-pipette
				// option, tip-rack rows show the 24-well image and a "24 Well-Ready" suffix.
				if(!this.isPreparation && this.settings.MeaPlateWellCount == 24 && this.settings.UseMultiPipetteFor24Well) {
					calibrationInterface.SetImage(LabwareView.GetSmallImageTipRack24Well());
					calibrationInterface.SetText(this.tipRackCalibrations[slot][0].Labware.Name + " (24 Well-Ready)");
				}

				this.panelTipRacks.Controls.Add(calibrationInterface);
				this.calibrationInterfaces.Add(slot, calibrationInterface);
			}

			foreach(int slot in this.labwareCalibrations.Keys.OrderBy(x => x)) {
				var calibrationInterface = new LabwareCalibrationInterface();

				calibrationInterface.Populate(slot, this.labwareCalibrations[slot][0].Labware,
					this.labwareCalibrations[slot].Select(x => x.Pipette).ToList(), false);
				calibrationInterface.EvtCalibrate += this.OnLabwareCalibrate;
				calibrationInterface.EvtCalibrationOffsetsReset += this.OnCalibrationsOffsetsReset;
				calibrationInterface.Dock = DockStyle.Top;
				// In a run, a mix plate row notes which slot it held during preparation.
				if(!isPrep && this.labwareCalibrations[slot][0].Labware.Type == InfoLabware.enLabwareType.MixPlate) {
					calibrationInterface.SetText(calibrationInterface.Labware.Name + " (Prep: Slot " + slot + ")");
				}

				this.panelLabware.Controls.Add(calibrationInterface);
				this.calibrationInterfaces.Add(slot, calibrationInterface);
			}

			// On the first call the stored map is empty, so each new row receives a fresh
			// LabwareCalibrationInfo for its labware ID.
			this.SetCalibrationData(this.calibrationData);

			// Example: with calibrations only at slots 1 and 5, slots 2, 3, 6, 9, 10 and 11 show
			// their own number as grey text.
			foreach(int slot in this.slotLabels.Keys) {
				if(!this.labwareCalibrations.ContainsKey(slot) && !this.tipRackCalibrations.ContainsKey(slot)) {
					this.ShowLabel(slot, slot.ToString());
				}
			}

			this.DisplayAllocation();

			// Every Populate returns to the confirmation page, even if placement was confirmed
			// before.
			this.tableLayoutPanelConfirm.Visible = true;
			this.splitContainerInterfaces.Visible = false;
			this.labelTitle.Text = "Replace the trash lid and place the labware in the robot for calibration";
			this.splitContainerInterfaces.Dock = DockStyle.None;
			this.tableLayoutPanelConfirm.Dock = DockStyle.Fill;
		}

		private void OnCalibrationsOffsetsReset(object sender, CalibrationDataView.CalibrationResetEventArgs e) {
			this.EvtCalibrationOffsetsReset?.Invoke(this, e);
		}

		private delegate void DelegateDisplayAllocation();

		/// <summary>
		/// Off the UI thread, the call is reposted with BeginInvoke and this call returns before
		/// the pictures are drawn.
		/// </summary>
		private void DisplayAllocation() {
			if(this.InvokeRequired) {
				this.BeginInvoke(new DelegateDisplayAllocation(this.DisplayAllocation));
				return;
			}

			foreach(int slot in this.tipRackCalibrations.Keys) {
				if(this.slotLabels.ContainsKey(slot)) {
					var labware = this.tipRackCalibrations[slot][0].Labware;
					// Uses the same 24-well condition as the tip-rack rows in Populate, so that
					// the row and the deck picture match.
					if(!isPreparation && settings.MeaPlateWellCount == 24 && settings.UseMultiPipetteFor24Well) {
						this.ShowPicture(slot, LabwareView.GetLargeImageTipRack24Well(),
							this.GetLabwareName(labware.Type), labware.Name);
					} else {
						this.ShowPicture(slot, LabwareView.GetLargeImage(labware),
							this.GetLabwareName(labware.Type), labware.Name);
					}
				}
			}

			// Runs after the tip racks, so if a slot held both kinds, the labware picture is the
			// one that stays.
			foreach(int slot in this.labwareCalibrations.Keys) {
				if(this.slotLabels.ContainsKey(slot)) {
					var labware = this.labwareCalibrations[slot][0].Labware;
					this.ShowPicture(slot, LabwareView.GetLargeImage(labware),
						this.GetLabwareName(labware.Type), labware.Name);
				}
			}
		}

		/// <summary>
		/// Gives the caption shown under a slot picture. Other has no caption, and an unlisted enum
		/// value throws.
		/// </summary>
		private string GetLabwareName(InfoLabware.enLabwareType labware) {
			switch(labware) {
				case InfoLabware.enLabwareType.TipRack:
					return "Tip Rack";
				case InfoLabware.enLabwareType.MixPlate:
					return "Mix Plate";
				case InfoLabware.enLabwareType.CompoundHolder:
					return "Compound Holder";
				case InfoLabware.enLabwareType.MeaPlate:
					return "MEA Plate";
				case InfoLabware.enLabwareType.Reservoir:
					return "Reservoir";
				case InfoLabware.enLabwareType.Trash:
					return "Trash";
				case InfoLabware.enLabwareType.Other:
					return string.Empty;
				default:
					throw new ArgumentOutOfRangeException(nameof(labware), labware, null);
			}
		}

		/// <summary>
		/// Both handlers forward the row's calibration unchanged; they differ only in which panel's
		/// rows they are attached to.
		/// </summary>
		private void OnLabwareCalibrate(object sender, LabwareCalibrationInterface.CalibrateClickEventArgs e) {
			this.EvtLabwareCalibrate?.Invoke(this, new LabwareCalibrationEventArgs(e.Calibration));
		}

		private void OnTipRackCalibrate(object sender, LabwareCalibrationInterface.CalibrateClickEventArgs e) {
			this.EvtLabwareCalibrate?.Invoke(this, new LabwareCalibrationEventArgs(e.Calibration));
		}

		/// <summary>
		/// Touches only rows in the labware panel, so tip-rack calibrate buttons keep their state.
		/// The cast relies on Populate putting nothing but calibration rows in that panel.
		/// </summary>
		public void EnableLabwareCalibration(bool enable) {
			foreach(LabwareCalibrationInterface calibrationInterface in this.panelLabware.Controls) {
				calibrationInterface.EnableCalibrate(enable);
			}
		}

		/// <summary>
		/// Slots without a row are ignored.
		/// </summary>
		public void SetCalibrationResult(int slot, bool success) {
			if(this.calibrationInterfaces.ContainsKey(slot)) {
				this.calibrationInterfaces[slot].SetCalibrationResult(success);
			}
		}

		/// <summary>
		/// Places the picture at column (slot-1)%3 and row 3-(slot-1)/3. For example, slot 6 maps
		/// to column 2, row 2, and slot 10 maps to column 0, row 0, so row 3 is the front of the
		/// deck. Slot 5 goes into the MEA plate sub-table instead.
		/// </summary>
		private void ShowPicture(int slot, Image image, string name, string toolTip) {
			this.slotPictures[slot].Set(image, name, toolTip);

			if(slot == 5) {
				this.tableLayoutPanelMeaPlate.Controls.Remove(this.slotLabels[slot]);
				this.tableLayoutPanelMeaPlate.Controls.Add(this.slotPictures[slot]);
			} else {
				this.tableLayoutPanelBasePlate.Controls.Remove(this.slotLabels[slot]);
				this.tableLayoutPanelBasePlate.Controls.Add(this.slotPictures[slot], (slot - 1) % 3, 3 - ((slot - 1) / 3));
			}
		}

		/// <summary>
		/// The grey colour is set for every slot, including the MEA label that the designer draws
		/// in black. Only the text of slot 5 is left as it is.
		/// </summary>
		private void ShowLabel(int slot, string text) {
			this.slotLabels[slot].ForeColor = SystemColors.ControlDark;

			if(slot == 5) {
				this.tableLayoutPanelMeaPlate.Controls.Remove(this.slotPictures[slot]);
				this.tableLayoutPanelMeaPlate.Controls.Add(this.slotLabels[slot]);
			} else {
				this.slotLabels[slot].Text = text;
				this.tableLayoutPanelBasePlate.Controls.Remove(this.slotPictures[slot]);
				this.tableLayoutPanelBasePlate.Controls.Add(this.slotLabels[slot], (slot - 1) % 3, 3 - ((slot - 1) / 3));
			}
		}

		public void SelectPipette(InfoPipette pipette) {
			foreach(var ctrl in this.calibrationInterfaces.Values) {
				ctrl.SelectPipette(pipette);
			}
		}

		/// <summary>
		/// Stores the given dictionary itself and pushes it to every row. Rows whose labware ID is
		/// not a key get an empty info for that ID, which replaces any data they had.
		/// </summary>
		public void SetCalibrationData(Dictionary<string, LabwareCalibrationInfo> data) {
			this.calibrationData = data;
			foreach(var interf in this.calibrationInterfaces.Values) {
				if(data.ContainsKey(interf.Labware.OpentronsID)) {
					interf.SetCalibrationData(data[interf.Labware.OpentronsID]);
				} else {
					interf.SetCalibrationData(new LabwareCalibrationInfo(interf.Labware.OpentronsID));
				}
			}
		}

		/// <summary>
		/// Layout is suspended while the two pages swap their dock and visibility, so the control
		/// lays out once. Listeners are notified only after the calibration rows are visible.
		/// </summary>
		private void OnButtonConfirmPlacementClick(object sender, EventArgs e) {
			this.SuspendLayout();
			this.tableLayoutPanelConfirm.Visible = false;
			this.tableLayoutPanelConfirm.Dock = DockStyle.None;

			this.splitContainerInterfaces.Visible = true;
			this.splitContainerInterfaces.Dock = DockStyle.Fill;
			this.labelTitle.Text = "Select labware for calibration";
			this.ResumeLayout();

			this.EvtConfirmedPlacement?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Carries the slot calibration of the row whose calibrate button was clicked.
		/// </summary>
		public class LabwareCalibrationEventArgs : EventArgs {
			public InfoSlotCalibration Calibration {
				get; }

			public LabwareCalibrationEventArgs(InfoSlotCalibration calibration) {
				this.Calibration = calibration;
			}
		}

		/// <summary>
		/// Disposes the designer components container, which owns the tooltip.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components = null;

		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanelBasePlate;
		private Label labelSlot1;
		private Label labelSlot2;
		private Label labelSlot3;
		private Label labelSlot6;
		private Label labelSlot9;
		private Label labelSlot11;
		private Label labelSlot10;
		private SplitContainer splitContainerInterfaces;
		private GroupBox groupBoxTipRacks;
		private GroupBox groupBoxLabware;
		private Panel panelLabware;
		private Panel panelTipRacks;
		private Label labelTitle;
		private TableLayoutPanel tableLayoutPanelConfirm;
		private PictureBox pictureBoxPipetteCalibration;
		private Button buttonConfirmPlacement;
		private Panel panel1;
		private ToolTip toolTip1;
		private TableLayoutPanel tableLayoutPanelMeaPlate;
		private Label labelMeaPlate;



		/// <summary>
		/// Designer layout. The base-plate grid is 3 columns by 4 rows, and the MEA plate sub-table
		/// spans two columns and two rows from column 0, row 1. By the slot formula above, those
		/// are the cells of slots 4, 5, 7 and 8.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanelBasePlate = new System.Windows.Forms.TableLayoutPanel();
			this.labelSlot1 = new System.Windows.Forms.Label();
			this.labelSlot2 = new System.Windows.Forms.Label();
			this.labelSlot3 = new System.Windows.Forms.Label();
			this.labelSlot6 = new System.Windows.Forms.Label();
			this.labelSlot9 = new System.Windows.Forms.Label();
			this.labelSlot11 = new System.Windows.Forms.Label();
			this.labelSlot10 = new System.Windows.Forms.Label();
			this.labelTitle = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tableLayoutPanelConfirm = new System.Windows.Forms.TableLayoutPanel();
			this.pictureBoxPipetteCalibration = new System.Windows.Forms.PictureBox();
			this.buttonConfirmPlacement = new System.Windows.Forms.Button();
			this.splitContainerInterfaces = new System.Windows.Forms.SplitContainer();
			this.groupBoxTipRacks = new System.Windows.Forms.GroupBox();
			this.panelTipRacks = new System.Windows.Forms.Panel();
			this.groupBoxLabware = new System.Windows.Forms.GroupBox();
			this.panelLabware = new System.Windows.Forms.Panel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanelMeaPlate = new System.Windows.Forms.TableLayoutPanel();
			this.labelMeaPlate = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanelBasePlate.SuspendLayout();
			this.panel1.SuspendLayout();
			this.tableLayoutPanelConfirm.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPipetteCalibration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInterfaces)).BeginInit();
			this.splitContainerInterfaces.Panel1.SuspendLayout();
			this.splitContainerInterfaces.Panel2.SuspendLayout();
			this.splitContainerInterfaces.SuspendLayout();
			this.groupBoxTipRacks.SuspendLayout();
			this.groupBoxLabware.SuspendLayout();
			this.tableLayoutPanelMeaPlate.SuspendLayout();
			this.SuspendLayout();
			// tableLayoutPanel1
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanelBasePlate, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelTitle, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(996, 488);
			this.tableLayoutPanel1.TabIndex = 0;
			// tableLayoutPanelBasePlate
			this.tableLayoutPanelBasePlate.BackColor = System.Drawing.Color.WhiteSmoke;
			this.tableLayoutPanelBasePlate.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
			this.tableLayoutPanelBasePlate.ColumnCount = 3;
			this.tableLayoutPanelBasePlate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanelBasePlate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanelBasePlate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot1, 0, 3);
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot2, 0, 3);
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot3, 0, 3);
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot6, 2, 2);
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot9, 2, 1);
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot11, 1, 0);
			this.tableLayoutPanelBasePlate.Controls.Add(this.labelSlot10, 0, 0);
			this.tableLayoutPanelBasePlate.Controls.Add(this.tableLayoutPanelMeaPlate, 0, 1);
			this.tableLayoutPanelBasePlate.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelBasePlate.Location = new System.Drawing.Point(501, 53);
			this.tableLayoutPanelBasePlate.Name = "tableLayoutPanelBasePlate";
			this.tableLayoutPanelBasePlate.RowCount = 4;
			this.tableLayoutPanelBasePlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00109F));
			this.tableLayoutPanelBasePlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00016F));
			this.tableLayoutPanelBasePlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.00016F));
			this.tableLayoutPanelBasePlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 24.9986F));
			this.tableLayoutPanelBasePlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanelBasePlate.Size = new System.Drawing.Size(492, 432);
			this.tableLayoutPanelBasePlate.TabIndex = 1;
			// labelSlot1
			this.labelSlot1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot1.AutoSize = true;
			this.labelSlot1.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot1.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot1.Location = new System.Drawing.Point(67, 360);
			this.labelSlot1.Name = "labelSlot1";
			this.labelSlot1.Size = new System.Drawing.Size(29, 33);
			this.labelSlot1.TabIndex = 10;
			this.labelSlot1.Text = "1";
			// labelSlot2
			this.labelSlot2.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot2.AutoSize = true;
			this.labelSlot2.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot2.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot2.Location = new System.Drawing.Point(230, 360);
			this.labelSlot2.Name = "labelSlot2";
			this.labelSlot2.Size = new System.Drawing.Size(29, 33);
			this.labelSlot2.TabIndex = 9;
			this.labelSlot2.Text = "2";
			// labelSlot3
			this.labelSlot3.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot3.AutoSize = true;
			this.labelSlot3.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot3.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot3.Location = new System.Drawing.Point(394, 360);
			this.labelSlot3.Name = "labelSlot3";
			this.labelSlot3.Size = new System.Drawing.Size(29, 33);
			this.labelSlot3.TabIndex = 8;
			this.labelSlot3.Text = "3";
			// labelSlot6
			this.labelSlot6.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot6.AutoSize = true;
			this.labelSlot6.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot6.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot6.Location = new System.Drawing.Point(394, 251);
			this.labelSlot6.Name = "labelSlot6";
			this.labelSlot6.Size = new System.Drawing.Size(29, 33);
			this.labelSlot6.TabIndex = 6;
			this.labelSlot6.Text = "6";
			// labelSlot9
			this.labelSlot9.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot9.AutoSize = true;
			this.labelSlot9.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot9.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot9.Location = new System.Drawing.Point(394, 144);
			this.labelSlot9.Name = "labelSlot9";
			this.labelSlot9.Size = new System.Drawing.Size(29, 33);
			this.labelSlot9.TabIndex = 5;
			this.labelSlot9.Text = "9";
			// labelSlot11
			this.labelSlot11.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot11.AutoSize = true;
			this.labelSlot11.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot11.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot11.Location = new System.Drawing.Point(223, 37);
			this.labelSlot11.Name = "labelSlot11";
			this.labelSlot11.Size = new System.Drawing.Size(43, 33);
			this.labelSlot11.TabIndex = 4;
			this.labelSlot11.Text = "11";
			// labelSlot10
			this.labelSlot10.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelSlot10.AutoSize = true;
			this.labelSlot10.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelSlot10.ForeColor = System.Drawing.SystemColors.ControlDark;
			this.labelSlot10.Location = new System.Drawing.Point(60, 37);
			this.labelSlot10.Name = "labelSlot10";
			this.labelSlot10.Size = new System.Drawing.Size(43, 33);
			this.labelSlot10.TabIndex = 7;
			this.labelSlot10.Text = "10";
			// labelTitle
			this.labelTitle.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelTitle.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.labelTitle, 2);
			this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelTitle.Location = new System.Drawing.Point(205, 13);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(585, 24);
			this.labelTitle.TabIndex = 3;
			this.labelTitle.Text = "Replace the trash lid and place the labware in the robot for calibration";
			// panel1
			this.panel1.Controls.Add(this.tableLayoutPanelConfirm);
			this.panel1.Controls.Add(this.splitContainerInterfaces);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(3, 53);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(492, 432);
			this.panel1.TabIndex = 4;
			// tableLayoutPanelConfirm
			this.tableLayoutPanelConfirm.ColumnCount = 1;
			this.tableLayoutPanelConfirm.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelConfirm.Controls.Add(this.pictureBoxPipetteCalibration, 0, 0);
			this.tableLayoutPanelConfirm.Controls.Add(this.buttonConfirmPlacement, 0, 1);
			this.tableLayoutPanelConfirm.Location = new System.Drawing.Point(127, 309);
			this.tableLayoutPanelConfirm.Name = "tableLayoutPanelConfirm";
			this.tableLayoutPanelConfirm.RowCount = 2;
			this.tableLayoutPanelConfirm.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelConfirm.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanelConfirm.Size = new System.Drawing.Size(483, 426);
			this.tableLayoutPanelConfirm.TabIndex = 3;
			// pictureBoxPipetteCalibration
			this.pictureBoxPipetteCalibration.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.pictureBoxPipetteCalibration.BackgroundImage = global::Branelor.Multiwell.GUI.Properties.Resources.insert_trash;
			this.pictureBoxPipetteCalibration.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.pictureBoxPipetteCalibration.Location = new System.Drawing.Point(3, 55);
			this.pictureBoxPipetteCalibration.Name = "pictureBoxPipetteCalibration";
			this.pictureBoxPipetteCalibration.Size = new System.Drawing.Size(477, 265);
			this.pictureBoxPipetteCalibration.TabIndex = 2;
			this.pictureBoxPipetteCalibration.TabStop = false;
			// buttonConfirmPlacement
			this.buttonConfirmPlacement.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonConfirmPlacement.Location = new System.Drawing.Point(180, 382);
			this.buttonConfirmPlacement.Name = "buttonConfirmPlacement";
			this.buttonConfirmPlacement.Size = new System.Drawing.Size(122, 38);
			this.buttonConfirmPlacement.TabIndex = 3;
			this.buttonConfirmPlacement.Text = "Confirm";
			this.toolTip1.SetToolTip(this.buttonConfirmPlacement, "Confirm that the trash lid and the labware is placed in the liquid handler.");
			this.buttonConfirmPlacement.UseVisualStyleBackColor = true;
			this.buttonConfirmPlacement.Click += new System.EventHandler(this.OnButtonConfirmPlacementClick);
			// splitContainerInterfaces
			this.splitContainerInterfaces.Location = new System.Drawing.Point(19, 12);
			this.splitContainerInterfaces.Name = "splitContainerInterfaces";
			this.splitContainerInterfaces.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// splitContainerInterfaces.Panel1
			this.splitContainerInterfaces.Panel1.Controls.Add(this.groupBoxTipRacks);
			// splitContainerInterfaces.Panel2
			this.splitContainerInterfaces.Panel2.Controls.Add(this.groupBoxLabware);
			this.splitContainerInterfaces.Size = new System.Drawing.Size(492, 242);
			this.splitContainerInterfaces.SplitterDistance = 84;
			this.splitContainerInterfaces.TabIndex = 2;
			this.splitContainerInterfaces.Visible = false;
			// groupBoxTipRacks
			this.groupBoxTipRacks.Controls.Add(this.panelTipRacks);
			this.groupBoxTipRacks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxTipRacks.Location = new System.Drawing.Point(0, 0);
			this.groupBoxTipRacks.Name = "groupBoxTipRacks";
			this.groupBoxTipRacks.Size = new System.Drawing.Size(492, 84);
			this.groupBoxTipRacks.TabIndex = 2;
			this.groupBoxTipRacks.TabStop = false;
			this.groupBoxTipRacks.Text = "Tip Racks";
			// panelTipRacks
			this.panelTipRacks.AutoScroll = true;
			this.panelTipRacks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelTipRacks.Location = new System.Drawing.Point(3, 16);
			this.panelTipRacks.Name = "panelTipRacks";
			this.panelTipRacks.Size = new System.Drawing.Size(486, 65);
			this.panelTipRacks.TabIndex = 0;
			// groupBoxLabware
			this.groupBoxLabware.Controls.Add(this.panelLabware);
			this.groupBoxLabware.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxLabware.Location = new System.Drawing.Point(0, 0);
			this.groupBoxLabware.Name = "groupBoxLabware";
			this.groupBoxLabware.Size = new System.Drawing.Size(492, 154);
			this.groupBoxLabware.TabIndex = 2;
			this.groupBoxLabware.TabStop = false;
			this.groupBoxLabware.Text = "Other Labware";
			// panelLabware
			this.panelLabware.AutoScroll = true;
			this.panelLabware.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelLabware.Location = new System.Drawing.Point(3, 16);
			this.panelLabware.Name = "panelLabware";
			this.panelLabware.Size = new System.Drawing.Size(486, 135);
			this.panelLabware.TabIndex = 0;
			// tableLayoutPanelMeaPlate
			this.tableLayoutPanelMeaPlate.ColumnCount = 1;
			this.tableLayoutPanelBasePlate.SetColumnSpan(this.tableLayoutPanelMeaPlate, 2);
			this.tableLayoutPanelMeaPlate.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelMeaPlate.Controls.Add(this.labelMeaPlate, 0, 0);
			this.tableLayoutPanelMeaPlate.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelMeaPlate.Location = new System.Drawing.Point(1, 108);
			this.tableLayoutPanelMeaPlate.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanelMeaPlate.Name = "tableLayoutPanelMeaPlate";
			this.tableLayoutPanelMeaPlate.RowCount = 1;
			this.tableLayoutPanelBasePlate.SetRowSpan(this.tableLayoutPanelMeaPlate, 2);
			this.tableLayoutPanelMeaPlate.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelMeaPlate.Size = new System.Drawing.Size(325, 213);
			this.tableLayoutPanelMeaPlate.TabIndex = 11;
			// labelMeaPlate
			this.labelMeaPlate.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.labelMeaPlate.AutoSize = true;
			this.labelMeaPlate.Font = new System.Drawing.Font("Calibri", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelMeaPlate.ForeColor = System.Drawing.Color.Black;
			this.labelMeaPlate.Location = new System.Drawing.Point(97, 90);
			this.labelMeaPlate.Name = "labelMeaPlate";
			this.labelMeaPlate.Size = new System.Drawing.Size(131, 33);
			this.labelMeaPlate.TabIndex = 12;
			this.labelMeaPlate.Text = "MEA Plate";
			// LabwareCalibrationOverview
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "LabwareCalibrationOverview";
			this.Size = new System.Drawing.Size(996, 488);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanelBasePlate.ResumeLayout(false);
			this.tableLayoutPanelBasePlate.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.tableLayoutPanelConfirm.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPipetteCalibration)).EndInit();
			this.splitContainerInterfaces.Panel1.ResumeLayout(false);
			this.splitContainerInterfaces.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInterfaces)).EndInit();
			this.splitContainerInterfaces.ResumeLayout(false);
			this.groupBoxTipRacks.ResumeLayout(false);
			this.groupBoxLabware.ResumeLayout(false);
			this.tableLayoutPanelMeaPlate.ResumeLayout(false);
			this.tableLayoutPanelMeaPlate.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
