namespace Branelor.Multiwell.FileIO
{
	using Branelor.Multiwell.Settings;
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Handles file name generation
    /// </summary>
    public static class FileNameCreator
    {
        /// <summary>
        /// Generates a new file name.
        /// </summary>
        /// <param name="compoundName">Name of the compound.</param>
        /// <param name="settings">RecorderSettings</param>
        /// <param name="plateRegion">plate region (from 0..PlateRegions-1)</param>
        /// <param name="isMultiplex">true if recorder is multiplexing and plate region should appear in file name</param>
        /// <param name="isMultiRecording">true if recorder is multirecording and dose should appear in file name</param>
        /// <param name="doseName">Dose (once multirecording ramps up)</param>
        /// <returns>file name</returns>
        public static MultiwellFileName GenerateFileName(string compoundName, RecorderSettings settings, bool isMultiplex = false, int plateRegion = 0, bool isMultiRecording = false, string doseName = null)
        {
            // Builds one base path and derives all five companion files from it, so the related
            // files always share a name.
            var filenames = new MultiwellFileName();

            // Numbering starts at 1, and fileNumber is only added to the name when it is above 1,
            // unless a file-number affix is set.
            var fileNumber = 1;
            string filePath;
            
            // Tries increasing file numbers until neither the raw data file nor the results file
            // exists, so an existing recording is never overwritten.
            do
            {
                string fileName = GenerateFileNameInternal(compoundName, fileNumber++, settings, isMultiplex, plateRegion, isMultiRecording, doseName);
                fileName = ReplaceInvalidCharacters(fileName);

                // A backslash separator is appended directly to the path, so settings.Path is
                // expected without a trailing separator.
                filePath = settings.Path + @"\";
                filePath += fileName;
            }
            while (File.Exists(filePath + ".mwd") || File.Exists(filePath + ".mwr"));

            filenames.RawDataFile = filePath + ".mwd";
            filenames.RawDataFileH5 = filePath + ".h5";
            filenames.SettingsFile = filePath + ".mws";
            filenames.ResultsFile = filePath + ".mwr";
            filenames.CutoutsFile = filePath + ".mwc";

            return filenames;
        }

        /// <summary>
        /// Generates the file name preview.
        /// </summary>
        /// <param name="settings">RecordierSettings</param>
        /// <param name="isMultiplex">true if recordings are multiplexing</param>
        /// <param name="isMultiRecording">true if recorder is multi recording and rolling doses</param>
        public static string GenerateFileNamePreview(RecorderSettings settings, bool isMultiplex = false,bool isMultiRecording = false)
        {
            string fileName = GeneratePreviewInternal(settings, isMultiplex, isMultiRecording);
            fileName = ReplaceInvalidCharacters(fileName);

            // This condition is always true because the literal is not empty.
            if (".mwd".Length>0) 
            {
                fileName += ".mwd";
            }

            return fileName;
        }

        /// <summary>
        /// Generates the internal preview.
        /// </summary>
        /// <param name="settings">RecorderSettings</param>
        /// <param name="isMultiplex">true if recordings are multiplexing</param>
        /// <param name="isMultiRecording">true if roil dosing is currrently active</param>
        /// <returns>file name without extension</returns>
        private static string GeneratePreviewInternal(RecorderSettings settings,bool isMultiplex, bool isMultiRecording)
        {
            // generate auto affixes
            string prefix = GenerateAutoAffixPreview(settings.AutoFileNamePrefix);
            // The preview uses placeholder tokens in place of the real compound, region and dose
            // values, so it shows the name layout rather than a real name.
            string suffix = GenerateAutoAffixPreview(settings.AutoFileNameSuffix);

            // generate user input
            string core = (settings.AutoFileNameCore == RecorderSettings.enAutoFileNameCore.None ? settings.FileNameCore : settings.AutoFileNameCore.ToString());
            
            // combine core
            if (prefix.Length>0)
            {
                prefix += "_";
            }

            // auto generated name 
            core = ("CompoundID_" + core);

            if (isMultiplex)
            {
                core += "_PlateRegionID";
            }

            if (suffix.Length > 0)
            {
                core += "_";      
            }

            // The phase placeholder is added after the underscore that follows the core, so with a
            // suffix the result holds a double underscore.
            if (isMultiRecording)
            {
                suffix += "_RecordingPhaseID";
            }

            if (!string.IsNullOrEmpty(settings.SysavikSerialNumber))
            {
                return prefix + core + suffix + "_" + settings.SysavikSerialNumber;
            }
            else
            {
                return prefix + core + suffix;
            }
        }

        /// <summary>
        /// Generates the auto affix preview.
        /// </summary>
        /// <param name="affix">affix</param>
        /// <returns>string containing preview</returns>
        private static string GenerateAutoAffixPreview(RecorderSettings.enAutoFileNameAffix affix)
        {
            switch (affix)
            {
                case RecorderSettings.enAutoFileNameAffix.None:
                    return "";

                case RecorderSettings.enAutoFileNameAffix.AutoIncrement:
                    return MakeFileNumberString(1);

                case RecorderSettings.enAutoFileNameAffix.Date:
                    return DateString();

                case RecorderSettings.enAutoFileNameAffix.DateTime:
                    // Colons are replaced because ReplaceInvalidCharacters would otherwise turn
                    // them into underscores; the time format depends on the current culture.
                    return (DateString() + "_" + DateTime.Now.ToShortTimeString().Replace(':', '-'));

                case RecorderSettings.enAutoFileNameAffix.Time:
                    return DateTime.Now.ToShortTimeString().Replace(':', '-');

                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets a string representing the current date.
        /// </summary>
        /// <returns>string containing date</returns>
        private static string DateString()
        {
            // Month and day are zero-padded so the date reads yyyyMMdd, for example 2024, 3 and 7
            // give 20240307.
            string month = DateTime.Today.Month.ToString();

            if (month.Length == 1)
            {
                month = "0" + month;
            }

            string day = DateTime.Today.Day.ToString();

            if (day.Length == 1)
            {
                day = "0" + day;
            }

            return (DateTime.Today.Year.ToString() + month + day);
        }

        /// <summary>
        /// generates the internal file name.
        /// </summary>
        /// <param name="compoundName">Name of the compound.</param>
        /// <param name="fileNo">The file no.</param>
        /// <param name="settings">Recorder settigns</param>
        /// <param name="isMultiplex">true if recordings are currently multiplexing</param>
        /// <param name="regionID">The plate region ID.</param>
        /// <param name="isMultiRecording">true if roil dosing is currrently active</param>
        /// <param name="doseName">string containing dose</param>
        /// <returns>file name without extension</returns>
        private static string GenerateFileNameInternal(string compoundName, int fileNo, RecorderSettings settings, bool isMultiplex, int regionID, bool isMultiRecording, string doseName)
        {
            // generate auto affixes
            string prefix = GenerateAutoAffix(settings.AutoFileNamePrefix, fileNo);
            string suffix = GenerateAutoAffix(settings.AutoFileNameSuffix, fileNo);

            // generate user input
            string core = settings.FileNameCore;

            // combine core
            if (prefix.Length > 0)
            {
                prefix += "_";
            }

            // generate compound name if not given
            if (compoundName.Length == 0)
            {
                compoundName = "CompoundName";
            }

            // auto generated name starts with compoundname
            if (string.IsNullOrEmpty(core))
            {
                core = compoundName;
            }
            else
            {
                core = compoundName + "_" + core;
            }

            // append region info if multiplexing
            if (isMultiplex)
            {
                // Region IDs are 0-based, but the name shows them 1-based, so region 0 appears as
                // _1.
                core += "_" + (regionID + 1).ToString();
            }

            if (suffix.Length > 0)
            {
                core += "_";
            }

            // The number is only added on a name clash, and only when no affix already carries it,
            // so the first file keeps a plain name.
            if ((fileNo>1) && (settings.AutoFileNamePrefix!= RecorderSettings.enAutoFileNameAffix.AutoIncrement) && (settings.AutoFileNameSuffix != RecorderSettings.enAutoFileNameAffix.AutoIncrement))
            {
                suffix += "_";
                suffix += MakeFileNumberString(fileNo);
            }

            if (isMultiRecording && !string.IsNullOrEmpty(doseName))
            {
                suffix += "_";
                // µ is changed to u, because ReplaceInvalidCharacters would otherwise turn it into
                // an underscore and lose the unit.
                suffix += doseName.Replace('µ','u');
            }

            // The incubator serial number always comes last, after any dose.
            if (!string.IsNullOrEmpty(settings.SysavikSerialNumber))
            {
                return prefix + core + suffix + "_" + settings.SysavikSerialNumber;
            }
            else
            {
                return prefix + core + suffix;
            }
        }

        /// <summary>
        /// Generates the auto affix.
        /// </summary>
        /// <param name="affix">RecorderSettings.modes.AutoFileNameAffix</param>
        /// <param name="fileNo">file number</param>
        /// <returns>string with auto affix</returns>
        private static string GenerateAutoAffix(RecorderSettings.enAutoFileNameAffix affix, int fileNo)
        {
            switch (affix)
            {
                case RecorderSettings.enAutoFileNameAffix.None:
                    return "";

                case RecorderSettings.enAutoFileNameAffix.AutoIncrement:
                    return MakeFileNumberString(fileNo);

                case RecorderSettings.enAutoFileNameAffix.Date:
                    return DateString();

                case RecorderSettings.enAutoFileNameAffix.DateTime:
                    return (DateString() + "_" + DateTime.Now.ToShortTimeString().Replace(':', '-'));

                case RecorderSettings.enAutoFileNameAffix.Time:
                    return DateTime.Now.ToShortTimeString().Replace(':', '-');

                default:
                    return "";
            }
        }

        /// <summary>
        /// Makes the file number string.
        /// </summary>
        /// <param name="fileNo">file number</param>
        /// <returns>string with padded file number</returns>
        private static string MakeFileNumberString(int fileNo)
        {
            // Numbers are padded to three digits, so 7 gives 007, and from 1000 on they are
            // written unpadded, so 1000 gives 1000.
            if (fileNo < 1000)
            {
                return fileNo.ToString("000");
            }
            else
            {
                return fileNo.ToString();
            }
        }

        /// <summary>
        /// Makes sure the user can input anything he wants but a correct filename comes out.
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>new file name</returns>
        private static string ReplaceInvalidCharacters(string fileName)
        {
            // Anything other than ASCII letters, digits, underscore, hyphen or dot becomes an
            // underscore, one character at a time, so spaces and path separators cannot appear in
            // the name.
            Regex rgx = new Regex("[^a-zA-Z0-9_\\-\\.]");
            return rgx.Replace(fileName, "_");
        }

        /// <summary>
        /// Holds the five companion file paths that share one base name.
        /// </summary>
        public struct MultiwellFileName
        {
            public string RawDataFile { get; set; }
            public string RawDataFileH5 { get; set; }
            public string SettingsFile { get; set; }
            public string ResultsFile { get; set; }
            public string CutoutsFile { get; set; }
        }
    }
}
