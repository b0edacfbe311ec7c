namespace Branelor.Multiwell.Settings
{
  /// <summary>
  /// Payload of a scanned code, one class per kind of data.
  /// </summary>
  public interface IScannerDataObject
  {
  }
}
