using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Results;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System.Threading.Tasks;
using System.Xml;

namespace Branelor.Multiwell.AnalyzerNodes
{
    /// <summary>
    /// Shared base for the cardio and nerve exporters. The results XML file is written here, while
    /// segment files and templates depend on the kind of cell and are left to subclasses.
    /// </summary>
    public abstract class BaseExportNode
    {
        // Type                         declaration order
        //------------------------------------------------
        // Member variables 
        //------------------------------------------------
        // Subroutines:                 AAA (AAA)
        //                              AAA (Virtual)
        //                              AAA (Abstract/MustOverride)
        //                              Public
        //                              Protected
        //                              Private
        //                              Event Handlers


        /// <summary>The analysis results.</summary>
        protected ResultsCompound results;

        /// <summary>The analyzer settings.</summary>
        protected AnalyzerSettingsCollection settings;

        /// <summary>
        /// Async task for writing segment files to a file.
        /// </summary>
        /// <param name="fileName">The output file based on which the cutout file names are created.</param>
        /// <returns></returns>
        public abstract Task ExportSegmentFilesAsync(string fileName);

        /// <summary>
        /// Async task for writing a template to a file.
        /// </summary>
        /// <param name="fileName">The output file name.</param>
        /// <param name="experiment">The experiment identifier.</param>
        /// <param name="well">The well identifier.</param>
        /// <returns></returns>
        public abstract Task ExportTemplate(string fileName, ExperimentIdentifier experiment, WellIdentifier well);


        /// <summary>
        /// The file is written on a thread-pool task, so the caller's thread is not blocked. An
        /// exception thrown while writing, for example from XmlWriter.Create on a bad path, is
        /// rethrown by this await.
        /// </summary>
        public async Task ExportResultsFileAsync(string fileName)
        {
            await Task.Factory.StartNew(() => ExportResultsInternal(fileName));
        }


        protected BaseExportNode(ResultsCompound results, AnalyzerSettingsCollection settings)
        {
            this.results = results;
            this.settings = settings;
        }


        /// <summary>
        /// Builds the document as a MultiwellAnalyzerResults root holding the settings and then a
        /// Results element. Readers of the file depend on this element order.
        /// </summary>
        private void ExportResultsInternal(string fileName)
        {
            var writerSettings     = new XmlWriterSettings();
            // Indentation keeps the file readable by people and has no effect on its content.
            writerSettings.Indent  = true;
            using (XmlWriter writer = XmlWriter.Create(fileName, writerSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("MultiwellAnalyzerResults");
                // The false flag is passed to the settings writer as it stands, and its meaning
                // lives in that writer.
                settings.Write(writer, false);
                writer.WriteStartElement("Results");
                results.Write(writer);
                writer.WriteEndElement(); // Results
                // Each WriteEndElement closes the most recently opened element, so these calls
                // must stay paired in reverse order with the start calls above.
                writer.WriteEndElement(); // MultiwellAnalyzerResults
                writer.WriteEndDocument();
                // Close() is not required since when Dispose() is called, Close() is implicitly called whenever the document is still open
            }
        }
    }
}
