/*
 * A modal dialog that lists database entries in a grid and hands back the one the user picks
 * through SelectedCompound after an OK result. The constructor relabels the window, title, series
 * column and delete button from experiment-specific aliases. Initialize supplies the list and
 * Populate rebuilds the rows, tagging each row with its CompoundMeta so selection, tooltips and
 * deletion map back to objects. Reload and Delete do file IO on a worker thread, route errors to
 * the UI thread through ShowError, then repopulate. The list passed to Initialize is kept by
 * reference, so reload and delete change the caller's list too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.GUI.Properties;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  public class CompoundSelectionDlg : Form
  {
    private List<CompoundMeta> compounds;

    /// <summary>
    /// Shown in the series column when an entry has no Series; OnSortCompare also tests for this
    /// exact text.
    /// </summary>
    private const string nonExistentDilutionSeries = "N/A";

    private ExperimentAlias aliases;

    private IContainer components;

    private TableLayoutPanel tableLayoutPanel1;

    private Panel panelButtons;

    private Button buttonOK;

    private Button buttonCancel;

    private TableLayoutPanel tableLayoutPanel2;

    private Label labelTitle;

    private Button buttonReload;

    private Button buttonDelete;

    private ToolTip toolTip1;

    private DataGridView dataGridViewCompounds;

    private DataGridViewTextBoxColumn ColumnID;

    private DataGridViewTextBoxColumn ColumnName;

    private DataGridViewTextBoxColumn ColumnMedium;

    private DataGridViewTextBoxColumn DilutionSeries;

    private DataGridViewTextBoxColumn ColumnNotes;

    private delegate void DelegateShowError(string message, string title);

    public CompoundMeta SelectedCompound
    {
      get;
      private set;
    }

    /// <summary>
    /// InitializeComponent must run before the designer defaults are overwritten with alias text;
    /// column index 3 is the dilution series column.
    /// </summary>
    public CompoundSelectionDlg(ExperimentDefinitionSettings.enExperiment experiment)
    {
      aliases = ExperimentAliasGenerator.GetExperimentAliases(experiment);
      InitializeComponent();
      compounds = new List<CompoundMeta>();
      dataGridViewCompounds.SortCompare += new DataGridViewSortCompareEventHandler(OnSortCompare);
      Text = "Select " + aliases.Compound + " from Database";
      labelTitle.Text = aliases.Compound + "s in Database";
      dataGridViewCompounds.Columns[3].HeaderText = aliases.SeriesPlural;
      toolTip1.SetToolTip(buttonDelete, "Delete " + aliases.Compound + " from Database");
      if (experiment == ExperimentDefinitionSettings.enExperiment.CompoundTesting)
      {
        buttonDelete.BackgroundImage = Resources.Multiwell_delete_compound;
      }
      else if (experiment == ExperimentDefinitionSettings.enExperiment.CellTesting)
      {
        buttonDelete.BackgroundImage = Resources.Delete_cells_en_32;
      }
      else
      {
        buttonDelete.BackgroundImage = Resources.Delete_group_en_32;
      }
    }

    /// <summary>
    /// Must be called before showing the dialog, or the grid stays empty and OK and Delete stay
    /// disabled.
    /// </summary>
    public void Initialize(List<CompoundMeta> newCompounds)
    {
      compounds = newCompounds;
      Populate();
    }

    /// <summary>
    /// Values are added in column order (ID, name, medium, series, notes), which the tooltip switch
    /// relies on; controls are re-enabled afterwards because clearing the rows drops any selection.
    /// </summary>
    private void Populate()
    {
      ClearDataGridView();
      foreach (CompoundMeta compound in compounds)
      {
        string series = compound.Series?.ToString() ?? nonExistentDilutionSeries;
        object[] values = new object[5] { compound.CompoundID, compound.CompoundName, compound.Medium, series, compound.Notes };
        dataGridViewCompounds.Rows.Add(values);
        dataGridViewCompounds.Rows[dataGridViewCompounds.RowCount - 1].Tag = compound;
      }
      EnableControls();
    }

    private void EnableControls()
    {
      bool isCompoundSelected = GetSelectedCompoundMeta() != null;
      buttonOK.Enabled = isCompoundSelected;
      buttonDelete.Enabled = isCompoundSelected;
    }

    /// <summary>
    /// Switching the sorted column to NotSortable and back resets its sort state, so rebuilt rows
    /// keep list order instead of being left under an old sort.
    /// </summary>
    private void ClearDataGridView()
    {
      dataGridViewCompounds.Rows.Clear();
      DataGridViewColumn sortedColumn = dataGridViewCompounds.SortedColumn;
      if (sortedColumn != null)
      {
        DataGridViewColumnSortMode sortMode = sortedColumn.SortMode;
        sortedColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
        sortedColumn.SortMode = sortMode;
      }
    }

    /// <summary>
    /// The grid is emptied first so stale rows are not shown during the read; if ReadCompounds
    /// throws, the list is left as it was and Populate shows the old entries again.
    /// </summary>
    private async void OnButtonReloadClick(object sender, EventArgs e)
    {
      ClearDataGridView();
      await System.Threading.Tasks.Task.Run(delegate
      {
        try
        {
          // The Clear and AddRange calls replace the contents of the shared list in place rather
          // than assigning a new list.
          List<CompoundMeta> collection = CompoundFileIO.ReadCompounds("");
          compounds.Clear();
          compounds.AddRange(collection);
        }
        catch (Exception ex)
        {
          ShowError("Error loading " + aliases.Compound + " database:\n\n" + ex.Message, "Error loading " + aliases.Compound + "s");
        }
      });
      Populate();
    }

    /// <summary>
    /// The entry is removed from the in-memory list before the whole remaining list is written back
    /// to the database file.
    /// </summary>
    private async void OnButtonDeleteCompoundClick(object sender, EventArgs e)
    {
      CompoundMeta compoundMeta = GetSelectedCompoundMeta();
      if (compoundMeta != null && MessageBox.Show("Are you sure you want to delete " + aliases.Compound + " " + compoundMeta.CompoundID + " from the database?", "Confirm deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
      {
        compounds.Remove(compoundMeta);
        await System.Threading.Tasks.Task.Run(delegate
        {
          try
          {
            CompoundFileIO.WriteCompounds(compounds, "");
          }
          catch (Exception ex)
          {
            ShowError("Error deleting " + aliases.Compound + " from database:\n\n" + ex.Message, "Error deleting " + aliases.Compound);
          }
        });
        Populate();
      }
    }

    private void OnButtonOKClick(object sender, EventArgs e)
    {
      SelectedCompound = GetSelectedCompoundMeta();
      base.DialogResult = DialogResult.OK;
      Close();
    }

    private void OnButtonCancelClick(object sender, EventArgs e)
    {
      base.DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// Worker-thread callers are redirected with BeginInvoke, so the message box always opens on
    /// the UI thread without blocking the worker.
    /// </summary>
    private void ShowError(string message, string title)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateShowError(ShowError), message, title);
      }
      else
      {
        MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// MultiSelect is off, so at most one row counts; returns null when nothing is selected or the
    /// row has no CompoundMeta tag.
    /// </summary>
    private CompoundMeta GetSelectedCompoundMeta()
    {
      if (dataGridViewCompounds.SelectedRows.Count > 0)
      {
        DataGridViewRow dataGridViewRow = dataGridViewCompounds.SelectedRows[0];
        if (dataGridViewRow.Selected && dataGridViewRow.Tag != null && dataGridViewRow.Tag is CompoundMeta result)
        {
          return result;
        }
      }
      return null;
    }

    /// <summary>
    /// Uses the current selection rather than e.RowIndex, so a double-click on a header with no
    /// selected row does nothing.
    /// </summary>
    private void OnDataGridViewCompoundsCellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      SelectedCompound = GetSelectedCompoundMeta();
      if (SelectedCompound != null)
      {
        base.DialogResult = DialogResult.OK;
        Close();
      }
    }

    /// <summary>
    /// RowStateChanged also fires for other state flags; only selection changes affect whether OK
    /// and Delete are enabled.
    /// </summary>
    private void OnDataGridViewCompoundsRowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
    {
      if (e.StateChanged == DataGridViewElementStates.Selected)
      {
        EnableControls();
      }
    }

    /// <summary>
    /// Header cells report index -1 and are skipped; the column cases follow the value order used
    /// in Populate.
    /// </summary>
    private void OnDataGridViewCompoundsCellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
    {
      if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
      {
        DataGridViewRow dataGridViewRow = dataGridViewCompounds.Rows[e.RowIndex];
        if (dataGridViewRow.Tag != null && dataGridViewRow.Tag is CompoundMeta compoundMeta)
        {
          switch (e.ColumnIndex)
          {
            case 0:
              e.ToolTipText = compoundMeta.CompoundID;
              break;
            case 1:
              e.ToolTipText = compoundMeta.CompoundName;
              break;
            case 2:
              e.ToolTipText = compoundMeta.Medium;
              break;
            case 3:
              e.ToolTipText = compoundMeta.Series?.ToString() ?? nonExistentDilutionSeries;
              break;
            case 4:
              e.ToolTipText = compoundMeta.Notes;
              break;
          }
        }
      }
    }

    /// <summary>
    /// Only the series column gets custom ordering; for other columns Handled stays false and the
    /// grid compares values itself. For example, "N/A" against any other text gives 1, two
    /// parseable series use DilutionSeries.CompareTo, and anything else falls back to a
    /// case-insensitive text comparison.
    /// </summary>
    private void OnSortCompare(object sender, DataGridViewSortCompareEventArgs e)
    {
      if (!(e.Column.Name == DilutionSeries.Name))
      {
        return;
      }
      string seriesText1 = (string)e.CellValue1;
      string seriesText2 = (string)e.CellValue2;
      if (seriesText1 == nonExistentDilutionSeries)
      {
        e.SortResult = 1;
      }
      else if (seriesText2 == nonExistentDilutionSeries)
      {
        e.SortResult = -1;
      }
      else
      {
        // DilutionSeries here would name the grid column field, so the static call is qualified
        // with the namespace to reach the type.
        bool isSeries1 = Branelor.Multiwell.Utilities.DilutionSeries.TryGetSeriesType(seriesText1, out var seriesType1);
        bool isSeries2 = Branelor.Multiwell.Utilities.DilutionSeries.TryGetSeriesType(seriesText2, out var seriesType2);
        if (isSeries1 && isSeries2)
        {
          DilutionSeries dilutionSeries = new DilutionSeries(seriesText1, seriesType1);
          DilutionSeries other = new DilutionSeries(seriesText2, seriesType2);
          e.SortResult = dilutionSeries.CompareTo(other);
        }
        else
        {
          e.SortResult = string.Compare(seriesText1, seriesText2, StringComparison.CurrentCultureIgnoreCase);
        }
      }
      e.Handled = true;
    }

    /// <summary>
    /// Also releases the tooltip, which was registered in the components container.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: the window title, title label and delete tooltip set here are later
    /// replaced by the constructor with alias text, and OK and Delete start disabled until a row is
    /// selected.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      ComponentResourceManager resources = new ComponentResourceManager(typeof(CompoundSelectionDlg));
      tableLayoutPanel1 = new TableLayoutPanel();
      panelButtons = new Panel();
      buttonDelete = new Button();
      buttonOK = new Button();
      buttonReload = new Button();
      buttonCancel = new Button();
      tableLayoutPanel2 = new TableLayoutPanel();
      labelTitle = new Label();
      dataGridViewCompounds = new DataGridView();
      ColumnID = new DataGridViewTextBoxColumn();
      ColumnName = new DataGridViewTextBoxColumn();
      ColumnMedium = new DataGridViewTextBoxColumn();
      DilutionSeries = new DataGridViewTextBoxColumn();
      ColumnNotes = new DataGridViewTextBoxColumn();
      toolTip1 = new ToolTip(components);
      tableLayoutPanel1.SuspendLayout();
      panelButtons.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      ((ISupportInitialize)dataGridViewCompounds).BeginInit();
      SuspendLayout();
      tableLayoutPanel1.ColumnCount = 1;
      tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      tableLayoutPanel1.Controls.Add(panelButtons, 0, 1);
      tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 0, 0);
      tableLayoutPanel1.Dock = DockStyle.Fill;
      tableLayoutPanel1.Location = new Point(0, 0);
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      tableLayoutPanel1.RowCount = 2;
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
      tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50f));
      tableLayoutPanel1.Size = new Size(683, 305);
      tableLayoutPanel1.TabIndex = 0;
      panelButtons.Controls.Add(buttonDelete);
      panelButtons.Controls.Add(buttonOK);
      panelButtons.Controls.Add(buttonReload);
      panelButtons.Controls.Add(buttonCancel);
      panelButtons.Dock = DockStyle.Fill;
      panelButtons.Location = new Point(3, 258);
      panelButtons.Name = "panelButtons";
      panelButtons.Size = new Size(677, 44);
      panelButtons.TabIndex = 0;
      buttonDelete.Anchor = AnchorStyles.Left;
      buttonDelete.BackgroundImage = Resources.Multiwell_delete_compound;
      buttonDelete.BackgroundImageLayout = ImageLayout.Center;
      buttonDelete.Enabled = false;
      buttonDelete.Location = new Point(49, 1);
      buttonDelete.Name = "buttonDelete";
      buttonDelete.Size = new Size(40, 40);
      buttonDelete.TabIndex = 1;
      toolTip1.SetToolTip(buttonDelete, "Remove entry from database");
      buttonDelete.UseVisualStyleBackColor = true;
      buttonDelete.Click += new EventHandler(OnButtonDeleteCompoundClick);
      buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonOK.Enabled = false;
      buttonOK.Location = new Point(476, 3);
      buttonOK.Name = "buttonOK";
      buttonOK.Size = new Size(93, 38);
      buttonOK.TabIndex = 6;
      buttonOK.Text = "OK";
      toolTip1.SetToolTip(buttonOK, "Load selected entry from database");
      buttonOK.UseVisualStyleBackColor = true;
      buttonOK.Click += new EventHandler(OnButtonOKClick);
      buttonReload.Anchor = AnchorStyles.Left;
      buttonReload.BackgroundImage = Resources.Multiwell_reset;
      buttonReload.BackgroundImageLayout = ImageLayout.Center;
      buttonReload.Location = new Point(3, 1);
      buttonReload.Name = "buttonReload";
      buttonReload.Size = new Size(40, 40);
      buttonReload.TabIndex = 0;
      toolTip1.SetToolTip(buttonReload, "Reload database");
      buttonReload.UseVisualStyleBackColor = true;
      buttonReload.Click += new EventHandler(OnButtonReloadClick);
      buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      buttonCancel.DialogResult = DialogResult.Cancel;
      buttonCancel.Location = new Point(575, 3);
      buttonCancel.Name = "buttonCancel";
      buttonCancel.Size = new Size(93, 38);
      buttonCancel.TabIndex = 7;
      buttonCancel.Text = "Cancel";
      toolTip1.SetToolTip(buttonCancel, "Close without selecting a database entry");
      buttonCancel.UseVisualStyleBackColor = true;
      buttonCancel.Click += new EventHandler(OnButtonCancelClick);
      tableLayoutPanel2.ColumnCount = 1;
      tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
      tableLayoutPanel2.Controls.Add(labelTitle, 0, 0);
      tableLayoutPanel2.Controls.Add(dataGridViewCompounds, 0, 1);
      tableLayoutPanel2.Dock = DockStyle.Fill;
      tableLayoutPanel2.Location = new Point(3, 3);
      tableLayoutPanel2.Name = "tableLayoutPanel2";
      tableLayoutPanel2.RowCount = 2;
      tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
      tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
      tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
      tableLayoutPanel2.Size = new Size(677, 249);
      tableLayoutPanel2.TabIndex = 1;
      labelTitle.Anchor = AnchorStyles.None;
      labelTitle.AutoSize = true;
      labelTitle.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
      labelTitle.Location = new Point(246, 10);
      labelTitle.Name = "labelTitle";
      labelTitle.Size = new Size(185, 20);
      labelTitle.TabIndex = 0;
      labelTitle.Text = "Compounds in Database";
      dataGridViewCompounds.AllowUserToAddRows = false;
      dataGridViewCompounds.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      dataGridViewCompounds.Columns.AddRange(new DataGridViewColumn[] { ColumnID, ColumnName, ColumnMedium, DilutionSeries, ColumnNotes });
      dataGridViewCompounds.Dock = DockStyle.Fill;
      dataGridViewCompounds.Location = new Point(3, 43);
      dataGridViewCompounds.MultiSelect = false;
      dataGridViewCompounds.Name = "dataGridViewCompounds";
      dataGridViewCompounds.RowHeadersVisible = false;
      dataGridViewCompounds.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      dataGridViewCompounds.Size = new Size(671, 203);
      dataGridViewCompounds.TabIndex = 1;
      toolTip1.SetToolTip(dataGridViewCompounds, "Compounds in Database");
      dataGridViewCompounds.CellDoubleClick += new DataGridViewCellEventHandler(OnDataGridViewCompoundsCellDoubleClick);
      dataGridViewCompounds.CellToolTipTextNeeded += new DataGridViewCellToolTipTextNeededEventHandler(OnDataGridViewCompoundsCellToolTipTextNeeded);
      dataGridViewCompounds.RowStateChanged += new DataGridViewRowStateChangedEventHandler(OnDataGridViewCompoundsRowStateChanged);
      ColumnID.HeaderText = "ID";
      ColumnID.MinimumWidth = 50;
      ColumnID.Name = "ColumnID";
      ColumnID.ReadOnly = true;
      ColumnName.HeaderText = "Name";
      ColumnName.MinimumWidth = 50;
      ColumnName.Name = "ColumnName";
      ColumnName.ReadOnly = true;
      ColumnMedium.HeaderText = "Medium";
      ColumnMedium.MinimumWidth = 50;
      ColumnMedium.Name = "ColumnMedium";
      ColumnMedium.ReadOnly = true;
      DilutionSeries.HeaderText = "Dilution Series";
      DilutionSeries.Name = "DilutionSeries";
      DilutionSeries.ReadOnly = true;
      DilutionSeries.Width = 250;
      ColumnNotes.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
      ColumnNotes.HeaderText = "Notes";
      ColumnNotes.Name = "ColumnNotes";
      ColumnNotes.ReadOnly = true;
      AutoScaleDimensions = new SizeF(6f, 13f);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(683, 305);
      ControlBox = false;
      Controls.Add(tableLayoutPanel1);
      Icon = (Icon)resources.GetObject("$this.Icon");
      Name = "CompoundSelectionDlg";
      Text = "Select Compound from Database";
      tableLayoutPanel1.ResumeLayout(false);
      panelButtons.ResumeLayout(false);
      tableLayoutPanel2.ResumeLayout(false);
      tableLayoutPanel2.PerformLayout();
      ((ISupportInitialize)dataGridViewCompounds).EndInit();
      ResumeLayout(false);
    }
  }
}
