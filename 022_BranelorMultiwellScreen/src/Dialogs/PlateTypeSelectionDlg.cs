/*
 * The constructor picks one of three InfoPlate layout sources, converts each key to a pair of
 * layout and plate type as int, and binds the resulting pairs to the list with their text as the
 * shown value. The entry that matches the current layout and plate type is preselected. OK copies
 * the selected key into SelectedLayout and SelectedPlateType and sets DialogResult OK, while
 * Cancel only closes the form. IsShowing is static, so it is shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GalmeNex;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Lets the user set the plate type by hand: all Multiwell-MEA layouts, or for an Incub8
    /// headstage all Incub8 layouts when overwriting is allowed and otherwise only the variants
    /// of the current special plate. The current layout and plate type are preselected.
    /// IsShowing is static, set on load and cleared on close.
    /// </summary>
    public class PlateTypeSelectionDlg : Form
    {
        private ListBox listBoxPlates;
        private Button buttonOK;
        private Button buttonCancel;

        public static bool IsShowing { get; private set; }

        public InfoPlate.enPlateLayout SelectedLayout { get; private set; }

        public int SelectedPlateType { get; private set; }

        public PlateTypeSelectionDlg(bool allowOverwritePlateType, bool testMode, DataSourceSettings.enDataSource dataSource,
            InfoPlate.enPlateLayout currentLayout, PlateSupportInfo plateSupportInfo)
        {
            InitializeComponent();

            Dictionary<Tuple<InfoPlate.enPlateLayout, int>, string> plates;
            // The MultiwellSysavik data source gets the Incub8 layouts; every other source gets
            // the Multiwell-MEA layouts.
            if (dataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
                // The cast to int gives both branches the same key type; two entries with an equal
                // layout and type would make ToDictionary throw.
                plates = (allowOverwritePlateType ? InfoPlate.GetAllIncub8Layouts(testMode) : InfoPlate.GetCorrespondingSpecialIncub8Layouts(currentLayout))
                    .ToDictionary(x => Tuple.Create(x.Key.Item1, (int)x.Key.Item2), x => x.Value);
            }
            else
            {
                plates = InfoPlate.GetAllMultiwellLayouts(testMode)
                    .ToDictionary(x => Tuple.Create(x.Key.Item1, (int)x.Key.Item2), x => x.Value);
            }

            // Shows the pair's text, while SelectedItem stays the whole KeyValuePair.
            listBoxPlates.DisplayMember = "Value";
            listBoxPlates.DataSource = plates.ToList();
            KeyValuePair<Tuple<InfoPlate.enPlateLayout, int>, string> current =
                plates.FirstOrDefault(x => x.Key.Item1 == currentLayout && x.Key.Item2 == (plateSupportInfo?.PlateType ?? -1));
            // When nothing matches, FirstOrDefault returns the default pair, whose Tuple key is
            // null.
            if (current.Key != null)
            {
                // The pair comes from the same dictionary as the bound list, so it equals one of
                // the list's items.
                listBoxPlates.SelectedItem = current;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The flag is shared by all instances, so the latest OnLoad or OnClosed of any
            // instance sets it.
            IsShowing = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsShowing = false;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // Without a selection, the selected properties keep their defaults and DialogResult is
            // not set to OK.
            if (listBoxPlates.SelectedItem is KeyValuePair<Tuple<InfoPlate.enPlateLayout, int>, string> plate)
            {
                SelectedLayout = plate.Key.Item1;
                SelectedPlateType = plate.Key.Item2;
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            // Shown without a modal loop, so the result alone does not close the dialog.
            Close();
        }

        private void InitializeComponent()
        {
            listBoxPlates = new ListBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // listBoxPlates
            // 
            listBoxPlates.Location = new Point(12, 12);
            listBoxPlates.Name = "listBoxPlates";
            listBoxPlates.Size = new Size(300, 200);
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(156, 222);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.Click += OnButtonOKClick;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(237, 222);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.Click += OnButtonCancelClick;
            // 
            // PlateTypeSelectionDlg
            // 
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(324, 257);
            Controls.Add(listBoxPlates);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PlateTypeSelectionDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Select Plate Type";
            ResumeLayout(false);
        }
    }
}
