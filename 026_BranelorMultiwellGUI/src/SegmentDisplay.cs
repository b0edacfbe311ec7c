/*
 * Concrete display for segment streams that picks an averages chart or a cut-out chart from the
 * application and feeds incoming raw data packets into it. The constructor wires the chart's
 * layout event and the SegmentDisplaySettings events to handlers that rebuild the layout, resync
 * tick and unit data, reconcile marker entities or re-span the x-axis around the pre- and
 * post-interval. ResetDisplay, OnIntervalChanged and the Work calls in DoWork all take
 * settingsLock, so none of them runs concurrently with another. While overlays are in use, the
 * display raises EvtRequestStoredSegments so its listener can supply stored segments again.
 */
using System;
using System.Collections.Generic;

using Branelor.MeaTraceAndTChart;
using Branelor.Multiwell.Settings.Displays;
using static Branelor.Multiwell.Settings.MultiwellSettings;
using GalmeNex;
using Branelor.InstrumentBase;
using Branelor.DataStream;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// MeaTraceAndTChart display for MultiwellControl displaying segment streams.
    /// </summary>
    public class SegmentDisplay : BaseDisplay<int>
    {
    #region Private Members
    
        /// <summary>
        /// Holds the chart for both application kinds; the overrides below store and return it, so
        /// the base class's own display field stays null.
        /// </summary>
        private MeaTraceAndTChartSegments display = null;
        private SegmentDisplaySettings settings = null;
        /// <summary>
        /// Set only in the constructor; DoWork branches on it and casts Display to the chart type
        /// chosen there.
        /// </summary>
        private enApplication application;

    #endregion Private Members

    #region Overriden Public Members

        /// <summary>
        /// Hides the base property with the segment chart type. The cast always succeeds, because
        /// SetDisplay stores only MeaTraceAndTChartSegments instances.
        /// </summary>
        public MeaTraceAndTChartSegments Display
        {
            get
            {
                return (MeaTraceAndTChartSegments)GetDisplay();
            }

            private set
            {
                SetDisplay(value);
            }
        }

        protected override MeaTraceAndTChart.MeaTraceAndTChart GetDisplay()
        {
            return display;
        }

        /// <summary>
        /// Throws InvalidCastException for a chart that is not a MeaTraceAndTChartSegments.
        /// </summary>
        protected override void SetDisplay(MeaTraceAndTChart.MeaTraceAndTChart d)
        {
            display = (MeaTraceAndTChartSegments)d;
        }

        public SegmentDisplaySettings Settings
        {
            get
            {
                return (SegmentDisplaySettings)GetSettings();
            }

            private set
            {
                SetSettings(value);
            }
        }

        protected override BaseDisplaySettings GetSettings()
        {
            return settings;
        }

        /// <summary>
        /// Casts to SegmentDisplaySettings, so base code that passes other settings types would
        /// throw here.
        /// </summary>
        protected override void SetSettings(BaseDisplaySettings s)
        {
            settings = (SegmentDisplaySettings)s;
        }

        /// <summary>
        /// Raised when the display needs stored segments for the listed channels, after an overlay
        /// check box is ticked or when a reset runs with overlays active.
        /// </summary>
        public event EventHandler<RequestEventArgs> EvtRequestStoredSegments;

    #endregion Overriden Public Members

    #region Public Methods
        
        /// <summary>
        /// Chooses the chart type from the application. Only Cardio (the averager) gets an averages chart with
        /// an overlay check box; any other value gets a cut-out chart. Other members cast Display
        /// to the matching type, so application must not change after construction.
        /// </summary>
        public SegmentDisplay(int id, string name, bool asynchron, enApplication app, MeaTraceAndTChartAverages.enOverlayMode overlayMode) : base(id, name, asynchron)
        {
            application = app;

            if (application == enApplication.Cardio) 
            {
                Display = new MeaTraceAndTChartAverages(overlayMode);
                ((MeaTraceAndTChartAverages)(Display)).EvtCheckBoxOverlayChecked += OnCheckBoxOverlayChecked;
            }
            else
            {
                Display = new MeaTraceAndTChartCutouts();
            }

            // Display must be assigned before this point, since every following line dereferences
            // it.
            Display.MultipleSelection = false;

            //catch display changed events in order to update the recording software layout
            Display.EvtLayoutChanged += OnSettingChanged;
            Display.Name = name;

            //SEGMENT DISPLAY SETTINGS
            Settings = new SegmentDisplaySettings();
            Settings.EvtSegmentEntities += OnSegmentStreamModified;
            Settings.EvtEventEntities += OnEventStreamModified;
            Settings.EvtTimeStampEntities += OnTimeStampStreamModified;

            Settings.EvtWellIDChanged += OnSettingChanged;
            Settings.EvtPlate += OnSettingChanged;
            Settings.EvtReset += OnSettingChanged;

            // Requires Display to be set already; the settings object receives the chart's own
            // settings instance.
            Settings.DisplaySettings = Display.Settings;

            Settings.EvtIntervalChanged += OnIntervalChanged;

            Settings.PreInterval = Tools.Convert.Time("10 ms"); //in mu second
            Settings.PostInterval = Tools.Convert.Time("500 ms");
        }   

        public override void Initialize()
        {
        }

        /// <summary>
        /// Cardio packets carry two data arrays per channel: index 0 goes into the amplitude
        /// segments and index 1 into the time segments, and both sets go to the averages chart in
        /// one call. Neuro packets are passed one channel at a time with all their data arrays. Any
        /// other application value is ignored.
        /// </summary>
        public override void DoWork(Dictionary<int, RawDataPacket<int>> packets)
        {
            if (application == enApplication.Cardio)
            {
                Dictionary<int, DataSegment<int>> dataAmplitude = new Dictionary<int, DataSegment<int>>();
                Dictionary<int, DataSegment<int>> dataTime = new Dictionary<int, DataSegment<int>>();

                   foreach (int channelID in packets.Keys)
                {
                    RawDataPacket<int> rawData = packets[channelID];

                    Dictionary<int, int[]> amplitude = new Dictionary<int, int[]>();
                    amplitude.Add(channelID, rawData.Data[0].Data);
                    DataSegment<int> dsAmplitude = new DataSegment<int>(channelID, rawData.From, false, amplitude, -1);
                    dataAmplitude.Add(channelID, dsAmplitude);

                    Dictionary<int, int[]> time = new Dictionary<int, int[]>();
                    time.Add(channelID, rawData.Data[1].Data);
                    DataSegment<int> dsTime = new DataSegment<int>(channelID, rawData.From, false, time, -1);
                    dataTime.Add(channelID, dsTime);
                }

                //MeaTraceAndTChartAverages.DoWork() adds, removes or updates traces in case of a changed layout
                //Average.DoWork() (called within) waits until both raw data stream and event stream provide valid data to process.
                lock (settingsLock)
                    ((MeaTraceAndTChartAverages)Display).Work(dataAmplitude, dataTime);
            }
            else if (application == enApplication.Neuro)
            {
                foreach (int channelID in packets.Keys)
                {
                    RawDataPacket<int> rawData = packets[channelID];

                    Dictionary<int, DataSegment<int>> dataAmplitude = new Dictionary<int, DataSegment<int>>();
                    Dictionary<int, int[]> amplitude = new Dictionary<int, int[]>();
                    foreach (int nr in rawData.Data.Keys)
                    {
                        amplitude.Add(nr, rawData.Data[nr].Data);
                    }
                    DataSegment<int> dsAmplitude = new DataSegment<int>(channelID, rawData.From, false, amplitude, -1);
                    dataAmplitude.Add(channelID, dsAmplitude);

                    // The lock is taken per channel, so a reset or interval change can slip in
                    // between two channels of the same packet set.
                    lock (settingsLock)
                        ((MeaTraceAndTChartCutouts)Display).Work(dataAmplitude);
                }
            }
        }

        /// <summary>
        /// Assigns pre first, then post.
        /// </summary>
        public void SetPrePostInterval(long pre, long post)
        {
            Settings.PreInterval = pre;
            Settings.PostInterval = post;
        }

        /// <summary>
        /// Reads tick, conversion factor and signal exponent from the first source channel of the
        /// first segment entity only, and sets each on the chart only when it differs. That first
        /// entity must have at least one source channel.
        /// </summary>
        private void OnSegmentStreamModified(object sender, BaseDisplaySettings.StreamEventArgs e)
        {
            // for the recording ticks and conversion factors are relevant
            // for the averager they only come into play with overlaying

            if (Settings.InputSegmentStream.Entities.Count > 0)
            {
                List<int> ids = Settings.InputSegmentStream.Entities.GetIDs();

                //channels of streams are expected to share ticks and units
                //would produce errors if this wouldn't be the case
                List<InfoChannel> infochannels = new List<InfoChannel>(Settings.InputSegmentStream.Entities.GetItem(ids[0]).SourceChannels.Values);

                if (Display.Tick != infochannels[0].Tick)
                    Display.SetTick(infochannels[0].Tick);

                if (Display.ConversionFactor != infochannels[0].ConversionFactor)
                    Display.SetConversionFactor(infochannels[0].ConversionFactor);

                if (Display.Settings.SettingsMeaTrace.SignalExponent != infochannels[0].Unit.Exponent)
                    Display.SetSignalExponent(infochannels[0].Unit.Exponent);
            }
        }

        /// <summary>
        /// Three overloads so that events with different argument types can all trigger
        /// ResetDisplay.
        /// </summary>
        private void OnSettingChanged(object sender, EventArgs e)
        {
            ResetDisplay();
        }

        private void OnSettingChanged(object sender, BaseDisplaySettings.ResetEventArgs e)
        {
            ResetDisplay();
        }

        private void OnSettingChanged(object sender, SegmentDisplaySettings.ResetEventArgs e)
        {
            ResetDisplay();
        }

        /// <summary>
        /// Does nothing unless the plate contains the selected well. For each recording electrode
        /// it maps channel ID to electrode ID, so a duplicate channel ID throws at Add. It then
        /// replaces the layout, rebuilds the chart layout and sets the x-axis start to minus the
        /// pre-interval.
        /// </summary>
        public virtual void ResetDisplay()
        {
            lock (settingsLock)
            {
                if (Settings.Plate.Wells.ContainsKey(Settings.WellID))
                {
                    Dictionary<int, int> channelIDsToElectrodeIDs = new Dictionary<int, int>();
                    Dictionary<int, ChannelSettings> layout = new Dictionary<int, ChannelSettings>();
                    foreach (InfoElectrode e in Settings.Plate.Wells[Settings.WellID].RecordingElectrodes)
                    {
                        channelIDsToElectrodeIDs.Add(e.ChannelID, e.ID);

                        //taking settings from plate...
                        ChannelSettings cs = new ChannelSettings();
                        //display settings
                        cs.DisplayGridColumn = e.GridLocation.X;
                        cs.DisplayGridRow = e.GridLocation.Y;

                        //electrode position on array (needed for event handling)
                        cs.ElectrodeX = e.Location.X;
                        cs.ElectrodeY = e.Location.Y;
                        cs.ElectrodeZ = 0;

                        //other settings
                        cs.ID = e.ID;
                        // Names come from one-based grid positions joined as text, so column 0 and
                        // row 2 give "13".
                        cs.Name = (cs.DisplayGridColumn + 1).ToString() + (cs.DisplayGridRow + 1).ToString();

                        // Only channels in the segment stream that have no label yet get the
                        // electrode label, so labels set earlier survive a reset.
                        if ((Settings.InputSegmentStream.Entities.Contains(e.ChannelID)) && (!Display.ChannelLabels.ContainsKey(e.ChannelID)))
                        {
                            SetChannelLabelAsMEAChannelName(e.ChannelID);
                        }

                        layout.Add(e.ID, cs);
                    }

                    //applying settings to the display
                    Display.Settings.Notify = false;
                    Display.Settings.LayoutSettings = layout;
                    Display.Settings.Notify = true;

                    Display.ResetDisplayLayout();
                    Display.SetDisplayLayout(channelIDsToElectrodeIDs);
                    Display.SetXAxisMinimum(-Settings.PreInterval);

                    // Existing overlay traces are dropped and stored segments for the selected
                    // channels are requested again. The event is raised while settingsLock is
                    // still held, so its handlers run inside the lock.
                    if (Display.IsOverlayActive()) //OverlayNone would imply false
                    {
                        Display.RemoveOverlayTraces();
                        EvtRequestStoredSegments?.Invoke(this, new RequestEventArgs(Display.SelectedChannelIDs));
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets the x-axis to run from minus the pre-interval to plus the post-interval. For pre
        /// 10000 and post 500000, the minimum is -10000 and the span 510000, ending at 500000.
        /// </summary>
        private void OnIntervalChanged(object sender, SegmentDisplaySettings.ResetEventArgs e)
        {
            lock (settingsLock)
            {
                Display.SetXAxisMinimum(-Settings.PreInterval);
                Display.SetXAxisSpan(Settings.PreInterval + Settings.PostInterval);

                // Only the cut-out chart drops traces and stored segments of selected channels;
                // the averages chart just gets the new axis.
                MeaTraceAndTChartCutouts d = Display as MeaTraceAndTChartCutouts;
                if (d != null)
                {
                    //removing any overlayed trace although this might require a new segment exactly fitting the new layout...
                    foreach (int channelID in d.SelectedChannelIDs)
                    {
                        d.RemoveAllTraces(channelID);

                        d.ClearStoredSegments(channelID); //these segments cannot just be filled with zeros since their count could change.
                    }
                }
            }
        }

        /// <summary>
        /// Ticking asks the listener for stored segments of the channels in the event; unticking
        /// removes the overlay traces and re-adds the regular traces and markers.
        /// </summary>
        private void OnCheckBoxOverlayChecked(object sender, MeaTraceAndTChartAverages.CheckBoxStateEventArgs state)
        {
            if (state.Checked)
            {
                EvtRequestStoredSegments?.Invoke(this, new RequestEventArgs(state.Channels));
            }
            else
            {
                Display.RemoveOverlayTraces();
                Display.ReAddTracesAndMarkers();
            }
        }

        /// <summary>
        /// Clears stored segments unless told not to, then all markers and traces, and finally
        /// rebuilds the layout through ResetDisplay, which may request stored segments again if
        /// overlays are active.
        /// </summary>
        public void Clear(bool clearStoredSegments = true)
        {
            if(clearStoredSegments)
                Display.ClearStoredSegments();

            Display.ClearAllMarkers();
            Display.ClearAllTraces();
            ResetDisplay();
        }

        /// <summary>
        /// Carries the channel list by reference; the list is not copied.
        /// </summary>
        public class RequestEventArgs : EventArgs
        {
            public List<int> Channels { get; private set; }

            public RequestEventArgs(List<int> channels)
            {
                Channels = channels;
            }
        }

    #endregion Public Methods

    }
}
