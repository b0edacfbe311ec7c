/*
 * Holds one instrument's per-well algorithm settings for a single experiment, plus the plate info,
 * and turns each well's change events into instrument-level EvtWellReset events. Every well key
 * must carry the current experiment GUID, and SetExperimentGuid rebuilds all keys when that GUID
 * changes. The add, remove and clear methods change the collection's own dictionary, obtained
 * through Get, and subscribe or unsubscribe the handler to match. Replacing the whole collection
 * or the plate raises EvtReset when Notify is true. Derived classes provide XML Read and Write and
 * use WriteSettings for the well list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.Settings
{
  public abstract class BaseInstrumentSettings<T> : InstrumentBase.Settings where T : BaseAlgorithmSettings
  {
    /// <summary>
    /// Carries the well that changed, its settings object, the owning instrument and the
    /// LastChanged text passed on from the well's own event.
    /// </summary>
    public class WellResetEventArgs : EventArgs
    {
      public WellIdentifier Well { get; }
      public T Settings { get; }
      public enAnalysisInstrument Instrument { get; }
      public string LastChanged { get; }
      public WellResetEventArgs(enAnalysisInstrument instrument, WellIdentifier well, T settings, string lastChanged)
      {
        Well = well;
        Instrument = instrument;
        Settings = settings;
        LastChanged = lastChanged;
      }
    }
    public class ResetEventArgs : EventArgs
    {
      public ResetEventArgs(BaseInstrumentSettings<T> settings)
      {
        Settings = settings;
      }
      public BaseInstrumentSettings<T> Settings { get; }
    }
    
    public abstract void Write(XmlWriter writer);

    public abstract void Read(XmlReader reader);
    
    public event EventHandler<WellResetEventArgs> EvtWellReset;
    public event EventHandler<ResetEventArgs> EvtReset;
    
    /// <summary>
    /// Assigning a collection stores the reference as given and does not subscribe to its settings'
    /// events; Copy adds those subscriptions itself.
    /// </summary>
    public AlgorithmSettingsCollection<T> AlgorithmSettings
    {
      get => algoSettings;
      set
      {
        algoSettings = value;
        if (Notify)
        {
          SignalReset();
        }
      }
    }

    public InfoPlate Plate
    {
      get => plate;
      set
      {
        plate = value;
        if (Notify)
        {
          SignalReset();
        }
      }
    }

    protected void SignalReset()
    {
      EvtReset?.Invoke(this, new ResetEventArgs(this));
    }

    #region private and protected

    private AlgorithmSettingsCollection<T> algoSettings = new AlgorithmSettingsCollection<T>();
    private InfoPlate plate;
    private readonly enAnalysisInstrument instrument;
    /// <summary>
    /// Starts empty, so wells added before SetExperimentGuid is called must use Guid.Empty, or Add
    /// throws.
    /// </summary>
    private Guid experimentGuid = Guid.Empty;

    protected BaseInstrumentSettings(enAnalysisInstrument instrument)
    {
      AlgorithmSettings = new AlgorithmSettingsCollection<T>();
      Plate = new InfoPlate();
      this.instrument = instrument;
    }

    /// <summary>
    /// Snapshots the settings by integer well ID and clears them, which also unsubscribes them. It
    /// stores the new GUID before re-adding, because Add rejects any key whose GUID differs from
    /// experimentGuid. Example: wells (A,1) and (A,2) become (B,1) and (B,2) with the same settings
    /// objects.
    /// </summary>
    public void SetExperimentGuid(Guid experiment)
    {
      var existingSettings = AlgorithmSettings.Get().ToDictionary(x => x.Key.ID, x => x.Value);
      ClearSettings();
      experimentGuid = experiment;
      foreach (var setting in existingSettings)
      {
        Add(new WellIdentifier(experiment, setting.Key), setting.Value);
      }
    }

    /// <summary>
    /// With onlyIfMissing false, an existing entry is replaced and the old object is unsubscribed
    /// first, so it no longer raises EvtWellReset. With true, an existing entry is left untouched.
    /// </summary>
    private void Add(WellIdentifier wellID, T settings, bool onlyIfMissing)
    {
      if (wellID.ExperimentGuid != experimentGuid)
      {
        throw new ArgumentException("Wrong experiment!");
      }
      
      // Get returns the backing dictionary, so this cast gives a writable view of the collection.
      var algoSettings = this.AlgorithmSettings.Get() as Dictionary<WellIdentifier, T>;
      
      if (!algoSettings.ContainsKey(wellID))
      {
        algoSettings.Add(wellID, settings);
        // Both events go to one handler, so either kind of change on a well raises EvtWellReset.
        settings.EvtSettingChanged += OnWellSettingChanged;
        settings.EvtReset += OnWellSettingChanged;
      }
      else if (!onlyIfMissing)
      {
        algoSettings[wellID].EvtSettingChanged -= OnWellSettingChanged;
        algoSettings[wellID].EvtReset -= OnWellSettingChanged;
        algoSettings[wellID] = settings;
        settings.EvtSettingChanged += OnWellSettingChanged;
        settings.EvtReset += OnWellSettingChanged;
      }
    }

    public void Remove(WellIdentifier wellID)
    {
      var algoSettings = AlgorithmSettings.Get() as Dictionary<WellIdentifier, T>;
      if (algoSettings.ContainsKey(wellID))
      {
        algoSettings[wellID].EvtSettingChanged -= OnWellSettingChanged;
        algoSettings[wellID].EvtReset -= OnWellSettingChanged;
        algoSettings.Remove(wellID);
      }
    }

    /// <summary>
    /// Returns the well key whether or not it was added; an existing well keeps its old settings.
    /// </summary>
    public WellIdentifier AddIfMissing(int id, T settings)
    {
      var wellID = new WellIdentifier(experimentGuid, id);
      if (!Contains(wellID))
        Add(wellID, settings, true);
      return wellID;
    }

    public void AddIfMissing(WellIdentifier id, T settings)
    {
      Add(id, settings, true);
    }

    public WellIdentifier Add(int id, T settings)
    {
      var wellID = new WellIdentifier(experimentGuid, id);
      Add(wellID, settings, false);
      return wellID;
    }

    public void Add(WellIdentifier id, T settings)
    {
      Add(id, settings, false);
    }

    /// <summary>
    /// The well key is rebuilt from the current experiment GUID and the ID the event reports, not
    /// looked up in the dictionary.
    /// </summary>
    private void OnWellSettingChanged(object sender, BaseAlgorithmSettings.ResetEventArgs e)
    {
      EvtWellReset?.Invoke(sender, new WellResetEventArgs(instrument, new WellIdentifier(experimentGuid, e.Settings.ID), (T)e.Settings, e.LastChanged));
    }

    public void ClearSettings()
    {
      var algoSettings = AlgorithmSettings.Get() as Dictionary<WellIdentifier, T>;
      foreach (var well in algoSettings)
      {
        // Unsubscribing before the clear means removed objects stop raising EvtWellReset for this
        // instance.
        well.Value.EvtSettingChanged -= OnWellSettingChanged;
        well.Value.EvtReset -= OnWellSettingChanged;
      }
      algoSettings.Clear();
    }

    protected void WriteSettings(XmlWriter writer)
    {
      var settings = AlgorithmSettings.Get();
      writer.WriteStartElement("AlgorithmSettings");
      // The Count attribute tells readers such as ChannelSelectionSettings.Read how many algorithm
      // setting entries follow.
      writer.WriteAttributeString("Count", settings.Count.ToString());
      foreach (var setting in settings)
      {
        setting.Value.Write(writer);
      }

      writer.WriteEndElement();
    }

    public bool Contains(WellIdentifier id)
    {
      return AlgorithmSettings.Get()
               .ContainsKey(id);
    }

    /// <summary>
    /// After clearing its own wells, this instance takes the source's collection object itself, so
    /// both share one dictionary and the same settings objects. It then subscribes to each of them,
    /// so their changes also raise this instance's EvtWellReset. The collection and plate setters
    /// raise EvtReset when Notify is true.
    /// </summary>
    protected void Copy(BaseInstrumentSettings<T> source)
    {
      ClearSettings();
      AlgorithmSettings = source.AlgorithmSettings;
      foreach (var setting in AlgorithmSettings.Get())
      {
        setting.Value.EvtSettingChanged += OnWellSettingChanged;
        setting.Value.EvtReset += OnWellSettingChanged;
      }
      Plate = source.Plate;
      experimentGuid = source.experimentGuid;
    }

    public List<WellIdentifier> GetWells()
    {
      return AlgorithmSettings.Get().Keys.ToList();
    }

    /// <summary>
    /// Compares plate layout, then experiment GUID, then the well collections; other must not be
    /// null.
    /// </summary>
    public bool Equals(BaseInstrumentSettings<T> other)
    {
      if (Plate.PlateLayout != other.Plate.PlateLayout)
        return false;
      if (experimentGuid != other.experimentGuid)
        return false;

      return AlgorithmSettings.Equals(other.AlgorithmSettings);
    }

    #endregion
  }
}
