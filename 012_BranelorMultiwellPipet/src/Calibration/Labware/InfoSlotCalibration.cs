/*
 * View model for one slot's calibration entry. The slot, labware and pipette are fixed at
 * construction. IsFinished raises a change notice on every set, even when the value does not
 * change.
 */
using Branelor.Multiwell.Settings.Pipetting;
using WpfTools.MVVM;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public class InfoSlotCalibration : ViewModelBase
    {
        private bool isFinished;

        public int Slot { get; }

        public InfoLabware Labware { get; }

        public InfoPipette Pipette { get; }

        public bool IsFinished
        {
            get => isFinished;
            set
            {
                isFinished = value;
                OnChanged(nameof(IsFinished));
            }
        }

        public InfoSlotCalibration(int slot, InfoLabware labware, InfoPipette pipette)
        {
            Slot = slot;
            Labware = labware;
            Pipette = pipette;
        }
    }
}
