// Stand-in for Branelor.DataInterface (the maker's library, not served): ExperimentFileInfo, where an
// experiment file lies (folder and file name).
namespace Branelor.DataInterface
{
    public class ExperimentFileInfo
    {
        public string FileDirectory { get; set; }
        public string FileName { get; set; }
    }
}
