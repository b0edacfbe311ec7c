/*
 * View model for labware calibration of one pipette. It keeps separate lists for tip-rack slots
 * and for other slots, and exposes the entry selected by IsTipRackCalibration and
 * CurrentSlotIndex. Changing either selector raises change notices for that selector and for
 * CurrentCalibration, so bound views read the selection again.
 */
using System.Collections.ObjectModel;
using Branelor.Multiwell.Settings.Pipetting;
using WpfTools.MVVM;

namespace Branelor.Multiwell.Pipet.Calibration.Labware
{
    public class InfoPipetteCalibration : ViewModelBase
    {
        private bool isTipRackCalibration;
        private int currentSlotIndex;

        public InfoPipette Pipette { get; }

        public InfoPipette NonCalibratedPipette { get; }

        public ObservableCollection<InfoSlotCalibration> TipRackCalibrations { get; }

        public ObservableCollection<InfoSlotCalibration> NonTipRackCalibrations { get; }

        public bool IsTipRackCalibration
        {
            get => isTipRackCalibration;
            set
            {
                isTipRackCalibration = value;
                OnChanged(nameof(IsTipRackCalibration));
                OnChanged(nameof(CurrentCalibration));
            }
        }

        public int CurrentSlotIndex
        {
            get => currentSlotIndex;
            set
            {
                currentSlotIndex = value;
                OnChanged(nameof(CurrentSlotIndex));
                OnChanged(nameof(CurrentCalibration));
            }
        }

        /// <summary>
        /// CurrentSlotIndex indexes whichever list is selected. For example, index 2 with
        /// IsTipRackCalibration true reads TipRackCalibrations[2]. The index starts at -1 and both
        /// lists start empty, so this throws until a valid index is set.
        /// </summary>
        public InfoSlotCalibration CurrentCalibration => IsTipRackCalibration ? TipRackCalibrations[CurrentSlotIndex] : NonTipRackCalibrations[CurrentSlotIndex];

        public InfoPipetteCalibration(InfoPipette pipette, InfoPipette nonCalibratedPipette)
        {
            TipRackCalibrations = new ObservableCollection<InfoSlotCalibration>();
            NonTipRackCalibrations = new ObservableCollection<InfoSlotCalibration>();
            CurrentSlotIndex = -1;
            // The constructor starts with the tip-rack list selected.
            IsTipRackCalibration = true;

            Pipette = pipette;
            NonCalibratedPipette = nonCalibratedPipette;
        }
    }
}
