// Stand-in for Syncfusion.Compression.Base (commercial, not served): CompressionLevel of the entries of a zip archive.
namespace Syncfusion.Compression
{
    public enum CompressionLevel
    {
        Normal
    }
}
