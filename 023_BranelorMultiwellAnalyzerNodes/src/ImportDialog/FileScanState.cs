/*
 * Tracks a scan in two phases, folders first and then the files found. State picks which list
 * GetNext walks, and LastScanned marks the position in that list. The caller sets both; GetNext
 * only reads them and returns the entry after LastScanned. It returns null at the end of the list,
 * when LastScanned is not in the list, or while the state is NotStarted or Finished.
 */
using System.Collections.Generic;

namespace Branelor.Multiwell.AnalyzerNodes.ImportDialog
{
    /// <summary>
    /// Statusklasse für den Dateisuchvorgang.
    /// </summary>
    class FileScanState
    {
        #region properties
        /// <summary>
        /// Der Status.
        /// </summary>
        public enState State { get; set; }

        /// <summary>
        /// Das zuletzt durchsuchte Verzeichnis oder gefundene Datei.
        /// </summary>
        public string LastScanned { get; set; }

        /// <summary>
        /// Zu durchsuchende Verzeichnisse.
        /// </summary>
        public List<string> FoldersToScan { get; set; }

        /// <summary>
        /// Gefundene Dateien.
        /// </summary>
        public List<string> FilesToScan { get; set; }
        #endregion

        #region constructor
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public FileScanState()
        {
            State = enState.NotStarted;
            LastScanned = string.Empty;
            FoldersToScan = new List<string>();
            FilesToScan = new List<string>();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Statusklasse zurücksetzen.
        /// </summary>
        public void Reset()
        {
            // The lists are cleared in place rather than replaced, so any reference to them held
            // elsewhere also sees them empty.
            State = enState.NotStarted;
            LastScanned = string.Empty;
            FoldersToScan.Clear();
            FilesToScan.Clear();
        }

        /// <summary>
        /// Abfragen des nächsten Verzeichnis oder der Datei in Abhängigkeit zum Status.
        /// </summary>
        /// <returns></returns>
        public string GetNext()
        {
            if ((State == enState.NotStarted) || (State == enState.Finished))
            {
                return null;
            }

            if (State == enState.Folders)
            {
                if (FoldersToScan.Count == 0)
                {
                    return null;
                }

                // An empty LastScanned means nothing has been scanned yet in this phase, so the
                // walk starts at the first entry.
                if (string.IsNullOrEmpty(LastScanned))
                {
                    return FoldersToScan[0];
                }

                // The position is found by comparing values, and FindIndex takes the first match,
                // so for duplicate entries [a, b, a] a LastScanned of a always yields b.
                var i = FoldersToScan.FindIndex(x => x == LastScanned);

                // With 3 entries, LastScanned at index 2 gives null as the end of the list; a
                // value not in the list gives -1 and also null.
                if ((i >= 0) && (i < (FoldersToScan.Count - 1)))
                {
                    return FoldersToScan[i + 1];
                }

                return null;
            }

            if (State == enState.Files)
            {
                if (FilesToScan.Count == 0)
                {
                    return null;
                }

                // When State changes from Folders to Files, LastScanned must be cleared; otherwise
                // a folder path is searched for among the files.
                if (string.IsNullOrEmpty(LastScanned))
                {
                    return FilesToScan[0];
                }

                var i = FilesToScan.FindIndex(x => x == LastScanned);

                if ((i >= 0) && (i < (FilesToScan.Count - 1)))
                {
                    return FilesToScan[i + 1];
                }

                return null;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Aufzählungstyp für den Suchstatus.
        /// </summary>
        #region Nested type: enState
        public enum enState
        {
            NotStarted,
            Folders,
            Files,
            Finished
        }
        #endregion
    }
}
