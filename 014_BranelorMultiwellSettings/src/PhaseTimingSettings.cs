/*
 * Holds the timing of one set of experiment phases (warm-up, pipetting, wash-in, test recording
 * with its analysis window, and pause) and stores it as a PhaseTimingSettings XML element. The
 * Can* flags gate the matching Has* flags through their setters, forcing them false when a phase
 * is not allowed. The two Update methods pull the analysis window back inside the test recording.
 * Copy and Read both raise EvtReset once all values are in place.
 */
using System;
using System.Xml;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.Multiwell.Settings {
	public class PhaseTimingSettings {
		private const string name = "PhaseTimingSettings";
		private const Int32 writeVersion = 2;

		/// <summary>
		/// Set only in the constructor; Copy, Write and Read leave it alone.
		/// </summary>
		public Int32 ID { get; }
		public Boolean CanHavePipetPhase { get; internal set;	}
		private Boolean hasPipetPhase;
		/// <summary>
		/// The setter keeps the value only while CanHavePipetPhase is true, so assigning true when
		/// pipetting is not allowed stores false.
		/// </summary>
		public Boolean HasPipetPhase { get { return hasPipetPhase; } set { hasPipetPhase = SetPipetPhase(value); }
		}
		private Boolean hasWashInPhase;
		/// <summary>
		/// Gated by CanHavePipetPhase, not by a flag of its own, so with pipetting not allowed
		/// wash-in is off too.
		/// </summary>
		public Boolean HasWashInPhase { get { return hasWashInPhase; } set { hasWashInPhase = SetWashInPhase(value); }
		}
		public Boolean CanHavePausePhase { get; internal set; }
		private  Boolean hasPausePhase = false;
		public Boolean HasPausePhase
		{
			get { return hasPausePhase; }
			set { hasPausePhase = SetPausePhase(value); }
		}

		public ExperimentSettings.enPhaseTimer WashInTimer { get; set; }
		public ExperimentSettings.enPhaseTimer TestPhaseTimer { get; set; }
		public ExperimentSettings.enPhaseTimer PauseTimer { get; set; }
		public ExperimentSettings.enPhaseTimer WarmupPhaseTimer { get; set; }

		public Int64 WashInDuration { get; set; }
		public Int64 TestPhaseRecordingDuration { get; set; }
		public Int64 PauseDuration { get; set; }
		public ExperimentSettings.enAnalysisInTestPhase AnalysisInTestPhase { get; set; }
		public Int64 TestPhaseAnalysisStart { get; set; }
		public Int64 TestPhaseAnalysisDuration { get; set; }
		public Int64 WarmupPhaseDuration { get; set; }
		public ExperimentSettings.enPipetPhase PipetPhase { get; set; }

		/// <summary>
		/// Raised after Copy and after Read, not on single property changes, so listeners can
		/// reload all values at once.
		/// </summary>
		public event EventHandler EvtReset;

		/// <summary>
		/// The Can* flags are assigned before the Has* flags so the setters see them, and with
		/// canHavePipet false both the pipet and wash-in phases end up false. The analysis window
		/// starts at 0 and spans the full recording duration.
		/// </summary>
		public PhaseTimingSettings(Int32 id, Boolean canHavePipet = true, Boolean canHavePause = true) {
			ID = id;
			CanHavePipetPhase = canHavePipet;
			CanHavePausePhase = canHavePause;
			HasPipetPhase = true;
			HasWashInPhase = true;
			HasPausePhase = false;
			WashInTimer = ExperimentSettings.enPhaseTimer.Timer;
			WashInDuration = Convert.Time("2 min");
			TestPhaseTimer = ExperimentSettings.enPhaseTimer.Timer;
			TestPhaseRecordingDuration = Convert.Time("2 min");
			TestPhaseAnalysisStart = 0;
			TestPhaseAnalysisDuration = TestPhaseRecordingDuration;
			AnalysisInTestPhase = ExperimentSettings.enAnalysisInTestPhase.Full;
			PipetPhase = ExperimentSettings.enPipetPhase.PerRegion;

			PauseDuration = 0;
			PauseTimer = ExperimentSettings.enPhaseTimer.Timer;

			WarmupPhaseTimer = ExperimentSettings.enPhaseTimer.Timer;
			WarmupPhaseDuration = Convert.Time("20 s");
		}
		private Boolean SetPipetPhase(Boolean value) {
			if (CanHavePipetPhase == false) return false;
			return value;
		}

		private Boolean SetWashInPhase(Boolean value) {
			if (CanHavePipetPhase == false) return false;
			return value;
		}

		private Boolean SetPausePhase(Boolean value) {
			if (CanHavePausePhase == false) return false;
			return value;
		}

		/// <summary>
		/// Acts only when AnalysisPhaseExceedsTestPhase holds, and keeps the start while shortening
		/// the duration to what is left of the recording, with 1 s as the minimum. Example with a
		/// 10 s recording: start 8 s and duration 5 s give a duration of 2 s and return true. Start
		/// 9.5 s gives 0.5 s, which is raised to 1 s with the start moved to 9 s, returning false.
		/// A duration longer than the recording resets the window to the whole recording.
		/// </summary>
		public Boolean UpdateAnalysisPhaseSettingsAdjustDuration() {
			if (AnalysisPhaseExceedsTestPhase() == true) {
				if (TestPhaseAnalysisDuration <= TestPhaseRecordingDuration) {
					TestPhaseAnalysisDuration = TestPhaseRecordingDuration - TestPhaseAnalysisStart;
					if (TestPhaseAnalysisDuration < Convert.Time("1 s")) {
						TestPhaseAnalysisDuration = Math.Max(TestPhaseAnalysisDuration, Convert.Time("1 s"));
						TestPhaseAnalysisStart = TestPhaseRecordingDuration - TestPhaseAnalysisDuration;
						return false;
					} else {
						return true;
					}
				} else {
					TestPhaseAnalysisStart = 0;
					TestPhaseAnalysisDuration = TestPhaseRecordingDuration;
					return false;
				}
			}
			// False also when nothing needed changing, so true means only that the start was kept.
			return false;
		}

		/// <summary>
		/// Keeps the duration and moves the start so the window ends with the recording. Example
		/// with a 10 s recording: start 7 s and duration 5 s become start 5 s and return true. A
		/// duration of 12 s resets the window to start 0 and full length and returns false.
		/// </summary>
		public Boolean UpdateAnalysisPhaseSettingsAdjustStart() {
			if (AnalysisPhaseExceedsTestPhase()) {
				if (TestPhaseAnalysisDuration <= TestPhaseRecordingDuration) {
					TestPhaseAnalysisStart = TestPhaseRecordingDuration - TestPhaseAnalysisDuration;
					return true;
				} else {
					TestPhaseAnalysisStart = 0;
					TestPhaseAnalysisDuration = TestPhaseRecordingDuration;
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// The window counts as out of range only in Segment analysis with a Timer-based test
		/// phase, so other modes are never adjusted by the Update methods.
		/// </summary>
		private Boolean AnalysisPhaseExceedsTestPhase() {
			return	AnalysisInTestPhase == ExperimentSettings.enAnalysisInTestPhase.Segment &&
					TestPhaseTimer == ExperimentSettings.enPhaseTimer.Timer &&
					TestPhaseAnalysisStart + TestPhaseAnalysisDuration > TestPhaseRecordingDuration;
		}

		/// <summary>
		/// The Can* flags are copied before the Has* flags so the setters gate with the source's
		/// permissions; ID keeps this instance's own value.
		/// </summary>
		public void Copy(PhaseTimingSettings source) {
			CanHavePipetPhase = source.CanHavePipetPhase;
			CanHavePausePhase = source.CanHavePausePhase;
			HasPipetPhase = source.HasPipetPhase;
			HasWashInPhase = source.HasWashInPhase;
			HasPausePhase = source.HasPausePhase;
			WashInTimer = source.WashInTimer;
			WashInDuration = source.WashInDuration;
			WarmupPhaseTimer = source.WarmupPhaseTimer;
			WarmupPhaseDuration = source.WarmupPhaseDuration;
			TestPhaseTimer = source.TestPhaseTimer;
			TestPhaseRecordingDuration = source.TestPhaseRecordingDuration;
			TestPhaseAnalysisStart = source.TestPhaseAnalysisStart;
			TestPhaseAnalysisDuration = source.TestPhaseAnalysisDuration;
			AnalysisInTestPhase = source.AnalysisInTestPhase;
			PipetPhase = source.PipetPhase;
			PauseDuration = source.PauseDuration;
			PauseTimer = source.PauseTimer;
			EvtReset?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Each value is written as a child element holding its ToString text, which Read parses
		/// back with Parse and Enum.Parse.
		/// </summary>
		public void Write(XmlWriter writer) {
			writer.WriteStartElement(name);
			writer.WriteAttributeString("Version", writeVersion.ToString());

			writer.WriteElementString("TestPhaseRecordingDuration", TestPhaseRecordingDuration.ToString());
			writer.WriteElementString("TestPhaseTimer", TestPhaseTimer.ToString());
			writer.WriteElementString("TestPhaseAnalysisStart", TestPhaseAnalysisStart.ToString());
			writer.WriteElementString("TestPhaseAnalysisDuration", TestPhaseAnalysisDuration.ToString());
			writer.WriteElementString("AnalysisInTestPhase", AnalysisInTestPhase.ToString());
			writer.WriteElementString("WashInDuration", WashInDuration.ToString());
			writer.WriteElementString("WashInDurationTimer", WashInTimer.ToString());
			writer.WriteElementString("WashInPhase", HasWashInPhase.ToString());
			writer.WriteElementString("CanHavePipetPhase", CanHavePipetPhase.ToString());
			writer.WriteElementString("HasPipetPhase", HasPipetPhase.ToString());
			writer.WriteElementString("PipetPhase", PipetPhase.ToString());
			writer.WriteElementString("CanHavePausePhase", CanHavePausePhase.ToString());
			writer.WriteElementString("HasPausePhase", HasPausePhase.ToString());
			writer.WriteElementString("PauseTimer", PauseTimer.ToString());
			writer.WriteElementString("PauseDuration", PauseDuration.ToString());
			writer.WriteElementString("WarmupPhaseTimer", WarmupPhaseTimer.ToString());
			writer.WriteElementString("WarmupPhaseDuration", WarmupPhaseDuration.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Elements may come in any order, and unknown or empty elements are skipped. A stored Has*
		/// value is read through its setter, so Can* must come before it in the file to take
		/// effect; WashInPhase, which Write puts before CanHavePipetPhase, is taken as stored.
		/// </summary>
		public void Read(XmlReader reader) {
			// Set reader to element start. Use to skip whitespace.
			reader.Read(); reader.IsStartElement();
			if (name != reader.Name) {
				throw new FieldAccessException("Cannot read PhaseTimingSettings from settings file.");
			}
			// Reads child nodes until the closing PhaseTimingSettings tag; values missing from the
			// file keep what the instance already held.
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) {
					break;
				}
				if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement) {
					continue;
				}

				if ("TestPhaseTimer" == reader.Name) {
					// ReadString returns the element's text; a value that does not parse as its
					// type throws and ends the read before EvtReset.
					TestPhaseTimer = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), reader.ReadString());
				} else if("WashInDuration" == reader.Name) {
					WashInDuration = Int64.Parse(reader.ReadString());
				} else if("WashInDurationTimer" == reader.Name) {
					WashInTimer = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), reader.ReadString());
				} else if("WashInPhase" == reader.Name) {
					hasWashInPhase = Boolean.Parse(reader.ReadString());
				} else if("TestPhaseRecordingDuration" == reader.Name) {
					TestPhaseRecordingDuration = Int64.Parse(reader.ReadString());
				} else if("TestPhaseAnalysisStart" == reader.Name) {
					TestPhaseAnalysisStart = Int64.Parse(reader.ReadString());
				} else if("TestPhaseAnalysisDuration" == reader.Name) {
					TestPhaseAnalysisDuration = Int64.Parse(reader.ReadString());
				} else if("AnalysisInTestPhase" == reader.Name) {
					AnalysisInTestPhase = (ExperimentSettings.enAnalysisInTestPhase)Enum.Parse(typeof(ExperimentSettings.enAnalysisInTestPhase), reader.ReadString());
				} else if("PipetPhase" == reader.Name) {
					PipetPhase = (ExperimentSettings.enPipetPhase)Enum.Parse(typeof(ExperimentSettings.enPipetPhase), reader.ReadString());
				} else if("CanHavePipetPhase" == reader.Name) {
					CanHavePipetPhase = Boolean.Parse(reader.ReadString());
				} else if("HasPipetPhase" == reader.Name) {
					HasPipetPhase = Boolean.Parse(reader.ReadString());
				}
				else if ("CanHavePausePhase" == reader.Name) {
					CanHavePausePhase = Boolean.Parse(reader.ReadString());
				} else if ("HasPausePhase" == reader.Name) {
					HasPausePhase = Boolean.Parse(reader.ReadString());
				} else if ("PauseTimer" == reader.Name) {
					PauseTimer = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), reader.ReadString());
				} else if ("PauseDuration" == reader.Name) {
					PauseDuration = Int64.Parse(reader.ReadString());
				} else if ("WarmupPhaseTimer" == reader.Name) {
					WarmupPhaseTimer = (ExperimentSettings.enPhaseTimer)Enum.Parse(typeof(ExperimentSettings.enPhaseTimer), reader.ReadString());
				} else if ("WarmupPhaseDuration" == reader.Name) {
					WarmupPhaseDuration = Int64.Parse(reader.ReadString());
				}
			}
			EvtReset?.Invoke(this, EventArgs.Empty);
		}
		/// <summary>
		/// Lists the pause, pipet, wash-in and test recording values, labelling durations as µs.
		/// </summary>
		public override string ToString() {
			return "HasPausePhase=" + HasPausePhase.ToString() +  ", PauseTimer=" + PauseTimer.ToString() + ", PauseDuration=" + PauseDuration.ToString() + " µs" + ", HasPipetPhase=" + HasPipetPhase.ToString() + ", PipetPhase=" + PipetPhase.ToString() + ", HasWashInPhase=" + HasWashInPhase.ToString() + ", WashInTimer=" + WashInTimer.ToString() + ", WashInDuration=" + WashInDuration.ToString() + " µs" + ", TestPhaseTimer=" + TestPhaseTimer.ToString() + ", TestPhaseRecordingDuration=" + TestPhaseRecordingDuration.ToString() + " µs";
		}
	}
}
