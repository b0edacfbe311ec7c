/*
 * Defines pipetting script snippets: text fragments tagged with a category, stored as files with a
 * fixed header, and managed as built-in defaults plus user overrides. PipetScriptSnippet holds the
 * text and works out its target pipette again each time the text changes. ScriptSnippetCollection
 * maps each category to one snippet. PipetScriptSnippetHandler keeps three collections: the active
 * Snippets, the untouched defaults, and the customs. It loads custom files at construction, routes
 * every edit through UpdateSnippet, and writes the customs back to disk, deleting files for
 * categories that are no longer custom. It also joins several active snippets into one preparation
 * script.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.Settings.Pipetting
{
    /// <summary>
    /// One snippet: its text, category, header versions and a flag for user overrides; Name and
    /// Description come only from the category.
    /// </summary>
    public class PipetScriptSnippet
    {
        /// <summary>
        /// Unknown has no name or description, no default snippet, and is used by LoadFromFile to
        /// mean "accept any category".
        /// </summary>
        public enum enSnippetCategory
        {
            Unknown,
            SetupApplicationSingle,
            SetupApplicationMulti,
            SetupPreparation,
            PipetSingle,
            PipetMulti,
            DefineCompounds,
            DiluentDistributionSingle,
            DiluentDistributionMulti,
            PerformDilutionSingle,
            PerformDilutionMulti
        }

        /// <summary>
        /// Worked out from the snippet text by SetTargetPipette rather than declared in the file
        /// header.
        /// </summary>
        public enum enSnippetPipette
        {
            None,
            Single,
            Multi,
            Both
        }

        private string snippet;

        /// <summary>
        /// Always written to the file header by Write and given to new snippets; Read replaces
        /// Version with the value parsed from the file.
        /// </summary>
        private const int writeVersion = 2;

        /// <summary>
        /// Public setter, but any later assignment to Snippet recomputes this and overwrites a
        /// manually set value.
        /// </summary>
        public enSnippetPipette TargetPipette { get; set; }

        public enSnippetCategory Category { get; }

        /// <summary>
        /// Setting the text always recomputes TargetPipette, so the two stay consistent.
        /// </summary>
        public string Snippet
        {
            get
            {
                return this.snippet;
            }
            set
            {
                this.snippet = value;
                this.SetTargetPipette();
            }
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public int Version { get; private set; }

        public decimal ApiVersion { get; }

        public bool IsCustom { get; set; }

        /// <summary>
        /// The text must not be null, because the Snippet setter calls Contains on it.
        /// </summary>
        public PipetScriptSnippet(string snippet, enSnippetCategory category, decimal apiVersion)
        {
            this.Snippet = snippet;
            this.Category = category;
            this.Version = writeVersion;
            this.ApiVersion = apiVersion;
            this.CreateNameAndDescription();
        }

        /// <summary>
        /// For Unknown no case matches, so Name and Description stay null and ToString returns
        /// null.
        /// </summary>
        private void CreateNameAndDescription()
        {
            switch (Category)
            {
                case enSnippetCategory.SetupApplicationSingle:
                    Name = "Setup Application (Single)";
                    Description = "Application script setup with the 1-channel pipette";
                    break;
                case enSnippetCategory.SetupApplicationMulti:
                    Name = "Setup Application (Multi)";
                    Description = "Application script setup with the 8-channel pipette";
                    break;
                case enSnippetCategory.SetupPreparation:
                    Name = "Setup Preparation";
                    Description = "Preparation script setup";
                    break;
                case enSnippetCategory.PipetSingle:
                    Name = "Apply to MEA (Single)";
                    Description = "Apply dose to MEA plate with the 1-channel pipette";
                    break;
                case enSnippetCategory.PipetMulti:
                    Name = "Apply to MEA (Multi)";
                    Description = "Apply dose to MEA plate with the 8-channel pipette";
                    break;
                case enSnippetCategory.DefineCompounds:
                    Name = "Compounds & Wells";
                    Description = "Define compounds and their well positions";
                    break;
                case enSnippetCategory.DiluentDistributionSingle:
                    Name = "Distribute Diluent (Single)";
                    Description = "Distribute diluent with the 1-channel pipette";
                    break;
                case enSnippetCategory.DiluentDistributionMulti:
                    Name = "Distribute Diluent (Multi)";
                    Description = "Distribute diluent with the 8-channel pipette";
                    break;
                case enSnippetCategory.PerformDilutionSingle:
                    Name = "Dilution Series (Single)";
                    Description = "Create dilution series with the 1-channel pipette";
                    break;
                case enSnippetCategory.PerformDilutionMulti:
                    Name = "Dilution Series (Multi)";
                    Description = "Create dilution series with the 8-channel pipette";
                    break;
            }
        }

        /// <summary>
        /// Plain substring search of the whole text, so matches inside comments count too. Example:
        /// text with both "pipette_single" and "pipette_multi" gives Both, only "pipette_multi"
        /// gives Multi, and neither gives None.
        /// </summary>
        private void SetTargetPipette()
        {
            bool isSingle = this.Snippet.Contains("pipette_single");
            bool isMulti = this.Snippet.Contains("pipette_multi");
            if (isSingle)
            {
                TargetPipette = isMulti ? enSnippetPipette.Both : enSnippetPipette.Single;
            }
            else
            {
                TargetPipette = isMulti ? enSnippetPipette.Multi : enSnippetPipette.None;
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Throws ArgumentException for a missing file; any header problem surfaces as an
        /// ArgumentException from CreateSnippetFromHeader.
        /// </summary>
        public static PipetScriptSnippet Read(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new ArgumentException($"Filename {fileName} does not exist!");
            }

            return CreateSnippetFromHeader(File.ReadAllLines(fileName));
        }

        /// <summary>
        /// Expects the layout Write produces: lines[0] and lines[5] are not checked (Write puts
        /// triple quotes there), lines[1] to lines[4] hold the marker, Version, API Version and
        /// Category, lines[6] must be empty, and the body starts at lines[7].
        /// </summary>
        private static PipetScriptSnippet CreateSnippetFromHeader(string[] lines)
        {
            if (lines.Length < 7)
            {
                throw new ArgumentException("Not enough lines to parse header");
            }

            if (lines[1].StartsWith($"MEA Xpress Script Snippet") == false)
            {
                throw new ArgumentException($"Invalid snippet header");
            }

            Match versionMatch = Regex.Match(lines[2], @"Version:\s*(\d+)");
            if (versionMatch.Success == false)
            {
                throw new ArgumentException("Invalid snippet header: Version missing in line 2");
            }
            int version = int.Parse(versionMatch.Groups[1].Value.Trim());

            // Only the leading digits are captured and later turned into a decimal, so the API
            // version is read as a whole number.
            Match apiVersionMatch = Regex.Match(lines[3], @"API Version:\s*(\d+)");
            if (apiVersionMatch.Success == false)
            {
                throw new ArgumentException("Invalid snippet header: API Version missing in line 3");
            }
            int apiVersion = int.Parse(apiVersionMatch.Groups[1].Value.Trim());

            Match categoryMatch = Regex.Match(lines[4], @"Category:(.+)");
            if (categoryMatch.Success == false)
            {
                throw new ArgumentException("Invalid snippet header: Category missing in line 5");
            }
            // Enum.TryParse is case-sensitive and also accepts a numeric value, so "Category: 3"
            // parses as SetupPreparation; "Unknown" is accepted as well.
            if (Enum.TryParse(categoryMatch.Groups[1].Value.Trim(), out enSnippetCategory category) == false)
            {
                throw new ArgumentException("Invalid snippet header: Unknown target in line 5!");
            }

            if (lines[6].Length > 0)
            {
                throw new ArgumentException("Header has to be followed by an empty line!");
            }
            // Body lines are joined with Environment.NewLine, so the original line endings are
            // normalised and a trailing newline in the file is dropped.
            string snippetText = string.Join(Environment.NewLine, lines.Skip(7));
            // The object initializer runs after the constructor, replacing its writeVersion with
            // the version from the file.
            return new PipetScriptSnippet(snippetText, category, (decimal)apiVersion)
            {
                Version = version
            };
        }

        /// <summary>
        /// Overwrites the file. The header always carries writeVersion, not this instance's
        /// Version. The API version uses the invariant culture so the decimal separator does not
        /// depend on locale.
        /// </summary>
        public void Write(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                writer.WriteLine("\"\"\"");
                writer.WriteLine("MEA Xpress Script Snippet");
                writer.WriteLine("Version: " + writeVersion.ToString());
                writer.WriteLine("API Version: " + ApiVersion.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("Category: " + Category.ToString());
                writer.WriteLine("\"\"\"");
                writer.WriteLine();

                // Write rather than WriteLine, so the body is stored exactly as held without an
                // extra trailing newline.
                writer.Write(this.Snippet);
            }
        }

        /// <summary>
        /// Copies into this existing object so references to it see the change; Category and
        /// ApiVersion are get-only and are not copied.
        /// </summary>
        public void Copy(PipetScriptSnippet other)
        {
            TargetPipette = other.TargetPipette;
            Name = other.Name;
            Description = other.Description;
            IsCustom = other.IsCustom;
            // This setter recomputes TargetPipette from the copied text, replacing the value
            // assigned above.
            Snippet = other.Snippet;
            Version = other.Version;
        }
    }

    /// <summary>
    /// At most one snippet per category, because the private Add assigns through the indexer and
    /// replaces an earlier entry instead of throwing.
    /// </summary>
    public class ScriptSnippetCollection: Dictionary<PipetScriptSnippet.enSnippetCategory, PipetScriptSnippet>
    {
        private readonly int apiVersion;

        /// <summary>
        /// The parameterless constructor always gives apiVersion 2, so the branch always runs and
        /// all ten non-Unknown categories are filled; indexing with Unknown throws
        /// KeyNotFoundException.
        /// </summary>
        public static ScriptSnippetCollection CreateDefault()
        {
            var collection = new ScriptSnippetCollection();

            if (collection.apiVersion == 2)
            {
                collection.Add(PipetScriptSnippetLibraryApiV2.GetDefaultPreparationSetup());
                collection.Add(PipetScriptSnippetLibraryApiV2.GetDefaultApplicationSetupMulti());
                collection.Add(PipetScriptSnippetLibraryApiV2.GetDefaultApplicationSetupSingle());
                collection.Add(PipetScriptSnippetLibraryApiV2.GetPipetScriptMulti());
                collection.Add(PipetScriptSnippetLibraryApiV2.GetPipetScriptSingle());
                collection.Add(PipetScriptSnippetLibraryApiV2.DefineCompounds());
                collection.Add(PipetScriptSnippetLibraryApiV2.DiluentDistributionMulti());
                collection.Add(PipetScriptSnippetLibraryApiV2.DiluentDistributionSingle());
                collection.Add(PipetScriptSnippetLibraryApiV2.PerformDilutionSingle());
                collection.Add(PipetScriptSnippetLibraryApiV2.PerformDilutionMulti());
            }

            return collection;
        }

        /// <summary>
        /// Any value other than 2 is rejected, so every collection instance has apiVersion 2.
        /// </summary>
        public ScriptSnippetCollection(int apiVersion = 2)
        {
            if (apiVersion != 2)
            {
                throw new ArgumentException("Only API version 2 is supported!");
            }

            this.apiVersion = apiVersion;
        }

        private void Add(PipetScriptSnippet snippet)
        {
            this[snippet.Category] = snippet;
        }
    }

    public class PipetScriptSnippetHandler
    {
        /// <summary>
        /// defaultSnippets is used only for comparison, reverting and GetDefaultSnippet;
        /// customSnippets holds only the overridden categories and is what SaveCustomSnippets
        /// writes.
        /// </summary>
        private ScriptSnippetCollection defaultSnippets;
        private ScriptSnippetCollection customSnippets;

        public ScriptSnippetCollection Snippets { get; }

        public string CustomSnippetPath { get; }

        public PipetScriptSnippetHandler(string customSnippetPath = null)
        {
            // Snippets and defaultSnippets come from separate CreateDefault calls, so replacing an
            // entry in one collection does not change the other.
            this.Snippets = ScriptSnippetCollection.CreateDefault();
            this.CustomSnippetPath = customSnippetPath ?? DefinedPaths.MeaXpressSnippetsFolder();
            defaultSnippets = ScriptSnippetCollection.CreateDefault();
            customSnippets = new ScriptSnippetCollection();
            // Must run after the three collections exist, because each loaded file goes through
            // UpdateSnippet.
            LoadCustomSnippets();
        }

        public string GetPreparationScriptSingle()
        {
            return CreatePreparationSnippet(useMultiDiluent: false, useSingleDiluent: true, useMultiDilute: false);
        }

        public string GetPreparationScriptMulti()
        {
            return CreatePreparationSnippet(useMultiDiluent: true, useSingleDiluent: false, useMultiDilute: true);
        }

        /// <summary>
        /// Uses both diluent distributions but the single-channel dilution series, because
        /// useMultiDilute is false.
        /// </summary>
        public string GetPreparationScriptBoth()
        {
            return CreatePreparationSnippet(useMultiDiluent: true, useSingleDiluent: true, useMultiDilute: false);
        }

        /// <summary>
        /// Order is compounds, diluent header comment, multi then single diluent parts, a publish
        /// line, a comment, then exactly one dilution series. The last two lines are indented by
        /// four spaces, while the diluent header is not.
        /// </summary>
        private string CreatePreparationSnippet(bool useMultiDiluent, bool useSingleDiluent, bool useMultiDilute)
        {
            string snippet = Snippets[PipetScriptSnippet.enSnippetCategory.DefineCompounds].Snippet + Environment.NewLine + Environment.NewLine;

            snippet += "# distribute diluent" + Environment.NewLine + Environment.NewLine;
            if (useMultiDiluent)
            {
                snippet += Snippets[PipetScriptSnippet.enSnippetCategory.DiluentDistributionMulti].Snippet + Environment.NewLine + Environment.NewLine;
            }

            if (useSingleDiluent)
            {
                snippet += Snippets[PipetScriptSnippet.enSnippetCategory.DiluentDistributionSingle].Snippet + Environment.NewLine + Environment.NewLine;
            }

            snippet += "    protocol._broker.publish(\"Multiwell\", \"Dilution Series: Finished diluent distribution\")" + Environment.NewLine;

            snippet += "    # generate dilution series" + Environment.NewLine + Environment.NewLine;
            if (useMultiDilute)
            {
                snippet += Snippets[PipetScriptSnippet.enSnippetCategory.PerformDilutionMulti].Snippet;
            }
            else
            {
                snippet += Snippets[PipetScriptSnippet.enSnippetCategory.PerformDilutionSingle].Snippet;
            }

            return snippet;
        }

        public PipetScriptSnippet GetPreparationSetupSnippet()
        {
            return Snippets[PipetScriptSnippet.enSnippetCategory.SetupPreparation];
        }

        public PipetScriptSnippet GetApplicationSetupSnippet(bool multiPipette)
        {
            if (multiPipette)
            {
                return Snippets[PipetScriptSnippet.enSnippetCategory.SetupApplicationMulti];
            }
            else
            {
                return Snippets[PipetScriptSnippet.enSnippetCategory.SetupApplicationSingle];
            }
        }

        public PipetScriptSnippet GetPipetSnippet(bool multiPipette = true)
        {
            if (multiPipette)
            {
                return Snippets[PipetScriptSnippet.enSnippetCategory.PipetMulti];
            }
            else
            {
                return Snippets[PipetScriptSnippet.enSnippetCategory.PipetSingle];
            }
        }

        /// <summary>
        /// Three cases. If the current entry is custom, its text is changed in place, and if that
        /// text now equals the default it is reverted. If it is a default and the text differs, a
        /// new custom snippet is created. If it is a default with the same text, nothing happens.
        /// </summary>
        public void UpdateSnippet(PipetScriptSnippet.enSnippetCategory category, string text)
        {
            if (Snippets[category].IsCustom)
            {
                Snippets[category].Snippet = text;
                if (this.defaultSnippets[category].Snippet == text)
                {
                    this.RevertToDefaultSnippet(category);
                }
            }
            else if (Snippets[category].Snippet != text)
            {
                // The same object goes into both customSnippets and Snippets, so later in-place
                // edits through Snippets also reach what SaveCustomSnippets writes.
                this.customSnippets[category] = new PipetScriptSnippet(text, category, Snippets[category].ApiVersion) { IsCustom = true };
                Snippets[category] = customSnippets[category];
            }
        }

        /// <summary>
        /// Dropping the custom entry means the next save deletes its file. Copying into the
        /// existing object keeps references held by callers valid.
        /// </summary>
        public void RevertToDefaultSnippet(PipetScriptSnippet.enSnippetCategory category)
        {
            customSnippets.Remove(category);
            Snippets[category].Copy(defaultSnippets[category]);
        }

        /// <summary>
        /// Reloads the saved file only for a custom entry whose file exists. The LoadFromFile
        /// result is ignored, so a bad file leaves the current text unchanged.
        /// </summary>
        public void RevertToLastState(PipetScriptSnippet.enSnippetCategory category)
        {
            if(Snippets[category].IsCustom && File.Exists(GetFileName(category)))
            {
                LoadFromFile(GetFileName(category), category);
            }
        }

        /// <summary>
        /// File existence is recorded before writing so the last step can delete the files of
        /// categories that were saved earlier but are no longer custom. Example: files exist for
        /// PipetSingle and PipetMulti, and only PipetMulti is custom. PipetMulti is rewritten and
        /// the PipetSingle file is deleted.
        /// </summary>
        public void SaveCustomSnippets()
        {
            if(Directory.Exists(this.CustomSnippetPath) == false)
            {
                Directory.CreateDirectory(this.CustomSnippetPath);
            }

            Dictionary<PipetScriptSnippet.enSnippetCategory, bool> oldSnippetAvailable =
                new Dictionary<PipetScriptSnippet.enSnippetCategory, bool>();
            foreach (var category in Enum.GetValues(typeof(PipetScriptSnippet.enSnippetCategory)))
            {
                oldSnippetAvailable[(PipetScriptSnippet.enSnippetCategory)category] = File.Exists(GetFileName((PipetScriptSnippet.enSnippetCategory)category));
            }

            foreach (PipetScriptSnippet snippet in this.customSnippets.Values)
            {
                string fileName = GetFileName(snippet.Category);
                snippet.Write(fileName);
            }

            foreach (PipetScriptSnippet.enSnippetCategory key in oldSnippetAvailable.Where(x => x.Value == true).Select(x => x.Key).Except(customSnippets.Select(x => x.Key)))
            {
                File.Delete(GetFileName(key));
            }
        }

        /// <summary>
        /// For example, PipetMulti maps to "SnippetPipetMulti.py" inside CustomSnippetPath.
        /// </summary>
        private string GetFileName(PipetScriptSnippet.enSnippetCategory category)
        {
            return Path.Combine(CustomSnippetPath, "Snippet" + category.ToString() + ".py");
        }

        /// <summary>
        /// Every .py file is loaded whatever its name, and its category comes from its header.
        /// Files that fail to load are skipped because the result is ignored. If two files share a
        /// category, the one enumerated later wins.
        /// </summary>
        private void LoadCustomSnippets()
        {
            if (Directory.Exists(CustomSnippetPath))
            {
                foreach (string file in Directory.EnumerateFiles(CustomSnippetPath, "*.py"))
                {
                    LoadFromFile(file);
                }
            }
        }

        /// <summary>
        /// With Unknown any category is accepted; otherwise a mismatch returns a failure and
        /// changes nothing. Any exception, such as a missing file or a bad header, is turned into a
        /// failure carrying its message.
        /// </summary>
        public ResultTuple LoadFromFile(string fileName, PipetScriptSnippet.enSnippetCategory category = PipetScriptSnippet.enSnippetCategory.Unknown)
        {
            try
            {
                PipetScriptSnippet readSnippet = PipetScriptSnippet.Read(fileName);
                if (category != PipetScriptSnippet.enSnippetCategory.Unknown && category != readSnippet.Category)
                {
                    return ResultTuple.CreateFailTuple("Wrong snippet category '" + readSnippet.Category + "'");
                }

                // Only the text is passed on, so a new custom entry takes the ApiVersion of the
                // current entry and writeVersion, not the versions read from the file.
                this.UpdateSnippet(readSnippet.Category, readSnippet.Snippet);

                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }

        /// <summary>
        /// Returns a new object built from the default text, so changes by the caller do not reach
        /// defaultSnippets; IsCustom is false and Version is writeVersion.
        /// </summary>
        public PipetScriptSnippet GetDefaultSnippet(PipetScriptSnippet.enSnippetCategory category)
        {
            return new PipetScriptSnippet(defaultSnippets[category].Snippet, category, defaultSnippets[category].ApiVersion);
        }
    }
}
