// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): InfoFile, the magic (file ID) and
// version that open a raw data file.
namespace Branelor.RawDataFileIO
{
    public class InfoFile
    {
        public string Magic { get; }
        public int Version { get; }

        public InfoFile(string magic, int version)
        {
            Magic = magic;
            Version = version;
        }
    }
}
