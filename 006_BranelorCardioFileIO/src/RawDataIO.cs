namespace Branelor.CardioFileIO
{
  /// <summary>
  /// What reader and writer of the fixed-width text fields share: the line end that closes a field
  /// and the width of a comment field.
  /// </summary>
  public class RawDataIO
  {
    protected const string eol = "\r\n";
    protected const int fieldCommentSize = 500;
  }
}
