using System;

namespace Branelor.CardioFileIO
{
  /// <summary>
  /// File header of a raw data file before version 5, as RawDataReader reads it.
  /// </summary>
  public class RawDataFileHdr
  {
    public string Magic { get; set; }
    public int FileVersion { get; set; }
    public long FPosFirstRecordingHdr { get; set; }
    public enExperiment Experiment { get; set; }
    public enLayout Layout { get; set; }
    public long DateTicks { get; set; }
    public string FileType { get; set; }
    public string ProgramVersion { get; set; }
    public Guid Guid { get; set; }
    public string Comment { get; set; }
    public long CheckSum { get; set; }
  }
}
