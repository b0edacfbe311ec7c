/*
 * Replays a recorded Multiwell file (magic "Multiwell", version 5 or later) as an acquisition data
 * source. Initialize opens the file and finds the electrode, auxiliary and digital analog streams
 * of recording 0. It copies tick, conversion factor, unit and filters from the first electrode
 * channel into Settings and registers the auxiliary and digital channels. It then builds
 * DoseSegments from the dose start/stop events and narrows each one to a matching recording
 * interval. StartAcq starts the dispatcher on ReplaySegment, and raw packets are gathered per
 * stream type into a Data set that goes to ProcessData once every analog stream type has
 * delivered. Dispatcher state changes are re-raised and remembered, so Stop ends acquisition at
 * once only after FinishRecording.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using WelviNia;
using GalmeNex;

namespace VelvaVia
{
	public class FileReplayerDataSource : DataSource
	{
        /// <summary>
        /// Packet set being assembled from the per-stream callbacks; it is replaced by a fresh
        /// instance after each flush or discard.
        /// </summary>
        private Data                data = new Data();
        private Dispatcher fileReplayer;
        /// <summary>
        /// Every header lookup and replay call in this class addresses recording 0 of the file.
        /// </summary>
        private const int           fileReplayerRecordingID = 0;
        /// <summary>
        /// Written by the dispatcher state callback and read by Stop to decide whether acquisition
        /// can end immediately.
        /// </summary>
        private enDispatcherState   lastDispatcherState;
        /// <summary>
        /// Set by StartAcq so that the timestamp of the first accepted packet of a run is captured
        /// into currentTimeStamp.
        /// </summary>
        private bool                firstPacket;

        //-------------------------------------
        public FileReplayerDataSource(VelvaVia xpress) : base(xpress)
		{
			Settings.SelectedDataSource = DataSourceSettings.enDataSource.ReplayFile;
			// Default exponent, overwritten by the first electrode channel's unit exponent during
			// a successful Multiwell initialization.
			Settings.SignalExponent     = -12;

			ReplayMode     = enReplayMode.Replay;
			DoseSegments   = new Dictionary<string, DispatcherBase.RegionOfInterest>();
		}

        //-------------------------------------
        public override bool Initialize()
        {
            // Segments from a previous file are dropped before re-reading, so the dictionary only
            // holds doses of the current file.
            DoseSegments.Clear();

            var result = InitializeFileReplayer();
            if (result)
            {
                // Pause and stop flags are reset only on success; on failure they keep their
                // previous values, and IsConnected becomes false.
                isPaused = false;
                syncStop = false;
                syncPause = false;
            }

            IsConnected = result;
            return result;
        }

        //-------------------------------------
        private bool InitializeFileReplayer()
		{
			var result = false;

			// A missing file leaves result false and creates no dispatcher.
			if (File.Exists(Settings.ReplayFileName))
			{
				fileReplayer = new Dispatcher();
				fileReplayer.EvtState += OnFileReplayerState;

				var info = fileReplayer.GetFileInfo(Settings.ReplayFileName);
				// Files that fail the magic or version check leave result false, but the raw data
				// handler below is still attached.
				if (info.Magic == "Multiwell" && info.Version >= 5)
				{
					fileReplayer.ReplayUntilStop = false;
					result = InitializeMultiwellReplayer();
				}

				fileReplayer.EvtRawDataInt32 += OnFileReplayerEvtRawDataInt32;
			}

			return result;
		}

        //-------------------------------------
        public enum enDispatcherState { Start, NextRecording, NextROI, FinishROI, FinishRecording, Finished };

        public class DispatcherStateEventArgs : EventArgs
        {
            public int Recording { get; private set; }
            public enDispatcherState State { get; private set; }
            public DispatcherStateEventArgs(int recording, enDispatcherState state)
            {
                Recording = recording;
                State = state;
            }
        }
        public event EventHandler<DispatcherStateEventArgs> EvtDispatcherState;
        /// <summary>
        /// Maps the dispatcher's state to the local enum by name, remembers it and forwards it to
        /// EvtDispatcherState subscribers.
        /// </summary>
        private void OnFileReplayerState(object sender, DispatcherBase.StateEventArgs e)
        {
            // Enum.Parse works on the member name, so every dispatcher state name must also exist
            // in enDispatcherState, or an ArgumentException is thrown.
            lastDispatcherState = (enDispatcherState)Enum.Parse(typeof(enDispatcherState), e.State.ToString());
            // Copying the delegate to a local keeps a subscriber that unsubscribes between the
            // null check and the call from causing a null invocation.
            var evtDispatcherState = EvtDispatcherState;
            if (evtDispatcherState != null)
            {
                var args = new DispatcherStateEventArgs(e.Recording,lastDispatcherState);
                evtDispatcherState(this, args);
            }
        }

        //-------------------------------------
        private bool InitializeMultiwellReplayer()
		{
			fileReplayer.FileMagic = "Multiwell";
			fileReplayer.FileOpen(Settings.ReplayFileName);
			InfoStreamAnalog elStream = null;
			InfoStreamAnalog auxStream = null;
			InfoStreamAnalog acqManagerStream = null;

			// If several streams share a subtype, the last one enumerated is kept.
			foreach (var s in fileReplayer.RecordingHeader[fileReplayerRecordingID].AnalogStreams)
			{
				switch ((enAnalogSubType)s.Value.DataSubType)
				{
					case enAnalogSubType.Electrode:
						elStream = s.Value;
						break;

					case enAnalogSubType.Auxiliary:
						auxStream = s.Value;
						break;

					case enAnalogSubType.Digital:
						acqManagerStream = s.Value;
						break;

					default: break;
				}
			}

			var channelIDs = elStream?.Entities.GetIDs() ?? new List<int>();
			// Without an electrode stream or with no electrode channels, initialization fails.
			if (channelIDs.Count == 0 || elStream == null)
				return false;

			AvailableChannels = elStream.Entities.GetItems();

			// The first electrode ID in list order supplies tick, conversion factor, unit exponent
			// and filter settings for the whole Settings object.
			var firstChannel = elStream.Entities.GetItem(channelIDs[0]);
			tick = firstChannel.Tick;
			Settings.SetTick(tick);
			conversionFactor = firstChannel.ConversionFactor;
			Settings.SetConversionFactor(conversionFactor);
			Settings.SignalExponent = firstChannel.Unit.Exponent;
			Settings.SetFilter(FilterSummary.HighPassFromChannel(firstChannel), FilterSummary.LowPassFromChannel(firstChannel));

			// Must run after tick and conversionFactor are set above, because the auxiliary
			// channels copy both values.
			if (auxStream != null)
				InitializeAuxStream(auxStream);

			if (acqManagerStream != null)
				InitializeDigitalInStream(acqManagerStream);

			// If a label is not found, the id stays Guid.Empty and initialization fails.
			var applyDilutionId = Guid.Empty;
			var experimentStateId = Guid.Empty;
			// Labels are matched by prefix; if several streams match the same prefix, the last one
			// enumerated wins.
			foreach (var s in fileReplayer.RecordingHeader[fileReplayerRecordingID].EventStreams)
			{
				if (s.Value.Label.StartsWith("Applied Dilution Series"))
					applyDilutionId = s.Key;
				else if (s.Value.Label.StartsWith("Experiment State Changes"))
					experimentStateId = s.Key;
			}

			if (applyDilutionId == Guid.Empty || experimentStateId == Guid.Empty)
				return false;

			ParseMultiwellDoseEvents(applyDilutionId);
			ParseMultiwellRecordingEvents(experimentStateId);

			// A file whose dose events have no matching recording interval yields no segments and
			// fails initialization.
			if (DoseSegments.Count == 0)
				return false;

			// Picks the first segment in dictionary enumeration order as the default;
			// ReplaySegment is public and can be reassigned before acquisition starts.
			ReplaySegment = DoseSegments.Values.First();

			return true;
		}

        //-------------------------------------
        private void ParseMultiwellDoseEvents(Guid eventStream)
        {
            // The dose key is the entity label with "Start" or "Stop" removed and trimmed, so
            // "Dose 1 Start" and "Dose 1 Stop" fill From and To of the same "Dose 1" entry.
            // "Start" is tested first.
            foreach (var ev in fileReplayer.RecordingHeader[fileReplayerRecordingID].EventStreams[eventStream].Entities.GetItems().Values)
            {
                if (ev.Label.Contains("Start"))
                {
                    var strDoseLabel = ev.Label.Replace("Start", "").Trim();
                    var lstStartEvents = fileReplayer.GetEvents<long>(fileReplayerRecordingID, eventStream, ev.ID);
                    if (lstStartEvents.Count != 0)
                    {
                        if (!DoseSegments.ContainsKey(strDoseLabel))
                            DoseSegments.Add(strDoseLabel, new DispatcherBase.RegionOfInterest());
                        // Exactly one event is expected. A pair whose second event is flagged Last
                        // is also accepted; any other count above one throws InvalidDataException.
                        // Only the first event's timestamp is used.
                        if (lstStartEvents.Count > 1)
                        {
                            if (lstStartEvents.Count != 2 || !lstStartEvents[1].Last)
                                throw new InvalidDataException("There should be only a single event for each dose event entity!");
                        }
                        DoseSegments[strDoseLabel].From = lstStartEvents[0].TimeStamp;
                    }

                }
                else if (ev.Label.Contains("Stop"))
                {
                    var strDoseLabel = ev.Label.Replace("Stop", "").Trim();
                    var lstEndEvents = fileReplayer.GetEvents<long>(fileReplayerRecordingID, eventStream, ev.ID);

                    // An entity without events adds no segment and leaves any existing bound
                    // unchanged.
                    if (lstEndEvents.Count != 0)
                    {
                        if (!DoseSegments.ContainsKey(strDoseLabel))
                            DoseSegments.Add(strDoseLabel, new DispatcherBase.RegionOfInterest());
                        if (lstEndEvents.Count > 1)
                        {
                            if (lstEndEvents.Count != 2 || !lstEndEvents[1].Last)
                                throw new InvalidDataException("There should be only a single event for each dose event entity!");
                        }
                        DoseSegments[strDoseLabel].To = lstEndEvents[0].TimeStamp;
                    }
                }
            }
        }

        //-------------------------------------
        private void ParseMultiwellRecordingEvents(Guid eventStream)
        {
            var lstRecStart = new List<long> { };
            var lstRecStop = new List<long> { };

            foreach (var ev in fileReplayer.RecordingHeader[fileReplayerRecordingID].EventStreams[eventStream].Entities.GetItems().Values)
            {
                if (ev.Label == "RecordingStart")
                {
                    // Start and stop timestamps are paired by list index, so the i-th start
                    // belongs to the i-th stop.
                    lstRecStart = fileReplayer.GetEvents<long>(fileReplayerRecordingID, eventStream, ev.ID).Select(x => x.TimeStamp).ToList();
                }
                else if (ev.Label == "RecordingStop")
                {
                    lstRecStop = fileReplayer.GetEvents<long>(fileReplayerRecordingID, eventStream, ev.ID).Select(x => x.TimeStamp).ToList();
                }
            }

            // Iterating over a copied key list is required because removing entries while
            // enumerating Keys directly would throw InvalidOperationException.
            foreach (var key in DoseSegments.Keys.ToList()) // remove ROI without recording area
            {
                bool foundRecInterval = false;
                for (var i = 0; i < lstRecStart.Count; i++) // test both values because dose event might come later than recording event
                {
                    // Example: a dose runs from 1,000,000 to 5,000,000. A recording from 1,200,000
                    // to 5,080,000 is accepted, because 5,080,000 <= 5,100,000, and the segment
                    // becomes 1,200,000..5,080,000. The first matching index wins.
                    if (lstRecStart[i] >= DoseSegments[key].From)
                    {
                        if (lstRecStop[i] <= (DoseSegments[key].To + 100000)) // 100000 = 100ms deviation allowed
                        {
                            foundRecInterval = true;
                            DoseSegments[key].From = lstRecStart[i];
                            DoseSegments[key].To = lstRecStop[i];
                            break;
                        }
                    }
                }

                // Doses with no enclosed recording interval are removed, so they cannot be chosen
                // as ReplaySegment.
                if (!foundRecInterval)
                    DoseSegments.Remove(key);
            }
        }

        //-------------------------------------
        private void InitializeAuxStream(InfoStreamAnalog stream)
        {
            // Each auxiliary entity becomes a 24-bit Int32 channel labelled "Aux" plus its ID, in
            // volts at the current SignalExponent. It has no filter data, marked by -1 and
            // "undefined". It is added to both the available and the output auxiliary lists.
            foreach (var item in stream.Entities.GetItems())
            {
                var entity = new InfoChannel();
                entity.ID = item.Value.ID;
                entity.Label = "Aux" + entity.ID;
                entity.GroupID = -1;
                entity.HighPassFilterCutOffFrequency = -1.0m;
                entity.HighPassFilterOrder = -1;
                entity.HighPassFilterType = "undefined";
                entity.LowPassFilterCutOffFrequency = -1.0m;
                entity.LowPassFilterOrder = -1;
                entity.LowPassFilterType = "undefined";
                entity.ADZero = 0;
                entity.ConversionFactor = conversionFactor;
                entity.Tick = tick;
                entity.RawDataType = enRawDataType.Int32_t;
                entity.ADCBits = 24;
                entity.Unit = new Unit(enUnit.Volt, Settings.SignalExponent);

                Settings.AvailableAuxiliaryDataChannels.Entities.Add(entity);
                Settings.OutputStreamAuxiliaryData.Entities.Add(entity);
            }
        }

        //-------------------------------------
        private void InitializeDigitalInStream(InfoStreamAnalog stream)
        {
            // Only IDs 0 to 3 are recognised, each with a fixed label; other digital entities in
            // the file get no channel.
            Settings.AvailableDigitalDataChannels.Entities.Clear();

            if (stream.Entities.Contains(0))
                InitializeDigitalChannel(0, "Digital Port Data");

            if (stream.Entities.Contains(1))
                InitializeDigitalChannel(1, "STG Sideband Data");

            if (stream.Entities.Contains(2))
                InitializeDigitalChannel(2, "Digital In Data");

            if (stream.Entities.Contains(3))
                InitializeDigitalChannel(3, "Digital Out Data");
        }

        //-------------------------------------
        private void InitializeDigitalChannel(int chID, string label)
        {
            var entity = new InfoChannel();
            entity.ID = chID;
            entity.Label = label;
            entity.GroupID = -1;
            entity.HighPassFilterCutOffFrequency = -1.0m;
            entity.HighPassFilterOrder = -1;
            entity.HighPassFilterType = "undefined";
            entity.LowPassFilterCutOffFrequency = -1.0m;
            entity.LowPassFilterOrder = -1;
            entity.LowPassFilterType = "undefined";
            entity.ADZero = 0;
            entity.ConversionFactor = 1;
            entity.Tick = tick;
            entity.RawDataType = enRawDataType.Int32_t;
            entity.ADCBits = -1;
            entity.Unit = new Unit(enUnit.None ,0);

            Settings.AvailableDigitalDataChannels.Entities.Add(entity);
            Settings.OutputStreamDigitalData.Entities.Add(entity);
        }

        //-------------------------------------
        public enum enReplayMode { Replay, Dispatch };
		/// <summary>
		/// Selects whether StartFileReplayer calls Replay or Start on the dispatcher.
		/// </summary>
		public enReplayMode ReplayMode { get; set; }
		/// <summary>
		/// Keyed by dose label. After parsing, each entry holds the bounds of the recording
		/// interval matched to that dose.
		/// </summary>
		public Dictionary<string, DispatcherBase.RegionOfInterest> DoseSegments { get; private set; }
		public DispatcherBase.RegionOfInterest ReplaySegment { get; set; }
        /// <summary>
        /// Electrode channels of the file keyed by channel ID, as read during initialization.
        /// </summary>
        public Dictionary<int, InfoChannel> AvailableChannels { get; private set; }

        //-------------------------------------
        private void StartFileReplayer()
		{
			// Any running replay is stopped before a new one starts, so a restart does not overlap
			// the previous run.
			fileReplayer.Stop();
			// Every analog stream of recording 0 is requested with all of its channel IDs, and the
			// only region replayed is ReplaySegment.
			var streamList = fileReplayer.RecordingHeader[fileReplayerRecordingID].AnalogStreams.Keys.Select(x => 
				(x, fileReplayer.RecordingHeader[fileReplayerRecordingID].AnalogStreams[x].Entities.GetIDs())).ToList();

			var roiList = new List<DispatcherBase.RegionOfInterest> {ReplaySegment};

			if (ReplayMode == enReplayMode.Replay)
			{
				fileReplayer.Replay(fileReplayerRecordingID, streamList, roiList);
			}
			else if (ReplayMode == enReplayMode.Dispatch)
			{
				fileReplayer.Start(fileReplayerRecordingID, streamList, roiList, false);
			}
		}

        //-------------------------------------
        private void OnFileReplayerEvtRawDataInt32(Guid stream, RawDataPacket<int> e)
		{
			// Empty packets and packets whose first sample is at or past the segment end are
			// dropped.
			if (e.Data.Count == 0 || e.Data.First().Value.TimeStamp >= ReplaySegment.To)
				return;

			if (firstPacket)
			{
				currentTimeStamp = e.Data.First().Value.TimeStamp;
				firstPacket = false;
			}

			List<InfoChannel> channels;
			Dictionary<int, int[]> streamData;

			// The stream subtype chooses both the Settings output channel list and the Data
			// dictionary. Only channels present in that output list are copied; unknown subtypes
			// throw.
			switch ((enAnalogSubType)fileReplayer.RecordingHeader[fileReplayerRecordingID].AnalogStreams[stream].DataSubType)
			{
				case enAnalogSubType.Electrode:
					channels = Settings.OutputStreamElectrodeData.Entities.GetItems().Values.ToList();
					streamData = data.Electrode;
					break;
				case enAnalogSubType.Auxiliary:
					channels = Settings.OutputStreamAuxiliaryData.Entities.GetItems().Values.ToList();
					streamData = data.Auxiliary;
					break;
				case enAnalogSubType.Digital:
					channels = Settings.OutputStreamDigitalData.Entities.GetItems().Values.ToList();
					streamData = data.Digital;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			foreach (var ch in channels)
			{
				if (e.Data.ContainsKey(ch.ID))
					streamData.Add(ch.ID, e.Data[ch.ID].Data);
			}

	        // While discard is set, completed sets are thrown away rather than processed, but
	        // still reset so that assembly starts fresh.
	        if (discard)
	        {
				if (DataPacketFinished())
			        data = new Data();
		        return;
	        }

			if (DataPacketFinished())
			{
				ProcessData(data);
				data = new Data();
			}
		}


        //-------------------------------------
        private bool DataPacketFinished()
		{
			var finished = true;
			foreach (var typ in fileReplayer.RecordingHeader[fileReplayerRecordingID].AnalogStreams)
			{
				switch ((enAnalogSubType)typ.Value.DataSubType)
				{
					case enAnalogSubType.Electrode:
						finished &= data.Electrode.Count > 0;
						break;
					case enAnalogSubType.Auxiliary:
						finished &= data.Auxiliary.Count > 0;
						break;
					case enAnalogSubType.Digital:
						finished &= data.Digital.Count > 0;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			return finished;
		}




		//-------------------------------------
		protected override void StartAcq(enAcquisitionState state, long timeStamp)
		{
			// Queue, packet set and first-packet flag are reset before the base start and the
			// dispatcher start, so that no data from a previous run mixes into the new one.
			dataQueue.Clear();
			data = new Data();

			firstPacket = true;

			base.StartAcq(state, timeStamp);
			StartFileReplayer();
		}

        //-------------------------------------
        protected override void StopAcq(enAcquisitionState state, long timeStamp)
		{
			// The dispatcher is halted before the base stop so that no further packets arrive
			// during shutdown.
			fileReplayer.Stop();
            base.StopAcq(state, timeStamp);
        }

        //-------------------------------------
        public override void ReadOutFilterSettings()
		{
			// Copies the filter fields recorded in the file into the matching Settings output
			// streams. An analog stream of unknown subtype throws.
			foreach (var s in fileReplayer.RecordingHeader[fileReplayerRecordingID].AnalogStreams.Values)
			{
				switch ((enAnalogSubType)s.DataSubType)
				{
					case enAnalogSubType.Electrode:
						CopyFilterSettingsToStream(s, Settings.OutputStreamElectrodeData);
						break;
					case enAnalogSubType.Auxiliary:
						CopyFilterSettingsToStream(s, Settings.OutputStreamAuxiliaryData);
						break;
					case enAnalogSubType.Digital:
						CopyFilterSettingsToStream(s, Settings.OutputStreamDigitalData);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

        //-------------------------------------
        private void CopyFilterSettingsToStream(InfoStreamAnalog from, InfoStreamAnalog to)
		{
			// Only channels present in both streams are updated; the other destination channels
			// keep their values.
			foreach (var dst in to.Entities.GetItems())
			{
				if (from.Entities.Contains(dst.Value.ID))
				{
					var src = from.Entities.GetItem(dst.Value.ID);
					dst.Value.HighPassFilterCutOffFrequency = src.HighPassFilterCutOffFrequency;
					dst.Value.HighPassFilterOrder = src.HighPassFilterOrder;
					dst.Value.HighPassFilterType = src.HighPassFilterType;
					dst.Value.LowPassFilterCutOffFrequency = src.LowPassFilterCutOffFrequency;
					dst.Value.LowPassFilterOrder = src.LowPassFilterOrder;
					dst.Value.LowPassFilterType = src.LowPassFilterType;
				}
			}
		}

        //-------------------------------------
        public override void Stop()
        {
            // Acts only while connected and not paused. The stop request is always flagged under
            // syncLock, but acquisition ends here only if the dispatcher has already reported
            // FinishRecording; otherwise only syncStop is left set.
            if (VelvaVia.IsConnected && !isPaused)
            {
                lock (syncLock)
                {
                    syncStop = true;
                }

                if (lastDispatcherState == enDispatcherState.FinishRecording)
                {
                    run = false;
                    syncStop = false;

                   // Uses the timestamp captured from the first packet of the run.
                   StopAcq(enAcquisitionState.Finished, currentTimeStamp);
                }
            }
        }

        //-------------------------------------
        public string GetOriginalProgramVersion()
		{
			// Reads the program version from the opened file's header, so Initialize must have
			// created the dispatcher first.
			return fileReplayer.FileHeader.ProgramVersion;
		}




		//-------------------------------------
		protected override Branelor.DeviceTools.DeviceResult DownloadDigitalOutStimulatorData(int digitalOutChannel, long pulseDuration)
		{
			// Reports success without doing anything else.
			return Branelor.DeviceTools.DeviceResult.CreateOkResult();
		}

        //-------------------------------------
        protected override void DigitalOutStimulatorStartStop(int digitalOutChannel, bool start)
		{
		}


	}
}
