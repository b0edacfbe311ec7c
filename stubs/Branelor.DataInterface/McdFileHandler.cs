// Stand-in for Branelor.DataInterface (the maker's library, not served): McdFileHandler, a raw data reader
// that also opens MC_Rack (.mcd) files with the MC_Rack configuration files of a folder. The MC_Rack format
// is the maker's and is not known here: OpenMcdFile refuses every file; raw data files open as with Reader.
using System.IO;
using Branelor.RawDataFileIO;
using Branelor.Tools;

namespace Branelor.DataInterface
{
    public class McdFileHandler : Reader
    {
        private readonly string pathToConfigFiles;

        public McdFileHandler(string pathToConfigFiles)
        {
            this.pathToConfigFiles = pathToConfigFiles;
        }

        public ResultTuple OpenMcdFile(ExperimentFileInfo file, bool readData, out string message)
        {
            message = "MC_Rack file " + Path.Combine(file.FileDirectory ?? "", file.FileName ?? "") + " (configuration files in "
                + pathToConfigFiles + ") cannot be read: the MC_Rack format is not supported.";
            return ResultTuple.CreateFailTuple(message);
        }
    }
}
