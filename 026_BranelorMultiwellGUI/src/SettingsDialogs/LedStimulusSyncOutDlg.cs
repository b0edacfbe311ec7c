using Branelor.Tools;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
	public partial class LedStimulusSyncOutDlg : UserControl
	{
		#region Data members

		/// <summary>
		/// Maps LED ID to a zero-based Dig-In index from 0 to 15.
		/// </summary>
		private Dictionary<int, int> assignment;
		private Dictionary<int, DigInItem> digitalPorts = new Dictionary<int, DigInItem>();
		private InfoLedStimulator stimulator;

		#endregion


		#region Delegates

		private delegate void DelegateEnable(bool enable);
		private delegate void DelegateSetAutoDetectResult(ResultTuple result);

		#endregion


		#region Events

		public event EventHandler EvtAutoDetectRequested;

		#endregion


		#region Ctor

		public LedStimulusSyncOutDlg()
		{
			InitializeComponent();

			// All four combo boxes share the same 16 item instances, so setting SelectedItem from
			// digitalPorts matches by reference.
			for (int i = 0; i < 16; i++)
			{
				var item = new DigInItem(i);
				digitalPorts.Add(i, item);
				comboBoxSingleSync.Items.Add(item);
				comboBoxMultiSync0.Items.Add(item);
				comboBoxMultiSync1.Items.Add(item);
				comboBoxMultiSync2.Items.Add(item);
			}
		}

		#endregion


		#region Methods

		public void Initialize(Dictionary<int, int> syncOutToDigInAssignment, InfoLedStimulator stimulatorInfo)
		{
			// The dictionary is kept by reference, so edits made here show up in the caller's map
			// without any return value.
			assignment = syncOutToDigInAssignment;
			stimulator = stimulatorInfo;

			if (stimulator.Leds.Count == 1) // single-color stimulator
			{
				panelSingleSync.Visible = true;
				panelMultiSync.Visible = false;

				PopulateSingleSync();
			}
			else // multi-color stimulator
			{
				panelSingleSync.Visible = false;
				panelMultiSync.Visible = true;

				PopulateHeader(groupBoxMultiSync0, 0);
				PopulateHeader(groupBoxMultiSync1, 1);
				PopulateHeader(groupBoxMultiSync2, 2);

				PopulateMultiSync(comboBoxMultiSync0, 0); // LED 0 is connected to port 0
				PopulateMultiSync(comboBoxMultiSync1, 1); // LED 1 is connected to port 1
				PopulateMultiSync(comboBoxMultiSync2, 2); // LED 2 is connected to port 2
			}
		}


		private void PopulateHeader(GroupBox box, int index)
		{
			var led = stimulator.GetLedInfo(index);
			if (led != null)
			{
				box.Text = $"Sync Out {index + 1} ({led.Name}, {led.Wavelength} nm)";
			}
		}


		private void PopulateSingleSync()
		{
			if (assignment.Count > 0)
			{
				// we don't need to iterate all values since we only support two sync connection configurations:
				// a) each sync out port of the LED stimulator is connected to exactly one port on the IFB, or
				// b) all sync out ports of the LED stimulator are connected to a single port of the IFB

				int index = assignment.Values.First();
				// Only the first value is read, since with one LED every sync out maps to the same
				// input. An index outside 0..15 falls back to Dig-In 1.
				comboBoxSingleSync.SelectedItem = digitalPorts.ContainsKey(index) ? digitalPorts[index] : digitalPorts[0];
			}
		}


		private void PopulateMultiSync(ComboBox cb, int index)
		{
			var led = stimulator.GetLedInfo(index);
			// Only LEDs that already have a key in the assignment are shown; this dialog never
			// adds keys.
			if (led != null && assignment.ContainsKey(led.ID))
			{
				int digInIndex = assignment[led.ID];
				// A stored input outside 0..15 falls back to the input with the same number as the
				// LED slot.
				cb.SelectedItem = digitalPorts.ContainsKey(digInIndex) ? digitalPorts[digInIndex] : digitalPorts[index];
			}
		}


		private void OnButtonAutoDetectClick(object sender, EventArgs e)
		{
			// The buttons stay disabled until SetAutoDetectResult runs, which blocks repeated
			// requests while detection is running.
			EnableAutoSync(false);

			EvtAutoDetectRequested?.Invoke(this, EventArgs.Empty);
		}


		public void ReadOut()
		{
			if (stimulator.SyncChannels == InfoLedStimulator.enSyncChannels.Single) // Single: all Sync Out ports are in use and clones of each other
			{
				var item = comboBoxSingleSync.SelectedItem as DigInItem;
				if (item != null)
				{
					// Keys are copied with ToList because assigning through the indexer while
					// enumerating the live key collection would throw.
					foreach (var key in assignment.Keys.ToList())
					{
						assignment[key] = item.Index;
					}
				}
			}
			else // SYNC_OUT_DEDICATED: only the first n Sync Out ports are in use for n LEDs
			{
				ReadOutLed(comboBoxMultiSync0, 0); // LED 0 is connected to port 0
				ReadOutLed(comboBoxMultiSync1, 1); // LED 1 is connected to port 1
				ReadOutLed(comboBoxMultiSync2, 2); // LED 2 is connected to port 2
			}
		}


		private void ReadOutLed(ComboBox cb, int index)
		{
			var led = stimulator.GetLedInfo(index);
			if (led != null && assignment.ContainsKey(led.ID))
			{
				var item = cb.SelectedItem as DigInItem;
				if (item != null)
				{
					assignment[led.ID] = item.Index;
				}
			}
		}

		public void SetAutoDetectResult(ResultTuple result)
		{
			if (InvokeRequired)
			{
				// BeginInvoke queues this call on the UI thread and returns at once, so the
				// detection thread is never blocked waiting for the form to redraw.
				BeginInvoke(new DelegateSetAutoDetectResult(SetAutoDetectResult), result);
				return;
			}

			panelAutoDetectResult.Visible = true;

			if (result.IsOK())
			{
				// Only on success is the assignment expected to hold detected values, so the combo
				// boxes are refreshed from it again.
				if (stimulator.Leds.Count == 1)
				{
					PopulateSingleSync();
				}
				else
				{
					PopulateMultiSync(comboBoxMultiSync0, 0);
					PopulateMultiSync(comboBoxMultiSync1, 1);
					PopulateMultiSync(comboBoxMultiSync2, 2);
				}

				labelAutoResult.Text = "Success!";
				labelAutoResult.ForeColor = Color.LimeGreen;
			}
			else
			{
				labelAutoResult.Text = "Failure! " + result.Message;
				labelAutoResult.Text += Environment.NewLine;
				labelAutoResult.Text += Environment.NewLine;
				labelAutoResult.Text += "Please make sure that all Sync Out ports on the LED stimulator are connected to Dig-In ports on the IFB.";
				labelAutoResult.ForeColor = Color.Red;
			}


			// The buttons stay disabled for one second after a result on a worker thread, and
			// EnableAutoSync marshals back to the UI thread by itself.
			Task.Run(() =>
			{
				// small delay to avoid GUI flooding
				Thread.Sleep(1000);

				EnableAutoSync(true);
			});
		}


		public void EnableAutoSync(bool enable)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateEnable(EnableAutoSync), enable);
				return;
			}

			buttonMultiSyncAuto.Enabled = enable;
			buttonSingleSyncAuto.Enabled = enable;
		}


		private void OnComboBoxSingleSyncSelectedIndexChanged(object sender, EventArgs e)
		{
			// This handler also runs when a selection is made from code, so filling the combo box
			// writes straight back into the assignment.
			if (stimulator.SyncChannels == InfoLedStimulator.enSyncChannels.Single) // Single: all Sync Out ports are in use and clones of each other
			{
				ReadOutLed(comboBoxSingleSync, 0);
			}
		}

		private void OnComboBoxMultiSync0SelectedIndexChanged(object sender, EventArgs e)
		{
			ReadOutLed(comboBoxMultiSync0, 0); // LED 0 is connected to port 0
		}


		private void OnComboBoxMultiSync1SelectedIndexChanged(object sender, EventArgs e)
		{
			ReadOutLed(comboBoxMultiSync1, 1); // LED 1 is connected to port 1
		}


		private void OnComboBoxMultiSync2SelectedIndexChanged(object sender, EventArgs e)
		{
			ReadOutLed(comboBoxMultiSync2, 2); // LED 2 is connected to port 2
		}


		public void EnableControls(bool enable)
		{
			comboBoxMultiSync0.Enabled = enable;
			comboBoxMultiSync1.Enabled = enable;
			comboBoxMultiSync2.Enabled = enable;
			comboBoxSingleSync.Enabled = enable;
			buttonMultiSyncAuto.Enabled = enable;
			buttonSingleSyncAuto.Enabled = enable;
		}

		#endregion
	}
}
