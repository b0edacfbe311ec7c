/*
 * Tracks which result, raw-data and cutout files belong to each dose name of an experiment. Doses
 * keeps the registration order, while a private dictionary maps each dose to its three file names;
 * Initialize and AddDose fill both together. For each file kind there are three getters: a
 * distinct list in dose order, a dose-to-name map, and a single lookup that throws when the dose
 * or its name is missing. Setters only change doses that are already registered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branelor.Multiwell.Settings
{
    public class AnalyzerSettingsFileInfo
    {
	    public string ExperimentName { get; set; }
        public List<string> Doses { get; }

        /// <summary>
        /// Keyed by dose name. All getters look up the same FileNameInfo objects, and the setters
        /// change them in place.
        /// </summary>
        private Dictionary<string, FileNameInfo> fileNameInfos;

        private class FileNameInfo
        {
		    public string ResultFile { get; set; } = null;
		    public string RawDataFile { get; set; } = null;
		    public string CutoutFile { get; set; } = null;

            public FileNameInfo() { }

            /// <summary>
            /// Derives the sibling names by swapping the extension of the result file. For example,
            /// exp.res gives exp.mwd and exp.mwc in the same folder.
            /// </summary>
            public FileNameInfo(string resultFile)
            {
                this.ResultFile = resultFile;
                this.RawDataFile = Path.ChangeExtension(resultFile, ".mwd");
                this.CutoutFile = Path.ChangeExtension(resultFile, ".mwc");
            }
        }

        public AnalyzerSettingsFileInfo()
        {
			this.fileNameInfos = new Dictionary<string, FileNameInfo>();
			this.Doses = new List<string>();
        }

		/// <summary>
		/// Registers doses with empty file entries, so the list getters return nothing until names
		/// are set. ExperimentName is left as it was, and a repeated dose makes Dictionary.Add
		/// throw.
		/// </summary>
		public void Initialize(IEnumerable<string> doses)
	    { 
		    this.fileNameInfos.Clear();
            this.Doses.Clear();
            this.Doses.AddRange(doses);

            foreach (var dose in doses)
            {
                this.fileNameInfos.Add(dose, new FileNameInfo());
            }
	    }
		
        public void Initialize(string resultFileName, IEnumerable<string> doses)
	    { 
		    // The experiment name is the result file's name without folder and extension.
		    this.ExperimentName = Path.GetFileNameWithoutExtension(resultFileName);
		    this.fileNameInfos.Clear();
		    this.Doses.Clear();
		    this.Doses.AddRange(doses);

		    foreach (var dose in doses)
            {
			    // Each dose gets its own FileNameInfo built from the same result file, so a later
			    // per-dose setter leaves the other doses untouched.
			    this.fileNameInfos.Add(dose, new FileNameInfo(resultFileName));
            }
	    }
	    
        public void AddDose(string resultFileName, string dose)
        {
            // A new dose is appended to Doses. A known dose keeps its position and only has its
            // file names replaced.
            if (!this.fileNameInfos.ContainsKey(dose))
            {
                this.fileNameInfos.Add(dose, new FileNameInfo(resultFileName));
                this.Doses.Add(dose);
                return;
            }
			// Replacing the whole entry also resets any raw-data or cutout name set earlier to the
			// names derived from resultFileName.
			this.fileNameInfos[dose] = new FileNameInfo(resultFileName);            
        }

        public IEnumerable<string> GetResultFileNames()
        {
            // Follows Doses order, drops doses with no name and removes repeats, so several doses
            // that share one result file yield it once.
            return this.Doses.Select(x => this.fileNameInfos[x].ResultFile).Where(x => !string.IsNullOrEmpty(x)).Distinct();
        }

        public Dictionary<string, string> GetResultFileNamesByDose()
        {
		    // Unlike the list getter, this includes every registered dose, even those whose name
		    // is null.
		    return this.fileNameInfos.ToDictionary(x => x.Key, x => x.Value.ResultFile);
	    }

	    public string GetResultFileName(string dose)
	    {
            if (!this.fileNameInfos.ContainsKey(dose))
            {
				throw new System.Exception($"Dose {dose} not registered");
			}

		    if (string.IsNullOrEmpty(this.fileNameInfos[dose].ResultFile))
		    {
				throw new System.Exception($"No result file registered for dose {dose}");
            }

		    return this.fileNameInfos[dose].ResultFile;
	    }

        public void SetResultFileNames(string fileName)
        {
            // Only the FileNameInfo objects change, not the dictionary, so setting values while
            // enumerating Keys is allowed.
            foreach (var dose in this.fileNameInfos.Keys)
            {
                this.SetResultFileName(fileName, dose);
            }
        }

        public void SetResultFileName(string fileName, string dose)
        {
            if (!this.fileNameInfos.ContainsKey(dose))
            {
                throw new System.Exception($"Dose {dose} not registered");
            }
            this.fileNameInfos[dose].ResultFile = fileName;
        }

        public IEnumerable<string> GetRawDataFileNames()
        {
            return this.Doses.Select(x => this.fileNameInfos[x].RawDataFile).Where(x => !string.IsNullOrEmpty(x)).Distinct();
	    }

	    public Dictionary<string, string> GetRawDataFileNamesByDose()
        {
			return this.fileNameInfos.ToDictionary(x => x.Key, x => x.Value.RawDataFile);
		}

	    /// <summary>
	    /// Inverts the raw-data map: for example, doses A and B sharing run.mwd give {run.mwd: [A,
	    /// B]}. Doses whose raw-data name is null are skipped.
	    /// </summary>
	    public Dictionary<string, List<string>> GetDosesByRawDataFileName()
	    {
		    Dictionary<string, List<string>> dosesByRawDataFileName = new Dictionary<string, List<string>>();
		    foreach (var keyValuePair in this.GetRawDataFileNamesByDose())
		    {	
			    if (keyValuePair.Value == null) continue;
			    
			    if (!dosesByRawDataFileName.ContainsKey(keyValuePair.Value))
			    {
				    dosesByRawDataFileName.Add(keyValuePair.Value, new List<string>());
			    }

			    dosesByRawDataFileName[keyValuePair.Value].Add(keyValuePair.Key);
		    }
		    return dosesByRawDataFileName;
	    }

	    public string GetRawDataFileName(string dose)
        {
            if (!this.fileNameInfos.ContainsKey(dose))
            {
                throw new System.Exception($"Dose {dose} not registered");
            }

		    if (string.IsNullOrEmpty(this.fileNameInfos[dose].RawDataFile))
		    {
				throw new System.Exception($"No raw data file registered for dose {dose}");
		    }
		
		    return this.fileNameInfos[dose].RawDataFile;
        }
        
        public void SetRawDataFileNames(string fileName)
        {
            foreach (var dose in this.fileNameInfos.Keys)
            {
                this.SetRawDataFileName(fileName, dose);
            }
        }

        public void SetRawDataFileName(string fileName, string dose)
        {
            if (!this.fileNameInfos.ContainsKey(dose))
                throw new System.Exception($"Dose {dose} not registered");
			this.fileNameInfos[dose].RawDataFile = fileName;
        }

	    public IEnumerable<string> GetCutoutFileNames()
	    {
		    return this.Doses.Select(x => this.fileNameInfos[x].CutoutFile).Where(x => !string.IsNullOrEmpty(x)).Distinct();
	    }

	    public Dictionary<string, string> GetCutoutFileNamesByDose()
	    {
		    return this.fileNameInfos.ToDictionary(x => x.Key, x => x.Value.CutoutFile);
	    }
	    
	    public string GetCutoutFileName(string dose)
        {
            if (!this.fileNameInfos.ContainsKey(dose))
            {
				throw new System.Exception($"Dose {dose} not registered");
			}

		    if (string.IsNullOrEmpty(this.fileNameInfos[dose].CutoutFile))
		    {
				throw new System.Exception($"No cutout file registered for dose {dose}");
		    }

		    return this.fileNameInfos[dose].CutoutFile;
        }
        
        public void SetCutoutFileNames(string fileName)
        {
            foreach (var dose in this.fileNameInfos.Keys)
            {
                this.SetCutoutFileName(fileName, dose);
            }
        }

        public void SetCutoutFileName(string fileName, string dose)
        {
            if (!this.fileNameInfos.ContainsKey(dose))
            {
                throw new System.Exception($"Dose {dose} not registered");
            }

            this.fileNameInfos[dose].CutoutFile = fileName;
        }
    }
}
