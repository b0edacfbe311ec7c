/*
 * Lets the user pick where setting changes apply: all wells, one group, or one well in that group.
 * Each radio button and list selection is passed on to ViewModel. The view model's events come
 * back to refill the group list or re-check a radio button. The shared updating flag is raised
 * around every change the code makes to the controls itself, so that their change handlers ignore
 * it and do not send it back to the view model. Initialize must be called before the lists hold
 * anything.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Chooses where setting changes apply (all wells, one compound group or one well) and picks
    /// the group or well; the choices go to the view model, which raises the scope and selection
    /// events.
    /// </summary>
    public class ConfigChangeScopeDlg : UserControl
    {
        private readonly RadioButton radioButtonAll = new RadioButton { Text = "All wells", AutoSize = true };
        private readonly RadioButton radioButtonGroup = new RadioButton { Text = "Group", AutoSize = true };
        private readonly RadioButton radioButtonWell = new RadioButton { Text = "Well", AutoSize = true };
        private readonly ListBox listBoxGroups = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ListBox listBoxWells = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        /// <summary>
        /// While true, the radio and list change handlers return at once, so changes made here to
        /// the controls are not reported back to ViewModel.
        /// </summary>
        private bool updating;

        public ScreenConfigChangeScopeViewModel ViewModel { get; } = new ScreenConfigChangeScopeViewModel();

        public ConfigChangeScopeDlg(BaseConfigViewModel.enSettingChangeScope scope, bool allowActiveStateChange)
        {
            var radios = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true };
            radios.Controls.AddRange(new Control[] { radioButtonAll, radioButtonGroup, radioButtonWell });
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            table.Controls.Add(radios, 0, 0);
            table.SetColumnSpan(radios, 2);
            table.Controls.Add(listBoxGroups, 0, 1);
            table.Controls.Add(listBoxWells, 1, 1);
            Controls.Add(table);

            radioButtonAll.CheckedChanged += OnRadioButtonCheckedChanged;
            radioButtonGroup.CheckedChanged += OnRadioButtonCheckedChanged;
            radioButtonWell.CheckedChanged += OnRadioButtonCheckedChanged;
            listBoxGroups.SelectedIndexChanged += OnListBoxGroupsSelectedIndexChanged;
            listBoxWells.SelectedIndexChanged += OnListBoxWellsSelectedIndexChanged;

            // The group list is rebuilt whenever the view model's groups change, which happens
            // after Initialize.
            ViewModel.EvtGroupsChanged += (s, e) => FillGroups();
            ViewModel.EvtScopeChanged += (s, e) => ShowScope(e.ChangeScope);
            // ShowScope is called directly after setting Scope, so the radio buttons show the
            // starting scope whether or not setting Scope raises EvtScopeChanged.
            ViewModel.Scope = scope;
            ShowScope(ViewModel.Scope);
        }

        public void Initialize(CompoundCollection compounds, InfoPlate plate, Guid experiment)
        {
            ViewModel.Initialize(compounds, plate, experiment);
        }

        /// <summary>
        /// Shows the well in the lists and selects it in the view model, which ignores it unless the
        /// scope is Well and the well belongs to the group.
        /// </summary>
        public void SelectWell(ExperimentIdentifier group, WellIdentifier well)
        {
            updating = true;
            // If the group is not available, FirstOrDefault gives null, which clears the group
            // selection and leaves the well list empty.
            listBoxGroups.SelectedItem = ViewModel.AvailableGroups.FirstOrDefault(x => x.ID == group);
            FillWells();
            // Wells are matched on WellIdentifier, since the list holds WellItem wrappers.
            listBoxWells.SelectedItem = listBoxWells.Items.Cast<WellItem>().FirstOrDefault(x => x.Well == well);
            updating = false;
            // This runs after updating is reset, and the view model is called directly rather than
            // through the list handlers.
            ViewModel.SelectWell(group, well);
        }

        private void FillGroups()
        {
            updating = true;
            listBoxGroups.Items.Clear();
            listBoxGroups.Items.AddRange(ViewModel.AvailableGroups.ToArray());
            // The well list is rebuilt for whichever group is still selected after the refill, if
            // any.
            FillWells();
            updating = false;
        }

        /// <summary>
        /// Does not set updating itself, because clearing the list can raise SelectedIndexChanged.
        /// Each caller sets it first.
        /// </summary>
        private void FillWells()
        {
            listBoxWells.Items.Clear();
            if (listBoxGroups.SelectedItem is BaseConfigChangeScopeViewModel.GroupInfo group)
            {
                // Each well's label is looked up in the group's plate by the well's ID, and the
                // ListBox shows that label through WellItem.ToString.
                listBoxWells.Items.AddRange(group.Wells.Select(x => (object)new WellItem(x, group.Plate.Wells[x.ID].Label)).ToArray());
            }
        }

        private void ShowScope(BaseConfigViewModel.enSettingChangeScope scope)
        {
            updating = true;
            radioButtonAll.Checked = scope == BaseConfigViewModel.enSettingChangeScope.All;
            radioButtonGroup.Checked = scope == BaseConfigViewModel.enSettingChangeScope.Group;
            radioButtonWell.Checked = scope == BaseConfigViewModel.enSettingChangeScope.Well;
            updating = false;
        }

        private void OnRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // Switching radio buttons raises CheckedChanged twice, once for the button that lost
            // the check and once for the one that got it. Only the checked one is acted on.
            if (updating || !((RadioButton)sender).Checked)
                return;
            if (sender == radioButtonAll)
            {
                ViewModel.Scope = BaseConfigViewModel.enSettingChangeScope.All;
                ViewModel.SelectAll();
            }
            else if (sender == radioButtonGroup)
            {
                ViewModel.Scope = BaseConfigViewModel.enSettingChangeScope.Group;
                // After the scope is set, the current list selection, if any, is sent as the
                // target. With no group selected, nothing is selected in the view model.
                SelectCurrentGroup();
            }
            else
            {
                ViewModel.Scope = BaseConfigViewModel.enSettingChangeScope.Well;
                SelectCurrentWell();
            }
        }

        private void OnListBoxGroupsSelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating)
                return;
            updating = true;
            // The well list is refilled with updating set, so clearing it does not report a well
            // selection.
            FillWells();
            updating = false;
            SelectCurrentGroup();
        }

        private void OnListBoxWellsSelectedIndexChanged(object sender, EventArgs e)
        {
            if (!updating)
                SelectCurrentWell();
        }

        private void SelectCurrentGroup()
        {
            if (listBoxGroups.SelectedItem is BaseConfigChangeScopeViewModel.GroupInfo group)
                ViewModel.SelectGroup(group.ID);
        }

        private void SelectCurrentWell()
        {
            // A well is sent only when both a group and a well are selected, so the pair always
            // comes from the same group.
            if (listBoxGroups.SelectedItem is BaseConfigChangeScopeViewModel.GroupInfo group && listBoxWells.SelectedItem is WellItem item)
                ViewModel.SelectWell(group.ID, item.Well);
        }

        private class WellItem
        {
            public WellItem(WellIdentifier well, string label)
            {
                Well = well;
                Label = label;
            }

            public WellIdentifier Well { get; }

            public string Label { get; }

            public override string ToString()
            {
                return Label;
            }
        }
    }
}
