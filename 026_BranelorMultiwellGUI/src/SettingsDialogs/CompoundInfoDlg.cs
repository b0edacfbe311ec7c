using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Asks for the ID of a new compound, which may also be loaded from the compound database. A
    /// loaded compound hands its details to Compound and its series to SeriesLoadedFromDatabase.
    /// </summary>
    public class CompoundInfoDlg : CompoundInfoSimpleDlg
    {
        private readonly List<CompoundMeta> compoundsInDatabase;
        private readonly ExperimentDefinitionSettings.enExperiment experiment;

        public CompoundInfoDlg(string compoundID, List<string> existingIDs, List<CompoundMeta> compoundsInDatabase,
                               ExperimentDefinitionSettings.enExperiment experiment)
            : base(compoundID, existingIDs, ExperimentAliasGenerator.GetExperimentAliases(experiment))
        {
            this.compoundsInDatabase = compoundsInDatabase;
            this.experiment = experiment;
            var buttonLoad = new Button { Text = "Load from database...", Width = 140 };
            buttonLoad.Click += OnButtonLoadClick;
            panelButtons.Controls.Add(buttonLoad);
        }

        /// <summary>
        /// Null unless a compound was loaded from the database.
        /// </summary>
        public DilutionSeries SeriesLoadedFromDatabase { get; private set; }

        private void OnButtonLoadClick(object sender, EventArgs e)
        {
            using (CompoundSelectionDlg dlg = new CompoundSelectionDlg(experiment))
            {
                dlg.Initialize(compoundsInDatabase);
                if (dlg.ShowDialog() == DialogResult.OK && dlg.SelectedCompound != null)
                {
                    Compound.CopyFromDatabaseCompound(dlg.SelectedCompound);
                    SeriesLoadedFromDatabase = dlg.SelectedCompound.Series;
                    textBoxCompoundID.Text = dlg.SelectedCompound.CompoundID;
                }
            }
        }
    }
}
