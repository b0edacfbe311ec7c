using System.Collections.Generic;
using System.Linq;
using System.Xml;
using CT = Branelor.CardioTools;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// Holds analysis results by recording ID, then by channel ID. Getters return the stored lists
  /// for known IDs and new empty lists for unknown ones, so items added to those empty lists are
  /// not kept.
  /// </summary>
  public class Results
  {
    // Dictionary with recordings and channel data information
    protected Dictionary<int, Recording> recordings = new Dictionary<int, Recording>();

    public Results()
    { }

    /// <summary>
    /// An Average with From and To at -1 and Mean null is a placeholder from AddAverage. GetAverage
    /// treats a null Mean as no result.
    /// </summary>
    public class Average
    {
      // Start timestamp of averaging interval
      public long From { set; get; }

      // End timestamp of averaging interval
      public long To { set; get; }

      // Mean value of averaging interval
      public long[] Mean { set; get; }

      // Standard deviation of averaging interval
      public long[] StdDev { set; get; }

      // Number of averaging samples
      public int Samples { set; get; }

      /// <summary>
      /// Constructor
      /// </summary>
      public Average()
      {
        this.From = -1;
        this.To = -1;
        this.Mean = null;
        this.StdDev = null;
        this.Samples = 0;
      }
    }

    /// <summary>
    /// Class that holds different analysis results of one channel.
    /// </summary>
    protected class Channel
    {
      // Construcor
      public Channel()
      {
        NaPeaks = new List<CT.NaPeak>();
        Averages = new List<Average>();
        QTIntervalsFromAverage = new Dictionary<int, CT.QTIntervalAve>();
        QTIntervalsFromRawData = new Dictionary<int, CT.QTIntervalRaw>();
      }

      // Serialize Channel.
      private const int writeVersion = 2; // number of writing(!) version
      private const string name = "Channel";

      /// <summary>
      /// Writes ChID, NaPeaks and both QT dictionaries, each with a Count attribute. Averages are
      /// not written, which is why Read can keep them.
      /// </summary>
      public void Write(System.Xml.XmlWriter writer)
      {
        writer.WriteStartElement(name);
        // Version 2 writes separate QT elements. Read still accepts the version-1 element
        // "QTIntervals".
        writer.WriteAttributeString("Version", writeVersion.ToString());

        writer.WriteElementString("ChID", ChID.ToString());

        writer.WriteStartElement("NaPeaks");
        writer.WriteAttributeString("Count", NaPeaks.Count.ToString());
        foreach (var np in NaPeaks)
        {
          np.Write(writer);
        }
        writer.WriteEndElement();

        writer.WriteStartElement("QTIntervalsFromAverage");
        writer.WriteAttributeString("Count", QTIntervalsFromAverage.Count.ToString());
        foreach (CT.QTIntervalAve qtIv in QTIntervalsFromAverage.Values)
        {
          qtIv.Write(writer);
        }
        writer.WriteEndElement();

        writer.WriteStartElement("QTIntervalsFromRawData");
        writer.WriteAttributeString("Count", QTIntervalsFromRawData.Count.ToString());
        foreach (CT.QTIntervalRaw qtIv in QTIntervalsFromRawData.Values)
        {
          qtIv.Write(writer);
        }
        writer.WriteEndElement();

        writer.WriteEndElement(); // name
      }

      /// <summary>
      /// Expects the reader just before the Channel start tag; the first Read moves onto it.
      /// keepAverages keeps the existing averages, since the file carries none.
      /// </summary>
      public void Read(System.Xml.XmlReader reader, bool keepAverages = false)
      {
        reader.Read();

        // The return value is unused; the name check below does the validation.
        reader.IsStartElement();
        if (name != reader.Name)
        {
          throw new System.FieldAccessException("Results file: Cannot read channel data field.");
        }

        NaPeaks.Clear();
        if (!keepAverages)
        {
          Averages.Clear();
        }
        QTIntervalsFromAverage.Clear();
        QTIntervalsFromRawData.Clear();

        // A missing Version attribute is read as version 1.
        int version = 1; // set actual version of Channel in results data file
        if (reader.GetAttribute("Version") != null)
          version = int.Parse(reader.GetAttribute("Version"));

        while (reader.Read())
        {
          // if element is end of element: EndElement --> </MyOwnElement>
          if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          {
            break;
          }
          else
          {
            // Empty elements are skipped, so an element written as empty adds nothing.
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
              if ("ChID" == reader.Name)
              {
                ChID = int.Parse(reader.ReadString());
              }
              else if ("NaPeaks" == reader.Name)
              {
                // The Count attribute must be present, or int.Parse throws. Each item's Read
                // consumes its own element.
                int count = int.Parse(reader.GetAttribute("Count"));
                for (int i = 0; i < count; i++)
                {
                  CT.NaPeak np = new CT.NaPeak(-9);
                  np.Read(reader);
                  NaPeaks.Add(np);

                }
              }
              else if ("QTIntervals" == reader.Name && version == 1)
              {
                int count = int.Parse(reader.GetAttribute("Count"));
                for (int i = 0; i < count; i++)
                {
                  CT.QTIntervalAve qt = new CT.QTIntervalAve(-9);
                  qt.Read(reader);
                  // Add throws when two items share an Index.
                  QTIntervalsFromAverage.Add(qt.Index, qt);
                }
              }
              else if ("QTIntervalsFromAverage" == reader.Name && version > 1)
              {
                int count = int.Parse(reader.GetAttribute("Count"));
                for (int i = 0; i < count; i++)
                {
                  CT.QTIntervalAve qt = new CT.QTIntervalAve(-9);
                  qt.Read(reader);
                  QTIntervalsFromAverage.Add(qt.Index, qt);
                }
              }
              else if ("QTIntervalsFromRawData" == reader.Name && version > 1)
              {
                int count = int.Parse(reader.GetAttribute("Count"));
                for (int i = 0; i < count; i++)
                {
                  CT.QTIntervalRaw qt = new CT.QTIntervalRaw();
                  qt.Read(reader);
                  QTIntervalsFromRawData.Add(qt.Index, qt);
                }
              }
            }
          }
        }
      }

      // Channel ID
      public int ChID { get; set; }

      // Peak detection results (no 2D)
      public List<CT.NaPeak> NaPeaks { get; }

      // List of calculated averages
      public List<Average> Averages { get; }

      // QT results from averages.
      public Dictionary<int, CT.QTIntervalAve> QTIntervalsFromAverage { get; }

      // QT results from raw data.
      public Dictionary<int, CT.QTIntervalRaw> QTIntervalsFromRawData { get; }

    }
    /// <summary>
    /// Class that holds different analysis results of one recording.
    /// </summary>
    protected class Recording
    {
      // Construcor
      public Recording()
      {
        Channels = new Dictionary<int, Channel>();
        NaPeaks2D = new List<CT.NaPeak2D>();
        PropagationPaths = new List<CT.PropagationPath>();
      }

      // Serialize Recording.
      private const string name = "Recording";

      /// <summary>
      /// Writes RecordingID, the Channels and NaPeaks2D. PropagationPaths are neither written nor
      /// read back.
      /// </summary>
      public void Write(System.Xml.XmlWriter writer)
      {
        writer.WriteStartElement(name);

        writer.WriteElementString("RecordingID", RecordingID.ToString());

        writer.WriteStartElement("Channels");
        writer.WriteAttributeString("Count", Channels.Count.ToString());
        foreach (int key in Channels.Keys)
        {
          Channels[key].Write(writer);
        }
        writer.WriteEndElement();

        writer.WriteStartElement("NaPeaks2D");
        writer.WriteAttributeString("Count", NaPeaks2D.Count.ToString());
        foreach (CT.NaPeak2D np2d in NaPeaks2D)
        {
          np2d.Write(writer);
        }
        writer.WriteEndElement();

        writer.WriteEndElement(); // name
      }

      /// <summary>
      /// Adds to the existing contents without clearing them first.
      /// </summary>
      public void Read(System.Xml.XmlReader reader)
      {
        reader.Read();

        reader.IsStartElement();
        if (name != reader.Name)
        {
          throw new System.FieldAccessException("Results file: Cannot read recording data field.");
        }

        while (reader.Read())
        {
          // if element is end of element: EndElement --> </MyOwnElement>
          if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name)
          {
            break;
          }
          else
          {
            if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
            {
              if ("RecordingID" == reader.Name)
              {
                RecordingID = int.Parse(reader.ReadString());
              }
              else if ("Channels" == reader.Name)
              {
                int count = int.Parse(reader.GetAttribute("Count"));
                for (int i = 0; i < count; i++)
                {
                  Channel ch = new Channel();
                  ch.Read(reader);
                  // Keyed by the ChID read from the file, so a channel ID that is already present
                  // makes Add throw.
                  Channels.Add(ch.ChID, ch);

                }
              }
              else if ("NaPeaks2D" == reader.Name)
              {
                int count = int.Parse(reader.GetAttribute("Count"));
                for (int i = 0; i < count; i++)
                {
                  CT.NaPeak2D np2d = new CT.NaPeak2D();
                  np2d.Read(reader);
                  NaPeaks2D.Add(np2d);
                }
              }
            }
          }
        }
      }

      // Recording ID
      public int RecordingID { get; set; }

      // Dictionary with channel analysis results
      public Dictionary<int, Channel> Channels { get; }

      // Peak detection results (no 2Ds)
      public List<CT.NaPeak2D> NaPeaks2D { get; }

      // List with propagation paths
      public List<CT.PropagationPath> PropagationPaths { get; }

      /// <summary>
      /// Clears all measurement results of this object.
      /// </summary>
      public void Clear()
      {
        Channels.Clear();
        NaPeaks2D.Clear();
        PropagationPaths.Clear();
      }
    }

    /// <summary>
    /// Clears all analysis results.
    /// </summary>
    public void Clear()
    {
      recordings.Clear();
    }

    /// <summary>
    /// Clears all measurement results from a given recording.
    /// </summary>
    /// <param name="recordingID"></param>
    public void Clear(int recordingID)
    {
      // Throws KeyNotFoundException for an unknown recording. The recording entry stays, with
      // empty contents.
      recordings[recordingID].Clear();
    }

    /// <summary>
    /// Adds a recording and channel data entry.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chIDs"></param>
    public void AddRecording(int recordingID, IReadOnlyCollection<int> chIDs)
    {
      // An existing recording is left unchanged, and the given channel IDs are not added to it.
      // Duplicate IDs in chIDs are ignored.
      if (!recordings.ContainsKey(recordingID))
      {
        recordings.Add(recordingID, new Recording());
        recordings[recordingID].RecordingID = recordingID;
        foreach (int chID in chIDs)
        {
          if (!recordings[recordingID].Channels.ContainsKey(chID))
          {
            recordings[recordingID].Channels.Add(chID, new Channel());
            recordings[recordingID].Channels[chID].ChID = chID;
          }
        }
      }
    }

    /// <summary>
    /// Checks if recording exists in results class.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <returns></returns>
    public bool HasRecording(int recordingID)
    {
      return recordings.ContainsKey(recordingID);
    }

    /// <summary>
    /// Gets all recording ID's.
    /// </summary>
    /// <returns></returns>
    public List<int> GetRecordingIDs()
    {
      List<int> recordingIDs = new List<int>();
      foreach (int key in recordings.Keys)
        recordingIDs.Add(key);
      return recordingIDs;
    }

    /// <summary>
    /// Gets the ch ID's of the xth recording.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <returns></returns>
    public List<int> GetChIDs(int recordingID)
    {
      List<int> chIDs = new List<int>();
      if (recordings.ContainsKey(recordingID))
      {
        foreach (int key in recordings[recordingID].Channels.Keys)
          chIDs.Add(key);
      }
      return chIDs;
    }

    /// <summary>
    /// Adds a peak detection result to a given channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <param name="naPeak"></param>
    public void AddNaPeak(int recordingID, int chID, CT.NaPeak naPeak)
    {
      // A peak for an unknown recording or channel is dropped without notice.
      if (Exists(recordingID, chID))
      {
        recordings[recordingID].Channels[chID].NaPeaks.Add(naPeak);
      }
    }

    /// <summary>
    /// Gets all peak detection results of a given channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public List<CT.NaPeak> GetNaPeaks(int recordingID, int chID)
    {
      if (Exists(recordingID, chID))
      {
        return recordings[recordingID].Channels[chID].NaPeaks;
      }
      else
      {
        return new List<CT.NaPeak>();
      }
    }

    /// <summary>
    /// Adds an average placeholder to the average list of a channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns> Returns the index of the added average in the Average list.</returns>
    public int AddAverage(int recordingID, int chID)
    {
      if (Exists(recordingID, chID))
      {
        recordings[recordingID].Channels[chID].Averages.Add(new Average());
        // The returned index is the one SetAverage expects. -1 means the recording or channel is
        // unknown.
        return recordings[recordingID].Channels[chID].Averages.Count - 1;
      }
      return -1;
    }

    /// <summary>
    /// Under a specific index fills the average with data.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <param name="index"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <param name="mean"></param>
    /// <param name="stdDev"></param>
    /// <param name="samples"></param>
    public void SetAverage(int recordingID, int chID, int index, long from, long to, long[] mean, long[] stdDev, int samples)
    {
      // Replaces the placeholder with a new Average. An index at or beyond the count is ignored.
      if (Exists(recordingID, chID) && (index < recordings[recordingID].Channels[chID].Averages.Count))
      {
        Average ave = new Average();
        ave.From = from;
        ave.To = to;
        ave.Mean = mean;
        ave.StdDev = stdDev;
        ave.Samples = samples;
        recordings[recordingID].Channels[chID].Averages[index] = ave;
      }
    }

    /// <summary>
    /// Gets the number of averages inside the averages list.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public int GetAverageCount(int recordingID, int chID)
    {
      if (Exists(recordingID, chID))
      {
        return recordings[recordingID].Channels[chID].Averages.Count;
      }
      return -1;
    }

    /// <summary>
    /// Gets the specific average of a channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public Average GetAverage(int recordingID, int chID, int index)
    {
      if (Exists(recordingID, chID) && (index < recordings[recordingID].Channels[chID].Averages.Count) &&
          (recordings[recordingID].Channels[chID].Averages[index].Mean != null))
      {
        return recordings[recordingID].Channels[chID].Averages[index];
      }
      return null;
    }

    /// <summary>
    /// Gets the first average of a channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public Average GetAverage(int recordingID, int chID)
    {
      if (Exists(recordingID, chID) && (recordings[recordingID].Channels[chID].Averages.Count > 0) &&
          (recordings[recordingID].Channels[chID].Averages[0].Mean != null))
      {
        return recordings[recordingID].Channels[chID].Averages[0];
      }
      return null;
    }

    /// <summary>
    /// Places the calulated qt interval from average in the result storage dictionary.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <param name="qtInterval"></param>
    public void SetQTFromAverage(int recordingID, int chID, CT.QTIntervalAve qtInterval)
    {
      if (Exists(recordingID, chID))
      {
        // The indexer overwrites any entry with the same Index instead of throwing.
        recordings[recordingID].Channels[chID].QTIntervalsFromAverage[qtInterval.Index] = qtInterval;
      }
    }

    /// <summary>
    /// Gets the calculated qt interval from average of specific channel (the last calculated qt interval)
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public CT.QTIntervalAve GetQTFromAverage(int recordingID, int chID)
    {
      if (Exists(recordingID, chID) && (recordings[recordingID].Channels[chID].QTIntervalsFromAverage.Count > 0))
      {
        // Returns the last value in the dictionary's enumeration order.
        return recordings[recordingID].Channels[chID].QTIntervalsFromAverage.Values.Last();
      }
      return null;
    }

    /// <summary>
    /// Gets the calculated qt interval from average of specific channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public CT.QTIntervalAve GetQTFromAverage(int recordingID, int chID, int qtIndex)
    {
      if (Exists(recordingID, chID) && recordings[recordingID].Channels[chID].QTIntervalsFromAverage.ContainsKey(qtIndex))
      {
        return recordings[recordingID].Channels[chID].QTIntervalsFromAverage[qtIndex];
      }
      return null;
    }

    /// <summary>
    /// Places the calulated qt interval from raw data in the result storage dictionary.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <param name="qtInterval"></param>
    public void SetQTFromRawData(int recordingID, int chID, CT.QTIntervalRaw qtInterval)
    {
      if (Exists(recordingID, chID))
      {
        recordings[recordingID].Channels[chID].QTIntervalsFromRawData[qtInterval.Index] = qtInterval;
      }
    }

    /// <summary>
    /// Gets the calculated qt interval from raw data of specific channel (the last calculated qt interval)
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public CT.QTIntervalRaw GetQTFromRawData(int recordingID, int chID)
    {
      if (Exists(recordingID, chID) && (recordings[recordingID].Channels[chID].QTIntervalsFromRawData.Count > 0))
      {
        // Returns the last value in the dictionary's enumeration order.
        return recordings[recordingID].Channels[chID].QTIntervalsFromRawData.Values.Last();
      }
      return null;
    }

    /// <summary>
    /// Gets the calculated qt interval from raw data of specific channel.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="chID"></param>
    /// <returns></returns>
    public CT.QTIntervalRaw GetQTFromRawData(int recordingID, int chID, int qtIndex)
    {
      if (Exists(recordingID, chID) && recordings[recordingID].Channels[chID].QTIntervalsFromRawData.ContainsKey(qtIndex))
      {
        return recordings[recordingID].Channels[chID].QTIntervalsFromRawData[qtIndex];
      }
      return null;
    }

    /// <summary>
    /// Adds a 2D peak detection result to the recording class.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="naPeak2D"></param>
    public void AddNaPeak2D(int recordingID, CT.NaPeak2D naPeak2D)
    {
      if (Exists(recordingID))
      {
        recordings[recordingID].NaPeaks2D.Add(naPeak2D);
      }
    }

    /// <summary>
    /// If a peak detection result with specific timestamp exist in the recording class it
    /// gets replaced by the new given one.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="timeStamp"></param>
    /// <param name="newNaPeak2D"></param>
    /// <returns></returns>
    public bool TryReplaceNaPeak2D(int recordingID, long timeStamp, CT.NaPeak2D newNaPeak2D)
    {
      // Only the first peak with a matching timestamp is replaced, and it keeps its position in
      // the list.
      if (Exists(recordingID))
      {
        int index = -1;
        for (int np2dInd = 0; np2dInd < recordings[recordingID].NaPeaks2D.Count; np2dInd++)
        {
          if (recordings[recordingID].NaPeaks2D[np2dInd].TimeStamp == timeStamp)
          {
            index = np2dInd;
            break;
          }
        }
        if (index >= 0)
        {
          recordings[recordingID].NaPeaks2D.RemoveAt(index);
          recordings[recordingID].NaPeaks2D.Insert(index, newNaPeak2D);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets all 2D peak detection results from the recording class.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <returns></returns>
    public List<CT.NaPeak2D> GetNaPeaks2D(int recordingID)
    {
      if (Exists(recordingID))
      {
        return recordings[recordingID].NaPeaks2D;
      }
      else
      {
        return new List<CT.NaPeak2D>();
      }
    }

    /// <summary>
    /// Gets the pacemake Ids.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <returns></returns>
    public List<int> GetPaceMakerIDs(int recordingID)
    {
      if (Exists(recordingID))
      {
        // Holds distinct IDs in the order they first appear.
        List<int> pmIDs = new List<int>();
        foreach (var np2d in recordings[recordingID].NaPeaks2D)
        {
          if (!pmIDs.Contains(np2d.PaceMakerID))
          {
            pmIDs.Add(np2d.PaceMakerID);
          }
        }
        return pmIDs;
      }
      else
      {
        return new List<int>();
      }
    }

    /// <summary>
    /// Gets the 2D peak detection results from the recording class for specific pace maker ID
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="paceMakerID"></param>
    /// <returns></returns>
    public List<CT.NaPeak2D> GetNaPeaks2D(int recordingID, int paceMakerID)
    {
      if (Exists(recordingID))
      {
        List<CT.NaPeak2D> np2ds = new List<CT.NaPeak2D>();
        for (int np2dInd = 0; np2dInd < recordings[recordingID].NaPeaks2D.Count; np2dInd++)
        {
          if (recordings[recordingID].NaPeaks2D[np2dInd].PaceMakerID == paceMakerID)
          {
            np2ds.Add(recordings[recordingID].NaPeaks2D[np2dInd]);
          }
        }
        return np2ds;
      }
      else
      {
        return new List<CT.NaPeak2D>();
      }
    }

    /// <summary>
    /// Gets specific 2D peak detection result from the recording class.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="timeStamp"></param>
    /// <returns></returns>
    public CT.NaPeak2D GetNaPeak2D(int recordingID, long timeStamp)
    {
      // An unknown recording or timestamp returns a new default NaPeak2D, never null.
      CT.NaPeak2D np2d = new CT.NaPeak2D();
      if (Exists(recordingID))
      {
        foreach (var peak in recordings[recordingID].NaPeaks2D)
        {
          if (peak.TimeStamp == timeStamp)
          {
            np2d = peak;
            break;
          }
        }
        return np2d;
      }
      return np2d;
    }

    /// <summary>
    /// Adds a propagation path to the recording class.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <param name="path"></param>
    public void AddPropagationPath(int recordingID, CT.PropagationPath path)
    {
      if (Exists(recordingID))
      {
        recordings[recordingID].PropagationPaths.Add(path);
      }
    }

    /// <summary>
    /// Gets all propagation paths from the recording class.
    /// </summary>
    /// <param name="recordingID"></param>
    /// <returns></returns>
    public List<CT.PropagationPath> GetPropagationPath(int recordingID)
    {
      if (Exists(recordingID))
      {
        return recordings[recordingID].PropagationPaths;
      }
      else
      {
        return new List<CT.PropagationPath>();
      }
    }

    /// <summary>
    /// Guards every per-channel access so unknown IDs never reach the dictionary indexers.
    /// </summary>
    private bool Exists(int recordingID, int chID)
    {
      return (recordings.ContainsKey(recordingID) && recordings[recordingID].Channels.ContainsKey(chID));
    }

    private bool Exists(int recordingID)
    {
      return recordings.ContainsKey(recordingID);
    }
  }
}
