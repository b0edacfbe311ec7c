/*
 * Shows and edits the data source settings: sampling rate, the cutoff and order of the low- and
 * high-pass filters, the wake-up mode check box and the plate movement offset. Initialize fills
 * the combo boxes from fixed lists and, when a headstage is linked, selects the current values
 * from the DataSourceSettings object. While it runs, initInProgress keeps the change handlers from
 * reporting anything. After that, user changes update lpFilter or hpFilter and raise
 * EvtFilterChanged, while the buttons and the check box raise their own events. ReadOut writes the
 * sampling rate and offset back into the same settings object, so Initialize must run before
 * ReadOut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.GUI.Utils;
using GalmeNex;

using static GalmeNex.DataSourceSettings;
using static GalmeNex.FilterSummary;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public partial class DataSourceConfigDlg : UserControl
    {
        /// <summary>
        /// Set by Initialize. Populate and the filter setters read from it, and ReadOut writes to
        /// it.
        /// </summary>
        private DataSourceSettings externalSettings;
        /// <summary>
        /// True only while Initialize runs. The order, frequency and check box handlers return
        /// early while it is set; the Make Permanent buttons do not check it.
        /// </summary>
        private bool initInProgress;
        /// <summary>
        /// Sampling rates in Hz that passed the MinimumTick check, in ascending order.
        /// </summary>
        private readonly List<int> possibleSamplingFrequencies = new List<int>();
        /// <summary>
        /// Holds the same items in the same order as cbLPFreq, so an index found here is also the
        /// combo box index.
        /// </summary>
        private readonly List<FilterSummary> lpFilterCutoffs = new List<FilterSummary>();
        private readonly List<FilterSummary> hpFilterCutoffs = new List<FilterSummary>();
        /// <summary>
        /// Replaced from the settings in SetHpFilterComboBox. The handlers change its Order and
        /// FrequencymHz, and it is sent with EvtFilterChanged.
        /// </summary>
        private FilterSummary hpFilter = new FilterSummary();
        private FilterSummary lpFilter = new FilterSummary();

        public event EventHandler<FilterChangedEventArgs> EvtFilterChanged;
        public event EventHandler<FilterPermanentEventArgs> EvtMakeFilterPermanent;
        /// <summary>
        /// The argument is the inverse of the wake-up check box state.
        /// </summary>
        public event EventHandler<bool> EvtMakePowerStateAtStartupPermanent;

        private delegate void DelegateInitialize(DataSourceSettings set, bool headstageLinked,
            bool powerStateAtStartup);
        /// <summary>
        /// Build
        /// </summary>
        public DataSourceConfigDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize 
        /// </summary>
        public void Initialize(DataSourceSettings set, bool headstageLinked, bool powerStateAtStartup)
        {
            // Initialize may be called from a non-UI thread. Invoke reruns it synchronously on the
            // UI thread, and the return stops the body from also running on the calling thread.
            if (InvokeRequired)
            {
                Invoke(new DelegateInitialize(Initialize), set, headstageLinked, powerStateAtStartup);
                return;
            }

            // We must avoid filter change (read in combobox) events passing to SettingsController, when configuration is read from DAQSystem (i.e. initialization)
            initInProgress = true;

            // Must be set before the list setup, because AddSamplingFrequency reads MinimumTick
            // from it.
            externalSettings = set;

            InitializeSamplingFrequencies(headstageLinked);
            
            InitializeLowPassFilter(headstageLinked);
            InitializeHighPassFilter(headstageLinked);

            if (headstageLinked)
            {
                // With no headstage linked, each combo box already has "unknown" selected, so
                // there is nothing to populate.
                Populate(powerStateAtStartup);
            }

            initInProgress = false;
        }

        #region Initialization
        private void InitializeSamplingFrequencies(bool headstageLinked)
        {
            possibleSamplingFrequencies.Clear();
            // Clearing the items makes repeated Initialize calls replace the designer list instead
            // of adding to it.
            cbSamplingRate.Items.Clear();

            if (headstageLinked)
            {
                int[] frequenciesTmp = { 1000, 5000, 10000, 20000, 25000, 40000, 50000 };

                foreach (var fs in frequenciesTmp)
                {
                    AddSamplingFrequency(fs);
                }

                // Items are stored as strings, so Populate can match them with FindStringExact and
                // ReadOut can parse the selected text.
                foreach (var fs in possibleSamplingFrequencies)
                {
                    cbSamplingRate.Items.Add(fs.ToString());
                }
            }
            else
            {
                cbSamplingRate.Items.Add("unknown");
                cbSamplingRate.SelectedIndex = 0;
            }
        }

        private void AddSamplingFrequency(int fs)
        {
            // 1000000 / fs is the sample period in the unit of Tick, using integer division. For
            // example, if MinimumTick is 30, 25000 Hz (period 40) is kept, but 40000 Hz (period
            // 25) and 50000 Hz (period 20) are dropped.
            if (externalSettings.MinimumTick <= 1000000 / fs)
            {
                possibleSamplingFrequencies.Add(fs);
            }
        }

        private void InitializeLowPassFilter(bool headstageLinked)
        {
            lpFilterCutoffs.Clear();
            cbLPFreq.Items.Clear();
            cbLPOrder.Items.Clear();

            if (headstageLinked)
            {
                // Cutoffs are written as Hz × 1000 and listed in ascending order. Their order must
                // match the combo box items.
                lpFilterCutoffs.Add(new FilterSummary(500*1000));
                lpFilterCutoffs.Add(new FilterSummary(1000*1000));
                lpFilterCutoffs.Add(new FilterSummary(2000*1000));
                lpFilterCutoffs.Add(new FilterSummary(3500*1000));
                lpFilterCutoffs.Add(new FilterSummary(5000*1000));
                lpFilterCutoffs.Add(new FilterSummary(7000*1000));
                lpFilterCutoffs.Add(new FilterSummary(10000*1000));

                foreach (var f in lpFilterCutoffs)
                {
                    // The items are the FilterSummary objects themselves, so the frequency handler
                    // can cast SelectedItem back to FilterSummary. The displayed text comes from
                    // their ToString.
                    cbLPFreq.Items.Add( f );
                }

                // Item index + 1 is the filter order, both in the handlers and in
                // SetLpFilterComboBox.
                cbLPOrder.Items.Add("1. order");
                cbLPOrder.Items.Add("2. order");
                cbLPOrder.Items.Add("3. order");
                cbLPOrder.Items.Add("4. order");
            }
            else
            {
                // A string item is selected here. The frequency handler would cast it to
                // FilterSummary, but initInProgress stops that handler while it is set.
                cbLPFreq.Items.Add("unknown");
                cbLPFreq.SelectedIndex = 0;

                cbLPOrder.Items.Add("unknown");
                cbLPOrder.SelectedIndex = 0;
            }
        }

        private void InitializeHighPassFilter(bool headstageLinked)
        {
            hpFilterCutoffs.Clear();
            cbHPFreq.Items.Clear();
            cbHPOrder.Items.Clear();

            if (headstageLinked)
            {
                // The high-pass list starts at 0 and has 13 entries, in the same order as
                // cbHPFreq.
                hpFilterCutoffs.Add(new FilterSummary(0));
                hpFilterCutoffs.Add(new FilterSummary(100));
                hpFilterCutoffs.Add(new FilterSummary(200));
                hpFilterCutoffs.Add(new FilterSummary(300));
                hpFilterCutoffs.Add(new FilterSummary(400));
                hpFilterCutoffs.Add(new FilterSummary(500));
                hpFilterCutoffs.Add(new FilterSummary(1000));
                hpFilterCutoffs.Add(new FilterSummary(10000));
                hpFilterCutoffs.Add(new FilterSummary(100000));
                hpFilterCutoffs.Add(new FilterSummary(300000));
                hpFilterCutoffs.Add(new FilterSummary(500000));
                hpFilterCutoffs.Add(new FilterSummary(750000));
                hpFilterCutoffs.Add(new FilterSummary(1000000));

                foreach (var f in hpFilterCutoffs)
                {
                    cbHPFreq.Items.Add( f );
                }

                // The high-pass filter offers only orders 1 and 2.
                cbHPOrder.Items.Add("1. order");
                cbHPOrder.Items.Add("2. order");
            }
            else
            {
                cbHPFreq.Items.Add("unknown");
                cbHPFreq.SelectedIndex = 0;

                cbHPOrder.Items.Add("unknown");
                cbHPOrder.SelectedIndex = 0;
            }
        }
        #endregion

        /// <summary>
        /// The Make Permanent buttons follow samplingRateEnabled, not filterEnabled. The wake-up
        /// check box follows filterEnabled.
        /// </summary>
        public void EnableControls(bool samplingRateEnabled, bool filterEnabled)
        {
            if (InvokeRequired)
            {
                // Marshals the call to the UI thread in the same way as Initialize.
                Invoke(new DelegateEnableControls(EnableControls), samplingRateEnabled, filterEnabled);
                return;
            }
            cbSamplingRate.Enabled = samplingRateEnabled;
            cbWakeUpModeEnabled.Enabled = filterEnabled;
            cbHPFreq.Enabled = filterEnabled;
            cbHPOrder.Enabled = filterEnabled;
            cbLPFreq.Enabled = filterEnabled;
            cbLPOrder.Enabled = filterEnabled;
            LPPermanent.Enabled = samplingRateEnabled;
            HPPermanent.Enabled = samplingRateEnabled;
        }

        private delegate void DelegateEnableControls(bool samplingRateEnabled, bool filterEnabled);

        /// <summary>
        /// Populate
        /// Called by Initialize
        /// </summary>
        private void Populate(bool powerStateAtStartup)
        {
            // Converts Tick back to Hz, for example Tick 40 → 25000. If that text is not in the
            // list, the current selection is left unchanged.
            int samplingRate = (int)(1000000 / externalSettings.Tick);
            int index = cbSamplingRate.FindStringExact(samplingRate.ToString());

            if (index >= 0)
            {
                cbSamplingRate.SelectedIndex = index;
            }

            // Each filter is read in its own try block, so a failure on the low-pass side is
            // reported in a message box and the high-pass and remaining settings are still
            // applied.
            try
            {
                SetLpFilterComboBox();
            }
            catch(Exception e)
            {
                MessageBox.Show("Unknown low-pass filter!" + Environment.NewLine + Environment.NewLine + e.Message,
                    "Error Reading Filter", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            try
            {
                SetHpFilterComboBox();
            }
            catch (Exception e)
            {
                MessageBox.Show("Unknown high-pass filter!" + Environment.NewLine + Environment.NewLine + e.Message,
                    "Error Reading Filter", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Power state at startup (only relevant for Plates, hide hint otherwise)
            cbWakeUpModeEnabled.Visible = (externalSettings.SelectedDataSource == enDataSource.MultiwellSysavik);
            // The box shows the inverse of powerStateAtStartup. Setting Checked raises
            // CheckedChanged, but initInProgress blocks it.
            cbWakeUpModeEnabled.Checked = !powerStateAtStartup;

            // Plate movement offset
            // Only for MEA2100-Plates
            groupBoxPlateOffset.Visible = (externalSettings.SelectedDataSource == enDataSource.MultiwellMEA);
            nudMovementOffset.SafeSetValue(externalSettings.PlateMovementOffset);
        }

        private void SetLpFilterComboBox()
        {
            // With no electrode stream entities, lpFilter and the combo box selections stay as
            // they were.
            if (externalSettings.OutputStreamElectrodeData.Entities.GetItems().Count > 0)
            {
                lpFilter = externalSettings.LowPassFilter;
                // A cutoff not in the list leaves cbLPFreq unselected. A stored cutoff of
                // 2000*1000 selects index 2.
                if (lpFilterCutoffs.Any(x => x.FrequencymHz == lpFilter.FrequencymHz))
                {
                    // Match
                    cbLPFreq.SelectedIndex = lpFilterCutoffs.
                    FindIndex(x => x.FrequencymHz == lpFilter.FrequencymHz);
                }

                // Orders 1–4 map to indices 0–3. A value of 0 or above the item count leaves the
                // selection unchanged.
                if (lpFilter.Order > 0 && lpFilter.Order <= cbLPOrder.Items.Count)
                {
                    cbLPOrder.SelectedIndex = lpFilter.Order - 1;
                }
            }
        }

        private void SetHpFilterComboBox()
        {
            // Uses the same matching rules as SetLpFilterComboBox, applied to the high-pass list
            // and order box.
            if (externalSettings.OutputStreamElectrodeData.Entities.GetItems().Count > 0)
            {
                hpFilter = externalSettings.HighPassFilter;
                if (hpFilterCutoffs.Any(x => x.FrequencymHz == hpFilter.FrequencymHz))
                {
                    // Match
                    cbHPFreq.SelectedIndex = hpFilterCutoffs.
                    FindIndex(x => x.FrequencymHz == hpFilter.FrequencymHz);
                }

                if (hpFilter.Order > 0 && hpFilter.Order <= cbHPOrder.Items.Count)
                {
                    cbHPOrder.SelectedIndex = hpFilter.Order - 1;
                }
            }
        }

        public void ReadOut()
        {
            string samplingRateText = cbSamplingRate.Text;
            // A disabled or empty sampling rate box leaves the tick unchanged. Otherwise 25000
            // becomes tick 1000000 / 25000 = 40.
            if (samplingRateText.Length > 0 && cbSamplingRate.Enabled)
            {
                externalSettings.SetTick(1000000 / Int64.Parse(samplingRateText));
            }
            // Written every time, even when the plate offset group is hidden. The cast drops any
            // fractional part.
            externalSettings.PlateMovementOffset = (long)nudMovementOffset.Value;
        }

        #region Event Handlers
        /// <summary>
        /// OnCbHpOrderSelectedIndexChanged
        /// </summary>
        private void OnCbHpOrderSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            // Index 0 maps to order 1, so the value always matches the item text.
            hpFilter.Order = cbHPOrder.SelectedIndex + 1;
            SignalFilterChanged();
        }

        private void OnCbLpOrderSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            lpFilter.Order = cbLPOrder.SelectedIndex + 1;
            SignalFilterChanged();
        }

        private void OnCbHpFreqSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            var filterSummary = (FilterSummary)cbHPFreq.SelectedItem;
            // Copies only the frequency, so the order chosen earlier is kept.
            hpFilter.FrequencymHz = filterSummary.FrequencymHz;
            SignalFilterChanged();
        }

        private void OnCbLpFreqSelectedIndexChanged(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            var filterSummary = (FilterSummary)cbLPFreq.SelectedItem;
            lpFilter.FrequencymHz = filterSummary.FrequencymHz;
            SignalFilterChanged();
        }

        private void SignalFilterChanged()
        {
            // Sends the same lpFilter and hpFilter instances every time, not snapshots.
            EvtFilterChanged?.Invoke(this, new FilterChangedEventArgs(lpFilter, hpFilter));
        }

        private void OnHpPermanentClick(object sender, EventArgs e)
        {
            SignalFilterPermanent(enFilterBand.Highpass);
        }

        private void OnLpPermanentClick(object sender, EventArgs e)
        {
            SignalFilterPermanent(enFilterBand.Lowpass);
        }

        private void SignalFilterPermanent(enFilterBand band)
        {
            // The event is raised synchronously, so the wait cursor stays on until every
            // subscriber returns.
            Cursor.Current = Cursors.WaitCursor;

            EvtMakeFilterPermanent?.Invoke(this, new FilterPermanentEventArgs(band));

            Cursor.Current = Cursors.Default;
        }

        private void OnCheckBoxPowerStateAtStartup(object sender, EventArgs e)
        {
            if (initInProgress)
            {
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            // Inverts the box again, so subscribers get the power state at startup: checked means
            // false.
            EvtMakePowerStateAtStartupPermanent?.Invoke(this, !cbWakeUpModeEnabled.Checked);

            Cursor.Current = Cursors.Default;
        }
        #endregion Event Handlers

        #region Event Handler Classes
        /// <summary>
        /// Carries both filters together, even when only one of them changed.
        /// </summary>
        public class FilterChangedEventArgs : EventArgs
        {
            public FilterChangedEventArgs(FilterSummary lowpass, FilterSummary highpass)
            {
                Lowpass = lowpass;
                Highpass = highpass;
            }

            public FilterSummary Lowpass { get; }
            public FilterSummary Highpass { get; }
        }

        public class FilterPermanentEventArgs : EventArgs
        {
            public FilterPermanentEventArgs(enFilterBand filterBand)
            {
                FilterBand = filterBand;
            }

            public enFilterBand FilterBand { get; }
        }
        #endregion Event Handler Classes
    }
}
