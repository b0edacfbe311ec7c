using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// Header of one recording in a raw data file before version 5: links to its data, trailer and
  /// the next header, its description and its channels by ID.
  /// </summary>
  public class RawDataRecordingHdr
  {
    public int RecordingID { get; set; }
    public long FPosRecordingData { get; set; }
    public long FPosRecordingTrailer { get; set; }
    public long FPosNextRecordingHdr { get; set; }
    public string RecordingTypeAS { get; set; }
    public string TimeStampAS { get; set; }
    public string DurationAS { get; set; }
    public string DoseAS { get; set; }
    public string Label { get; set; }
    public string Comment { get; set; }
    public PropertyStimulateExtSTG Stimulate { get; set; }
    public Dictionary<int, InfoChannel> Channels { get; } = new Dictionary<int, InfoChannel>();
  }
}
