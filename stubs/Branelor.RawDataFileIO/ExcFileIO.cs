// Stand-in for Branelor.RawDataFileIO (the maker's library, not served): ExcFileIO, the error of opening or
// reading a raw data file.
using System;

namespace Branelor.RawDataFileIO
{
    public class ExcFileIO : Exception
    {
        public ExcFileIO(string message)
            : base(message)
        {
        }
    }
}
