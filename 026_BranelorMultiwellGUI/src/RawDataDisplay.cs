/*
 * Wraps a continuous trace-and-chart control. It feeds the control raw data packets, rebuilds its
 * channel layout for the selected well whenever the settings change, and manages the marker
 * entities for stimulation, LED stimulation and network bursts. The constructor links the settings
 * object to the control's settings and subscribes to settings events. Those events either reset
 * the layout or copy the tick, conversion factor and unit exponent from the first analog channel.
 * DoWork and ResetDisplay both lock settingsLock, so rendering packets and rebuilding the layout
 * never overlap. The last packet end time from DoWork becomes the x-axis start after a reset.
 */
using Branelor.DataStream;
using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Displays;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Branelor.Multiwell.GUI
{
    public class RawDataDisplay : BaseDisplay<int>
    {
        /// <summary>
        /// End timestamp (To) of the most recently rendered packet, starting at 0; ResetDisplay
        /// uses it as the x-axis minimum so a rebuilt layout starts where the data stream currently
        /// is.
        /// </summary>
        private long lastTimeStamp = 0;

        private MeaTraceAndTChartContinuous display;
        /// <summary>
        /// Routed through the GetDisplay/SetDisplay overrides so the base class and this class
        /// share one control; SetDisplay throws InvalidCastException if given a control that is not
        /// a MeaTraceAndTChartContinuous.
        /// </summary>
        public MeaTraceAndTChartContinuous Display
        {
            get { return (MeaTraceAndTChartContinuous)GetDisplay(); }
            private set { SetDisplay(value); }
        }
        protected override MeaTraceAndTChart.MeaTraceAndTChart GetDisplay()
        {
            return display;
        }
        protected override void SetDisplay(MeaTraceAndTChart.MeaTraceAndTChart d)
        {
            display = (MeaTraceAndTChartContinuous)d;
        }

        private RawDataDisplaySettings settings;
        /// <summary>
        /// Same pattern as Display: the typed property and the base-class accessors read and write
        /// the single settings field, and the setter's cast rejects other settings types.
        /// </summary>
        public RawDataDisplaySettings Settings
        {
            get { return (RawDataDisplaySettings)GetSettings(); }
            protected set { SetSettings(value); }
        }
        protected override BaseDisplaySettings GetSettings()
        {
            return settings;
        }
        protected override void SetSettings(BaseDisplaySettings s)
        {
            settings = (RawDataDisplaySettings)s;
        }

        public RawDataDisplay(int id, string name, bool asynchron):
            base(id, name, asynchron)
        {            
            // The control must exist before the settings are created, because the settings are
            // linked to Display.Settings below and the stimulation marker entity is registered on
            // the control.
            Display = new MeaTraceAndTChartContinuous();
            Display.MultipleSelection = false;
            Display.EvtLayoutChanged += OnSettingChanged;
            (Display as System.Windows.Forms.Control).Name = name;

            Settings = new RawDataDisplaySettings();
            Settings.EvtAnalogEntities += OnInputStreamModified;
            Settings.EvtEventEntities += OnEventStreamModified;
            Settings.EvtTimeStampEntities += OnTimeStampStreamModified;
            Settings.EvtWellIDChanged += OnSettingChanged;
            Settings.EvtPlate += OnSettingChanged;
            Settings.EvtReset += OnSettingChanged;
            // Links the settings object to the control's own settings instance rather than to a
            // separate configuration.
            Settings.DisplaySettings = Display.Settings;

            // Registers the stimulation marker under id int.MaxValue, the id that
            // AddStimulationMarker adds to and ResetDisplay assigns channels to.
            AddStimulationMarkerEntity(new BaseDisplaySettings.EventMarkerSettings(
                int.MaxValue,
                TChart.FastLine.MarkerTool.enPointerStyle.Bomb,
                new Size(5, 5),
                TChart.FastLine.MarkerTool.enMarkerPos.Position0,
                Colors.ControlIconOrange
                )
            );
        }

        public override void Initialize()
        {
        }

        public void Finish()
        {
            // Finishes the base display first, then the chart control.
            base.Finish();
            Display.Finish();
        }

        /// <summary>
        /// Each packet goes to the control in key enumeration order. lastTimeStamp ends as the To
        /// value of the last packet enumerated, and an empty dictionary leaves it unchanged.
        /// </summary>
        public override void DoWork(Dictionary<int, RawDataPacket<int>> packets)
        {
            lock (settingsLock)
            {
                foreach (int streamKey in packets.Keys)
                {
                    Display.Work(packets[streamKey]);
                    lastTimeStamp = packets[streamKey].To;
                }
            }
        }

        private void OnInputStreamModified(object sender, BaseDisplaySettings.StreamEventArgs e)
        {
            // With no analog channels nothing changes. Otherwise only the first ID returned by
            // GetIDs is read, and its tick, conversion factor and unit exponent are applied to the
            // whole control; each one is set only when it differs from the current value.
            if (Settings.InputAnalogStream.Entities.Count > 0)
            {
                List<int> keys = Settings.InputAnalogStream.Entities.GetIDs();
                InfoChannel firstChannel = Settings.InputAnalogStream.Entities.GetItem(keys[0]);

                if (Display.Tick != firstChannel.Tick)
                {
                    Display.SetTick(firstChannel.Tick);
                }

                if (Display.ConversionFactor != firstChannel.ConversionFactor)
                {
                    Display.SetConversionFactor(firstChannel.ConversionFactor);
                }

                if (Display.Settings.SettingsMeaTrace.SignalExponent != firstChannel.Unit.Exponent)
                {
                    Display.SetSignalExponent(firstChannel.Unit.Exponent);
                }
            }
        }
        /// <summary>
        /// Three overloads cover the different event argument types raised by the control and the
        /// settings; every one triggers a full layout reset.
        /// </summary>
        private void OnSettingChanged(object sender, BaseDisplaySettings.ResetEventArgs e) { ResetDisplay(); }
        private void OnSettingChanged(object sender, EventArgs e) { ResetDisplay(); }
        private void OnSettingChanged(object sender, RawDataDisplaySettings.ResetEventArgs e) { ResetDisplay(); }
        public void ResetDisplay()
        {
            lock (settingsLock)
            {
                // If the selected well is not on the plate, the whole reset is skipped and the
                // current layout stays.
                if (Settings.Plate.Wells.ContainsKey(Settings.WellID))
                {
                    // Two maps are built: channel ID to electrode ID for the stream mapping, and
                    // electrode ID to its grid and position settings; a repeated channel or
                    // electrode ID would make Dictionary.Add throw.
                    Dictionary<int, int> idIDChannelStream = new Dictionary<int, int>();
                    Dictionary<int, ChannelSettings> setups = new Dictionary<int, ChannelSettings>();
                    foreach (InfoElectrode electrode in Settings.Plate.Wells[Settings.WellID].RecordingElectrodes)
                    {
                        idIDChannelStream.Add(electrode.ChannelID, electrode.ID);
                        // The label uses 1-based grid coordinates, e.g. GridLocation (0,2) becomes
                        // "(1,3)"; Z is always 0.
                        ChannelSettings channelSettings = new ChannelSettings()
                        {
                            DisplayGridColumn = electrode.GridLocation.X,
                            DisplayGridRow = electrode.GridLocation.Y,
                            ElectrodeX = electrode.Location.X,
                            ElectrodeY = electrode.Location.Y,
                            ElectrodeZ = 0,
                            ID = electrode.ID,
                            Name = "(" + (electrode.GridLocation.X + 1) + "," + (electrode.GridLocation.Y + 1) + ")"
                        };
                        // Labels are set only for channels present in the analog stream that have
                        // no label yet, so existing labels are kept.
                        if (Settings.InputAnalogStream.Entities.Contains(electrode.ChannelID)
                            && !Display.ChannelLabels.ContainsKey(electrode.ChannelID))
                        {
                            SetChannelLabelAsMEAChannelName(electrode.ChannelID);
                        }
                        setups.Add(electrode.ID, channelSettings);
                    }
                    // Notify is off during the assignment so setting LayoutSettings raises no
                    // change notification; the layout is then applied explicitly by the calls
                    // below.
                    Display.Settings.Notify = false;
                    Display.Settings.LayoutSettings = setups;
                    Display.Settings.Notify = true;

                    Display.ResetDisplayLayout();
                    Display.SetDisplayLayout(idIDChannelStream);
                    // Starts the x-axis at the last rendered timestamp instead of 0.
                    Display.SetXAxisMinimum(lastTimeStamp);

                    // Every marker entity takes its source channels from the channel IDs of the
                    // well's recording electrodes. The stimulation entity is accessed directly
                    // since the constructor always registers it.
                    Display.Settings.MarkerEntitySettings[int.MaxValue].SourceChannels = Settings.Plate.Wells[Settings.WellID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
                    foreach (var marker in ledStimulationStartMarkerIds)
                    {
                        if (Display.Settings.MarkerEntitySettings.ContainsKey(marker.Value))
                        {
                            Display.Settings.MarkerEntitySettings[(marker.Value)].SourceChannels = Settings.Plate.Wells[Settings.WellID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
                        }
                    }

                    foreach (var marker in ledStimulationDurationMarkerIds)
                    {
                        if (Display.Settings.MarkerEntitySettings.ContainsKey(marker.Value))
                        {
                            Display.Settings.MarkerEntitySettings[(marker.Value)].SourceChannels = Settings.Plate.Wells[Settings.WellID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
                        }
                    }



                    // The network burst entity exists only after AddNetworkBurstMarkerEntity has
                    // been called, hence the check.
                    if (Display.Settings.MarkerEntitySettings.ContainsKey(int.MinValue))
                    {
                        Display.Settings.MarkerEntitySettings[int.MinValue].SourceChannels = Settings.Plate.Wells[Settings.WellID].RecordingElectrodes.Select(x => x.ChannelID).ToList();
                    }
                }
            }
        }


        /// <summary>
        /// Registers a timestamp marker under the ID carried by markerSettings and copies its
        /// appearance. It is shown only in the chart, not in the trace view.
        /// </summary>
        private void AddStimulationMarkerEntity(BaseDisplaySettings.EventMarkerSettings markerSettings)
        {
            int id = markerSettings.ID;

            Display.AddTimeStampMarkerEntity(id);
            Display.Settings.MarkerEntitySettings[id].Title = "Stimulation";
            Display.Settings.MarkerEntitySettings[id].Position = markerSettings.Position;
            Display.Settings.MarkerEntitySettings[id].ColorInTChart = markerSettings.ColorInTChart;
            Display.Settings.MarkerEntitySettings[id].PointerStyle = markerSettings.Style;
            Display.Settings.MarkerEntitySettings[id].PointerSize = markerSettings.Size;
            Display.Settings.MarkerEntitySettings[id].ShowInMeaTrace = false;
        }

        public void AddStimulationMarker(long timeStamp)
        {
            // Places a point marker on the fixed stimulation entity.
            Display.AddMarker(int.MaxValue, timeStamp);
        }

        /// <summary>
        /// Map LED IDs to their marker entity IDs; filled by InitializeLeds and read by
        /// AddLedStimulationMarker and ResetDisplay.
        /// </summary>
        Dictionary<int, int> ledStimulationStartMarkerIds = new Dictionary<int, int>();
        Dictionary<int, int> ledStimulationDurationMarkerIds = new Dictionary<int, int>();
        /// <summary>
        /// An LED that InitializeLeds did not register is ignored. The duration marker is added at
        /// the start and extended, e.g. timeStamp 1000 and duration 250 span 1000 to 1250.
        /// </summary>
        public void AddLedStimulationMarker(int led, long timeStamp, long duration)
        {
            if (ledStimulationStartMarkerIds.ContainsKey(led)) {               
                Display.AddMarker(ledStimulationStartMarkerIds[led], timeStamp);
            }
            if (ledStimulationDurationMarkerIds.ContainsKey(led))
            {
                Display.AddMarker(ledStimulationDurationMarkerIds[led], timeStamp);
                Display.ExtendDurationMarker(ledStimulationDurationMarkerIds[led], timeStamp, timeStamp + duration);
            }
        }

        public void InitializeLeds(List<InfoLed> leds)
        {
            // The maps are rebuilt on every call, but entities that already exist in the control
            // are reused, so calling again does not duplicate them. A repeated LED ID in the list
            // makes Add throw.
            ledStimulationStartMarkerIds.Clear();
            ledStimulationDurationMarkerIds.Clear();
            foreach (var led in leds)
            {
                // Start keys sit just above int.MinValue, e.g. LED 0 gets int.MinValue + 1, which
                // keeps them apart from the network burst ID int.MinValue for non-negative LED
                // IDs.
                int key = int.MinValue + led.ID + 1;
                if (!Display.Settings.MarkerEntitySettings.ContainsKey(key))
                {
                    Display.AddTimeStampMarkerEntity(key);
                }
                Display.Settings.MarkerEntitySettings[key].Title = "Stimulation";
                Display.Settings.MarkerEntitySettings[key].Position = TChart.FastLine.MarkerTool.enMarkerPos.Position0;
                Display.Settings.MarkerEntitySettings[key].ColorInTChart = LedColorCreator.GetLedColor(led);
                Display.Settings.MarkerEntitySettings[key].PointerStyle = TChart.FastLine.MarkerTool.enPointerStyle.Bomb;
                Display.Settings.MarkerEntitySettings[key].PointerSize = new Size(5, 5);
                Display.Settings.MarkerEntitySettings[key].ShowInMeaTrace = false;
                ledStimulationStartMarkerIds.Add(led.ID, key);

                // Duration keys are offset by 100000 from int.MinValue, e.g. LED 0 gets
                // int.MinValue + 100000.
                int durationKey = int.MinValue + led.ID + 100000;
                if (!Display.Settings.MarkerEntitySettings.ContainsKey(durationKey))
                {
                    Display.AddDurationMarkerEntity(durationKey);
                }                
                Display.Settings.MarkerEntitySettings[durationKey].Title = "Stimulation";
                Display.Settings.MarkerEntitySettings[durationKey].Position = TChart.FastLine.MarkerTool.enMarkerPos.Position0;
                Display.Settings.MarkerEntitySettings[durationKey].ColorInTChart = LedColorCreator.GetLedColor(led);
                Display.Settings.MarkerEntitySettings[durationKey].PointerStyle = TChart.FastLine.MarkerTool.enPointerStyle.Bomb;
                Display.Settings.MarkerEntitySettings[durationKey].PointerSize = new Size(5, 5);
                Display.Settings.MarkerEntitySettings[durationKey].ShowInMeaTrace = false;

                ledStimulationDurationMarkerIds.Add(led.ID, durationKey);
            }
        }

        public void AddNetworkBurstMarkerEntity(BaseDisplaySettings.EventMarkerSettings markerSettings)
        {
            // Network bursts use the area entity at int.MinValue. Unlike the stimulation markers,
            // it is also drawn in the trace view with its own trace color.
            Display.AddAreaMarkerEntity(int.MinValue);
            Display.Settings.MarkerEntitySettings[int.MinValue].Title = "Network Burst";
            Display.Settings.MarkerEntitySettings[int.MinValue].Position = markerSettings.Position;
            Display.Settings.MarkerEntitySettings[int.MinValue].ColorInTChart = markerSettings.ColorInTChart;
            Display.Settings.MarkerEntitySettings[int.MinValue].ColorInMeaTrace = markerSettings.ColorInMeaTrace;
            Display.Settings.MarkerEntitySettings[int.MinValue].PointerStyle = markerSettings.Style;
            Display.Settings.MarkerEntitySettings[int.MinValue].PointerSize = markerSettings.Size;
            Display.Settings.MarkerEntitySettings[int.MinValue].ShowInMeaTrace = true;
        }

        public void AddNetworkBurstMarker(long timeStamp, long duration, bool hasGapToPredecessor)
        {          
            // A new area starts only after a gap; otherwise the call only extends the area, so
            // adjacent bursts merge. E.g. 500+100 with a gap covers 500 to 600, and a following
            // 600+50 without a gap extends it to 650.
            if (hasGapToPredecessor)
            {
                Display.AddMarker(int.MinValue, timeStamp);
            }
            Display.ExtendAreaMarker(int.MinValue, timeStamp, timeStamp + duration);
        }
    }
}
