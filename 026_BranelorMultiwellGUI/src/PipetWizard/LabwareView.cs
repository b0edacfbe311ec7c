/*
 * Shows a labware entry as a 230×64 row with a 64-pixel thumbnail beside a check box whose caption
 * is the labware name. Populate stores the entry and fills the caption and thumbnail. Every change
 * of the check box is forwarded as EvtConfirmedChanged, with this view as sender. The static image
 * helpers map a labware type to a small (64) or large (128) resource picture, so other pages can
 * show the same artwork without creating a view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// One labware item the user has to place on the deck: picture, name and a check box that
    /// confirms it is in place. Also picks the pictures of labware for the other wizard pages.
    /// </summary>
    public class LabwareView : UserControl
    {
        private readonly PictureBox pictureBox;
        private readonly CheckBox checkBoxConfirmed;

        public InfoLabware Labware { get; private set; }

        public bool IsConfirmed => checkBoxConfirmed.Checked;

        public event EventHandler EvtConfirmedChanged;

        public LabwareView()
        {
            pictureBox = new PictureBox { Dock = DockStyle.Left, Width = 64, SizeMode = PictureBoxSizeMode.Zoom };
            checkBoxConfirmed = new CheckBox { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 0, 0) };
            // Passing this as sender lets a listener read Labware and IsConfirmed of the row that
            // changed.
            checkBoxConfirmed.CheckedChanged += (s, e) => EvtConfirmedChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(checkBoxConfirmed);
            Controls.Add(pictureBox);
            Size = new Size(230, 64);
            Margin = new Padding(3);
        }

        public void Populate(InfoLabware labware)
        {
            Labware = labware;
            // A null or empty Name falls back to OpentronsID, so an entry without a name is still
            // labelled by its ID.
            SetText(string.IsNullOrEmpty(labware.Name) ? labware.OpentronsID : labware.Name);
            SetImage(GetSmallImage(labware));
        }

        public void SetText(string text)
        {
            checkBoxConfirmed.Text = text;
        }

        public void SetImage(Image image)
        {
            pictureBox.Image = image;
        }

        /// <summary>
        /// Sets the check box; a change raises <see cref="EvtConfirmedChanged"/>.
        /// </summary>
        public void SetConfirmation(bool confirmed)
        {
            checkBoxConfirmed.Checked = confirmed;
        }

        public static Image GetSmallImage(InfoLabware labware) => GetImage(labware, large: false);

        public static Image GetLargeImage(InfoLabware labware) => GetImage(labware, large: true);

        /// <summary>
        /// GetImage always uses the full rack pictures for TipRack, so the half rack pictures are
        /// only reachable through these two accessors.
        /// </summary>
        public static Image GetSmallImageTipRack24Well() => Resources.Tiprack_half_64;

        public static Image GetLargeImageTipRack24Well() => Resources.Tiprack_half_128;

        private static Image GetImage(InfoLabware labware, bool large)
        {
            switch (labware.Type)
            {
                case InfoLabware.enLabwareType.TipRack:
                    return large ? Resources.Tiprack_full_128 : Resources.Tiprack_full_64;
                case InfoLabware.enLabwareType.MixPlate:
                    return large ? Resources.Deepwell_128 : Resources.Deepwell_64;
                case InfoLabware.enLabwareType.CompoundHolder:
                    return large ? Resources.Tuberack_128 : Resources.Tuberack_64;
                case InfoLabware.enLabwareType.Reservoir:
                    return large ? Resources.Reservoir_128 : Resources.Reservoir_64;
                case InfoLabware.enLabwareType.MeaPlate:
                    // Only a well count of exactly 24 gets the 24-well picture; any other count,
                    // for example 48 or 96, falls through to the 96-well picture.
                    if (labware.WellCount == 24)
                    {
                        return large ? Resources._24_well_plate_128 : Resources._24_well_plate_64;
                    }
                    return large ? Resources._96_well_plate_128 : Resources._96_well_plate_64;
                // Any other type value gets the placeholder picture rather than null.
                default:
                    return large ? Resources.unknown_labware_large : Resources.unknown_labware;
            }
        }
    }
}
