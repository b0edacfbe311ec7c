// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): FileHeader, what a file says of
// itself (array, date, program, file GUID, comment; magic, layout, serial number and version as the writer set them).
using System;

namespace Branelor.RawDataFileIO
{
    public class FileHeader
    {
        public string MeaName { get; set; }
        public long DateTicks { get; set; }
        public string ProgramName { get; set; }
        public string ProgramVersion { get; set; }
        public Guid Guid { get; set; }
        public string Comment { get; set; }
        public long CheckSum { get; set; }
        public DateTime Date { get; set; }
        public string Magic { get; set; }
        public string MeaLayout { get; set; }
        public string MeaSN { get; set; }
        public int FileVersion { get; set; }
    }
}
