namespace Branelor.CardioFileIO
{
  /// <summary>
  /// One data segment of a channel in a raw data file before version 5: samples one tick apart from
  /// the time stamp on.
  /// </summary>
  public class RawDataSegment
  {
    public int RecordingID { get; set; }
    public int ChID { get; set; }
    public long Tick { get; set; }
    public long TimeStamp { get; set; }
    public ushort[] Data { get; set; }
  }
}
