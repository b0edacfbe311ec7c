/*
 * Holds the input path, the recursive search flag and the application choice used when opening
 * files.
 */
namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    using Branelor.Multiwell.Settings;

    public class OpenFileSettings
    {
        public string InputPath { get; set; }
        public bool SearchInputPathRecursively { get; set; }
        public MultiwellSettings.enApplication Application { get; set; }
    }
}
