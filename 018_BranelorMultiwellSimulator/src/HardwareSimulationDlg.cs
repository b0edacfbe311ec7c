/*
 * Runs a dialog for building simulated hardware: headstages, LED stimulators and liquid-handling
 * robots. Each one is added to a list view and also registered with the FakeXpress or
 * FakePipetControl passed in, and the list item's Tag holds the same state object that was handed
 * over. Selecting an item locks the settings controls and loads them from that Tag. Removing an
 * item unregisters its Tag and deletes the item. Events from the two simulators can arrive on
 * other threads. Their handlers re-post through BeginInvoke and then update item images or plate
 * state on the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GalmeNex;
using Branelor.Multiwell.Pipet.Discovery;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Remote.Opentrons;

namespace Branelor.Multiwell.Simulator
{
  public partial class HardwareSimulationDlg : Form
  {
    public FakeXpress Simulator { get; }

    public FakePipetControl RobotSimulator { get; }

    /// <summary>
    /// Base indices into imageList32x32. Adding selectedOffset moves to the second group of four
    /// images in the designer list; for example, ledImageIndex 2 + 4 gives index 6, keyed
    /// "LED_selected".
    /// </summary>
    private const int headstageImageIndex = 0;
    private const int sysavikImageIndex = 1;
    private const int ledImageIndex = 2;
    private const int liquidImageIndex = 3;
    private const int selectedOffset = 4;
    private const int inUseOffset = 8;

    /// <summary>
    /// Places the form to the left of the parent point and 100 pixels above it, clamping both edges
    /// at 0 so it never starts off screen. For example, a parent Y of 60 gives Top 0. Simulator
    /// events are subscribed before the combos are filled. PopulatePlates sets SelectedIndex, which
    /// fires the plate-type handler, but no headstage is selected yet, so that handler does
    /// nothing.
    /// </summary>
    public HardwareSimulationDlg(FakeXpress simulator, FakePipetControl robot, Point parentLocation)
    {
      InitializeComponent();

      this.StartPosition = FormStartPosition.Manual;
      this.Left = Math.Max(0, parentLocation.X - this.Width);
      this.Top = Math.Max(0, parentLocation.Y - 100);

      this.Simulator = simulator;
      this.Simulator.EvtConnectionState += OnXpressConnection;
      this.Simulator.PlateHandler.EvtClampState += OnXpressClampState;

      this.RobotSimulator = robot;
      this.RobotSimulator.EvtRobotConnected += OnRobotConnected;

      PopulatePlates();
      PopulateLeds();
      PopulatePipettes();
    }

    /// <summary>
    /// Combo entry that lets Multiwell and Incub8 layouts share one list. The plate-type enum is
    /// cast to int in Key.Item2, and ToString returns Text so the combo shows the description.
    /// </summary>
    public class PairItem
    {
      public Tuple<InfoPlate.enPlateLayout, int> Key { get; set; }
      public string Text { get; set; }
      public override string ToString()
      {
        return Text;
      }
    }

    /// <summary>
    /// Fills the plate combo with all Multiwell layouts followed by all Incub8 layouts, test
    /// layouts left out.
    /// </summary>
    private void PopulatePlates()
    {
      // The order of this list is Multiwell first, then Incub8, so index 0 selected below is the
      // first Multiwell layout, if any exists.
      List<PairItem> plateLayoutItems = new List<PairItem>();

      // Add Multiwell
      Dictionary<Tuple<InfoPlate.enPlateLayout, InfoPlate.MultiwellPlateTypeEnum>, string> mwLayouts = 
        InfoPlate.GetAllMultiwellLayouts(testMode:false);
      foreach (KeyValuePair<Tuple<InfoPlate.enPlateLayout, InfoPlate.MultiwellPlateTypeEnum>, string> pair in mwLayouts)
      {
        PairItem itemMW = new PairItem { Key = new Tuple<InfoPlate.enPlateLayout, int>(pair.Key.Item1, (int)pair.Key.Item2), Text = pair.Value };
        plateLayoutItems.Add(itemMW);
      }

      // Add Incub8
      Dictionary<Tuple<InfoPlate.enPlateLayout, InfoPlate.SysavikPlateTypeEnum>, string> incubLayouts = 
        InfoPlate.GetAllIncub8Layouts(testMode:false);
      foreach (KeyValuePair<Tuple<InfoPlate.enPlateLayout, InfoPlate.SysavikPlateTypeEnum>, string> pair in incubLayouts)
      {
        PairItem itemInc = new PairItem { Key = new Tuple<InfoPlate.enPlateLayout, int>(pair.Key.Item1, (int)pair.Key.Item2), Text = pair.Value };
        plateLayoutItems.Add(itemInc);
      }

      comboBoxPlateType.DisplayMember = "Text";
      comboBoxPlateType.ValueMember = "Key";
      comboBoxPlateType.DataSource = plateLayoutItems;

      comboBoxPlateType.SelectedIndex = 0;
    }

    private void PopulateLeds()
    {
      // Each LED combo gets the same list of every KnownColor except Transparent. The defaults
      // Red, Green and Blue are selected by value, because boxed enums compare equal by value.
      var items = Enum.GetValues(typeof(KnownColor));
      foreach (KnownColor value in items)
      {
        if (value == KnownColor.Transparent)
          continue;

        comboBoxLed1.Items.Add(value);
        comboBoxLed2.Items.Add(value);
        comboBoxLed3.Items.Add(value);
      }
      comboBoxLed1.SelectedItem = KnownColor.Red;
      comboBoxLed2.SelectedItem = KnownColor.Green;
      comboBoxLed3.SelectedItem = KnownColor.Blue;
    }

    private void PopulatePipettes()
    {
      // Both mounts list every pipette model. The defaults are P300_Single_Gen2 on the left and
      // P50_Single on the right.
      var items = Enum.GetValues(typeof(Settings.Pipetting.InfoPipette.enPipetteModel));
      foreach (Settings.Pipetting.InfoPipette.enPipetteModel value in items)
      {
        comboBoxLeftPipette.Items.Add(value);
        comboBoxRightPipette.Items.Add(value);
      }
      comboBoxLeftPipette.SelectedItem = InfoPipette.enPipetteModel.P300_Single_Gen2;
      comboBoxRightPipette.SelectedItem = InfoPipette.enPipetteModel.P50_Single;
    }

    /// <summary>
    /// Acts only when a headstage is selected. The inserted flag is stored on the item's Tag first,
    /// and then the simulator is told to insert or eject. The plate combo is disabled while a plate
    /// is inserted, so the layout can only be changed after ejecting. Populate also sets Checked,
    /// so a clamp event from the simulator can re-enter this handler and call InsertPlate or
    /// EjectPlate again when the value changes.
    /// </summary>
    private void OnCheckBoxPlateCheckedChanged(object sender, EventArgs e)
    {
      if (listViewHeadstages.SelectedIndices.Count > 0 && listViewHeadstages.SelectedIndices[0] != -1)
      {
        if (checkBoxPlate.Checked)
        {
          FakeHeadstageState headstageState = (FakeHeadstageState)listViewHeadstages.SelectedItems[0].Tag;
          headstageState.PlateInserted = true;

          var selectedPairItem = comboBoxPlateType.SelectedItem as PairItem;
          Simulator.InsertPlate(headstageState.Settings.SelectedDataSource, selectedPairItem.Key.Item1,
          selectedPairItem.Key.Item2);
          comboBoxPlateType.Enabled = false;
        }
        else
        {
          FakeHeadstageState headstageState = (FakeHeadstageState)listViewHeadstages.SelectedItems[0].Tag;
          headstageState.PlateInserted = false;

          Simulator.EjectPlate();
          comboBoxPlateType.Enabled = true;
        }
      }
    }

    /// <summary>
    /// With a headstage selected, a new layout is applied to the plate handler and then inserted
    /// for that headstage's data source. Item2 is the int-cast plate type from PairItem.
    /// </summary>
    private void ComboBoxPlateTypeOnSelectedIndexChanged(object sender, EventArgs e)
    {
      if (listViewHeadstages.SelectedIndices.Count != 0 && listViewHeadstages.SelectedIndices[0] != -1)
      {
        FakeHeadstageState headState = (FakeHeadstageState)listViewHeadstages.SelectedItems[0].Tag;
        var selectedPairItem = comboBoxPlateType.SelectedItem as PairItem;

        Simulator.PlateHandler.SetPlateLayout(selectedPairItem.Key.Item1, 
          selectedPairItem.Key.Item2);
        Simulator.InsertPlate(headState.Settings.SelectedDataSource, selectedPairItem.Key.Item1,
          selectedPairItem.Key.Item2);
      }
    }

    /// <summary>
    /// Only the 24-well stimulator uses three LEDs, so the second and third LED rows are shown only
    /// while 24 Well is checked.
    /// </summary>
    private void OnRadioButton24WellCheckedChanged(object sender, EventArgs e)
    {
      labelLed2.Visible = radioButtonLed24.Checked;
      labelLed3.Visible = radioButtonLed24.Checked;
      comboBoxLed2.Visible = radioButtonLed24.Checked;
      comboBoxLed3.Visible = radioButtonLed24.Checked;
    }

    /// <summary>
    /// The state object is built from the current controls: data source from the radio buttons,
    /// plate layout from the combo, and inserted flag from the checkbox. An MEA headstage gets a
    /// random serial from Next(10000, 99999), which is 10000 to 99998. Every Incub8 headstage gets
    /// "00001", so all Incub8 items share the text "SIM 00001". The same state instance becomes the
    /// item Tag and is registered with the simulator, which is how the connection and clamp
    /// handlers later find the item.
    /// </summary>
    private void OnButtonAddNewHeadstageClick(object sender, EventArgs e)
    {
      var item = new ListViewItem();
      item.ImageIndex = radioButtonMea.Checked ? headstageImageIndex : sysavikImageIndex;
      var selectedPairItem = comboBoxPlateType.SelectedItem as PairItem;
      FakeHeadstageState state = new FakeHeadstageState(
        new DataSourceSettings { SignalExponent = -12 },
        this.checkBoxPlate.Checked,
        selectedPairItem.Key.Item1,
        selectedPairItem.Key.Item2);
      if (radioButtonMea.Checked)
      {
        state.Settings.SelectedDataSource = DataSourceSettings.enDataSource.MultiwellMEA;
        Random rand = new Random();
        state.Settings.SerialNumber = rand.Next(10000, 99999).ToString(); // pick a 5 digit number
      }
      else
      {
        state.Settings.SelectedDataSource = DataSourceSettings.enDataSource.MultiwellSysavik;
        state.Settings.SerialNumber = "00001";
      }
      state.Settings.SignalExponent = -12;
      state.Settings.SetTick(100);
      state.Settings.SetConversionFactor(59604);

      item.Tag = state;
      item.Text = "SIM " + state.Settings.SerialNumber;
      item.ToolTipText = radioButtonMea.Checked
        ? $"SIM Multiwell-MEA (S/N {state.Settings.SerialNumber})"
        : $"SIM Incub8 (S/N {state.Settings.SerialNumber})";
      this.listViewHeadstages.Items.Add(item);

      this.Simulator.AddAvailableMultiwellHeadstage(state);
    }

    /// <summary>
    /// A 24-well stimulator gets three LEDs from the three combos. A 96-well stimulator gets one
    /// LED from the first combo. The tooltip lists each LED with led.ID + 1 and its wavelength, and
    /// the stimulator info becomes both the Tag and the object registered with the simulator.
    /// </summary>
    private void OnButtonAddNewLedClick(object sender, EventArgs e)
    {
      var item = new ListViewItem();
      item.ImageIndex = ledImageIndex;
      Random rand = new Random();
      InfoLedStimulator info = new InfoLedStimulator();
      info.SerialNumber = rand.Next(10000, 99999).ToString();
      if (radioButtonLed24.Checked)
      {
        info.Initialize24Well();
        info.Leds.Add(MakeLed(0, (KnownColor)comboBoxLed1.SelectedItem, true));
        info.Leds.Add(MakeLed(1, (KnownColor)comboBoxLed2.SelectedItem, true));
        info.Leds.Add(MakeLed(2, (KnownColor)comboBoxLed3.SelectedItem, true));
        item.Text = "SIM 24 Well (" + info.SerialNumber + ")";
        item.ToolTipText = $"MW24-opto-stim (S/N: {info.SerialNumber})";
        foreach (InfoLed led in info.Leds)
        {
          item.ToolTipText += $"{Environment.NewLine}    LED {led.ID + 1}: {led.Name} ({led.Wavelength} nm)";
        }
      }
      else
      {
        info.Initialize96Well1Leds();
        info.Leds.Add(MakeLed(0, (KnownColor)comboBoxLed1.SelectedItem, false));
        item.Text = "96 Well (" + info.SerialNumber + ")";
        item.ToolTipText = $"MW96-opto-stim (S/N: {info.SerialNumber}){Environment.NewLine}" +
                           $"    LED: {info.Leds[0].Name} ({info.Leds[0].Wavelength} nm)";
      }
      item.Tag = info;
      this.listViewLed.Items.Add(item);

      this.Simulator.AddAvailableLedStimulator(info);
    }

    /// <summary>
    /// The LED is named after the KnownColor so that Populate can parse the name back. Its RGB
    /// bytes come from the framework colour; for example, Red gives 255, 0, 0. In a 24-well
    /// stimulator, index 0 sits at Location(0, 1), 1 at (1, 2) and 2 at (1, 0), and any other index
    /// leaves Location unset. In a 96-well stimulator the LED is always at (0, 0).
    /// </summary>
    private InfoLed MakeLed(int index, KnownColor color, bool is24Well)
    {
      var led = new InfoLed(index);
      led.Name = color.ToString();
      Color tempColor = Color.FromKnownColor(color);
      led.Color[0] = tempColor.R;
      led.Color[1] = tempColor.G;
      led.Color[2] = tempColor.B;
      led.MaxContinuousCurrent = 50000000;
      led.MaxCurrent = 100000000;
      led.MaxDutyCycleForMaxCurrent = 10;
      led.Wavelength = 123;
      led.MaxDurationForMaxCurrent = 2;
      led.MinCurrent = 1000;
      if (is24Well)
      {
        switch (index)
        {
          case 0:
            led.Location = new DataStream.Location(0, 1);
            break;
          case 1:
            led.Location = new DataStream.Location(1, 2);
            break;
          case 2:
            led.Location = new DataStream.Location(1, 0);
            break;
          default:
            break;
        }
      }
      else // Assume in 96 Well
      {
        led.Location = new DataStream.Location(0, 0);
      }
      return led;
    }

    private void OnButtonAddNewRobotClick(object sender, EventArgs e)
    {
      var item = new ListViewItem();
      item.ImageIndex = liquidImageIndex;

      Random rand = new Random();
      var info = new RobotCommunicationInfo();
      info.Address = rand.Next(0, 256) + "." + rand.Next(0, 256) + "." + rand.Next(0, 256) + "." + rand.Next(0, 256);
      info.Port = 42;
      info.OpentronsApiVersion = new Version(this.textBoxOpentronsApi.Text);
      info.SerialNumber = string.Format("OT2CEP{0}{1:00}{2:00}{3}{4:00}", 
        rand.Next(2001, 2051), 
        rand.Next(1, 13), 
        rand.Next(1, 31), 
        new List<char>{ 'A', 'B', 'C', 'D' }[rand.Next(0, 4)], 
        rand.Next(1, 100));

      item.Text = info.Address;
      item.ToolTipText = $"MEA Xpress Liquid Handler ({info.Address})";
      item.Tag = info;

      // Pipettes are attached to the robot info before AddRobot, so the simulator already has both
      // mounts when it learns of the robot.
      InfoPipette pipetteLeft = InfoPipette.Create((InfoPipette.enPipetteModel)comboBoxLeftPipette.SelectedItem);
      pipetteLeft.Mount = InfoPipettor.enMount.Left;
      InfoPipette pipetteRight = InfoPipette.Create((InfoPipette.enPipetteModel)comboBoxRightPipette.SelectedItem);
      pipetteRight.Mount = InfoPipettor.enMount.Right;
      RobotSimulator.SetPipettes(info, pipetteLeft, pipetteRight);

      this.listViewRobots.Items.Add(item);

      // Tell the Simulator it is there
      this.RobotSimulator.AddRobot(info);

      // Simulated pick still triggers to connect to a valid API version only... otherwise it sits in the "found" status
      if (info.OpentronsApiVersion == InfoPipettor.ExpectedOpentronsApiVersion)
      {
        // Version's == operator compares component values, so the text typed in the box must give
        // exactly the expected version for a connection to start.
        this.RobotSimulator.ConnectToRobot(info);
      }
    }

    /// <summary>
    /// Reads radioButtonLed24 rather than radioButtonLed96; both radio buttons sit in one group, so
    /// either handler sets the same visibility.
    /// </summary>
    private void OnRadioButtonLed96CheckedChanged(object sender, EventArgs e)
    {
      labelLed2.Visible = radioButtonLed24.Checked;
      labelLed3.Visible = radioButtonLed24.Checked;
      comboBoxLed2.Visible = radioButtonLed24.Checked;
      comboBoxLed3.Visible = radioButtonLed24.Checked;
    }

    /// <summary>
    /// With no selection the settings are unlocked for adding. With a selection they are locked and
    /// filled from the item's stimulator info.
    /// </summary>
    private void OnListViewLedSelectedIndexChanged(object sender, EventArgs e)
    {
      if (listViewLed.SelectedIndices.Count == 0 || listViewLed.SelectedIndices[0] == -1)
      {
        PopulateEmptyLed();
      }
      else
      {
        Populate((InfoLedStimulator)listViewLed.SelectedItems[0].Tag);
      }
    }

    private void PopulateEmptyLed()
    {
      radioButtonLed24.Enabled = true;
      radioButtonLed96.Enabled = true;
      comboBoxLed1.Enabled = true;
      comboBoxLed2.Enabled = true;
      comboBoxLed3.Enabled = true;
      buttonAddNewLed.Enabled = true;

      buttonRemoveLed.Enabled = false;
    }
    /// <summary>
    /// Setting a radio button's Checked fires its CheckedChanged handler, which shows or hides LED
    /// rows 2 and 3 before the colours are selected. Enum.Parse relies on each LED name having been
    /// made from KnownColor.ToString in MakeLed. A 24-well stimulator needs at least three entries
    /// in Leds.
    /// </summary>
    private void Populate(InfoLedStimulator led)
    {
      radioButtonLed24.Enabled = false;
      radioButtonLed96.Enabled = false;
      comboBoxLed1.Enabled = false;
      comboBoxLed2.Enabled = false;
      comboBoxLed3.Enabled = false;
      buttonAddNewLed.Enabled = false;

      buttonRemoveLed.Enabled = true;

      if (led.StimulatorPlate.PlateLayout == InfoPlate.enPlateLayout.Plate_24W_Optostim)
      {
        radioButtonLed24.Checked = true;
        comboBoxLed1.SelectedItem = (KnownColor)Enum.Parse(typeof(KnownColor), led.Leds[0].Name);
        comboBoxLed2.SelectedItem = (KnownColor)Enum.Parse(typeof(KnownColor), led.Leds[1].Name);
        comboBoxLed3.SelectedItem = (KnownColor)Enum.Parse(typeof(KnownColor), led.Leds[2].Name);
      }
      else
      {
        radioButtonLed96.Checked = true;
        comboBoxLed1.SelectedItem = (KnownColor)Enum.Parse(typeof(KnownColor), led.Leds[0].Name);
      }
    }

    private void OnListViewHeadstagesSelectedIndexChanged(object sender, EventArgs e)
    {
      if (listViewHeadstages.SelectedIndices.Count == 0 || listViewHeadstages.SelectedIndices[0] == -1)
      {
        PopulateEmptyHeadStage();
      }
      else
      {
        Populate((FakeHeadstageState)listViewHeadstages.SelectedItems[0].Tag);
      }
    }

    private void PopulateEmptyHeadStage()
    {
      radioButtonMea.Enabled = true;
      radioButtonIncub8.Enabled = true;
      buttonAddNewHeadstage.Enabled = true;

      buttonRemoveHeadstage.Enabled = false;
    }

    private delegate void DelegatePopulateHeadstage(FakeHeadstageState headStage);
    /// <summary>
    /// BeginInvoke posts the call to the form's thread and returns without waiting, because clamp
    /// updates reach this method from simulator events. Setting checkBoxPlate.Checked can fire
    /// OnCheckBoxPlateCheckedChanged, which in turn calls the simulator.
    /// </summary>
    private void Populate(FakeHeadstageState headStage)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegatePopulateHeadstage(Populate), new object[] { headStage });
        return;
      }

      radioButtonMea.Enabled = false;
      radioButtonIncub8.Enabled = false;

      buttonAddNewHeadstage.Enabled = false;

      buttonRemoveHeadstage.Enabled = true;

      radioButtonMea.Checked = (headStage.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA);
      radioButtonIncub8.Checked = (headStage.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik);

      // Populate plate settings
      comboBoxPlateType.SelectedItem = headStage.Plate;
      checkBoxPlate.Checked = headStage.PlateInserted;
    }

    /// <summary>
    /// The headstage is unregistered from the simulator before its list item is removed. Both use
    /// the same Tag instance that was registered when the headstage was added.
    /// </summary>
    private void OnButtonRemoveHeadstageClick(object sender, EventArgs e)
    {
      if (listViewHeadstages.SelectedIndices.Count == 1 && listViewHeadstages.SelectedIndices[0] != -1)
      {
        FakeHeadstageState headstageState = (FakeHeadstageState)listViewHeadstages.SelectedItems[0].Tag;
        this.Simulator.RemoveAvailableMultiwellHeadstage(headstageState);

        listViewHeadstages.Items.Remove(listViewHeadstages.SelectedItems[0]);
      }
    }

    /// <summary>
    /// Same order as the headstage removal: first unregister the stimulator info from the
    /// simulator, then remove the list item.
    /// </summary>
    private void OnButtonRemoveLedClick(object sender, EventArgs e)
    {
      if (listViewLed.SelectedIndices.Count == 1 && listViewLed.SelectedIndices[0] != -1)
      {
        InfoLedStimulator ledStimulatorInfo = (InfoLedStimulator)listViewLed.SelectedItems[0].Tag;
        this.Simulator.RemoveAvailableLedStimulator(ledStimulatorInfo);

        listViewLed.Items.Remove(listViewLed.SelectedItems[0]);
      }
    }

    private delegate void DelegateXpressConnection(object sender, VelvaVia.VelvaVia.ConnectionStateEventArgs e);
    /// <summary>
    /// An item is matched when its Tag is the simulator's current stimulator info or data-source
    /// settings, and only that item's image changes. When all components are connected the image is
    /// base + 4; otherwise it is the base image. For example, an Incub8 gets 5 ("Incub8-en_32.png")
    /// or 1.
    /// </summary>
    private void OnXpressConnection(object sender, VelvaVia.VelvaVia.ConnectionStateEventArgs e)
    {
      if (this.InvokeRequired)
      {
        this.BeginInvoke(new DelegateXpressConnection(OnXpressConnection), new object[] { sender, e });
        return;
      }

      switch (e.ConnectionDevice)
      {
        case VelvaVia.VelvaVia.enDeviceType.MultiwellLedStim:
          foreach (ListViewItem ledItem in this.listViewLed.Items)
          {
            if (ledItem.Tag is InfoLedStimulator ledInfo && ledInfo == this.Simulator.LedStimulator.StimulatorInfo)
            {
              if (e.AllComponentsConnected)
                ledItem.ImageIndex = ledImageIndex + selectedOffset;
              else
                ledItem.ImageIndex = ledImageIndex;
            }
          }
          break;
        case VelvaVia.VelvaVia.enDeviceType.MultiwellSysavik:
          foreach (ListViewItem dsItem in this.listViewHeadstages.Items)
          {
            if (dsItem.Tag is FakeHeadstageState headInfo && headInfo.Settings == this.Simulator.DataSource.Settings)
            {
              if (e.AllComponentsConnected)
                dsItem.ImageIndex = sysavikImageIndex + selectedOffset;
              else
                dsItem.ImageIndex = sysavikImageIndex;
            }
          }
          break;
        case VelvaVia.VelvaVia.enDeviceType.MultiwellMEA:
          foreach (ListViewItem plateHItem in this.listViewHeadstages.Items)
          {
            if (plateHItem.Tag is FakeHeadstageState headInfo && headInfo.Settings == this.Simulator.DataSource.Settings)
            {
              if (e.AllComponentsConnected)
                plateHItem.ImageIndex = headstageImageIndex + selectedOffset;
              else
                plateHItem.ImageIndex = headstageImageIndex;
            }
          }
          break;
        default:
          break;
      }
    }

    private void OnXpressClampState(object sender, VelvaVia.PlateHandler.ClampStateEventArgs e)
    {
      // Clamp Closed counts as plate inserted, and any other clamp state counts as ejected.
      UpdateHeadstageForClampState(e.ClampState == VelvaVia.PlateHandler.enClampState.Closed);
    }

    private delegate void DelegateUpdateHeadstage(bool inserted);
    /// <summary>
    /// Updates only the selected headstage, and only if it is the simulator's current data source;
    /// otherwise a clamp event is ignored. After the flag is stored, Populate refreshes the
    /// controls from it.
    /// </summary>
    private void UpdateHeadstageForClampState(bool inserted)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUpdateHeadstage(UpdateHeadstageForClampState), new object[] { inserted });
        return;
      }
      if (listViewHeadstages.SelectedIndices.Count == 1 && listViewHeadstages.SelectedIndices[0] != -1)
      {
        var selectedTag = listViewHeadstages.SelectedItems[0].Tag as FakeHeadstageState;
        if (selectedTag != null && selectedTag.Settings == Simulator.DataSource.Settings)
        {
          selectedTag.PlateInserted = inserted;
          Populate(selectedTag);
        }
      }
    }

    /// <summary>
    /// Robot events may arrive off the UI thread, so the work is forwarded to ShowRobotConnected,
    /// which marshals the call itself.
    /// </summary>
    private void OnRobotConnected(object sender, RobotDiscoveredEventArgs e)
    {
      ShowRobotConnected(e.Info);
    }

    private delegate void DelegateShowRobotConnected(RobotCommunicationInfo info);
    private void ShowRobotConnected(RobotCommunicationInfo info)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowRobotConnected(ShowRobotConnected), new object[] { info });
        return;
      }

      foreach (ListViewItem robotItem in listViewRobots.Items)
      {
        if (robotItem.Tag is RobotCommunicationInfo tag)
        {
          // The robot named in the event gets image 7. Every other robot item gets image 3.
          robotItem.ImageIndex = tag == info
            ? liquidImageIndex + selectedOffset // 7
            : liquidImageIndex; // 3
        }
      }
    }
  }
}
