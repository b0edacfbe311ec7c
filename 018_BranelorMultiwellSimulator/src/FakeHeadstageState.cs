/*
 * Holds the simulated state of a headstage: its settings and whether a plate is inserted, along
 * with the plate's layout and type. Each setter raises its event only when the value actually
 * changes, with insertion and ejection reported as separate events and layout or type changes both
 * reported as EvtPlateChanged. The constructor goes through the setters, but no handler can be
 * subscribed at that point, so construction raises no events.
 */
using GalmeNex;
using System;

namespace Branelor.Multiwell.Simulator
{
    public class FakeHeadstageState
    {
        private bool plateInserted;
        private InfoPlate.enPlateLayout plate;
        private int plateType;

        /// <summary>
        /// Copied into FakeDataSource.Settings when this state is assigned as its connected
        /// headstage.
        /// </summary>
        public DataSourceSettings Settings { get; }

        /// <summary>
        /// Raises EvtInsertPlate on a change to true and EvtEjectPlate on a change to false;
        /// setting the same value raises nothing.
        /// </summary>
        public bool PlateInserted
        {
            get => plateInserted;
            set
            {
                if (plateInserted != value)
                {
                    plateInserted = value;
                    if (plateInserted)
                    {
                        EvtInsertPlate?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        EvtEjectPlate?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public InfoPlate.enPlateLayout Plate
        {
            get => plate;
            set
            {
                if (plate != value)
                {
                    plate = value;
                    EvtPlateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public int PlateType
        {
            get => plateType;
            set
            {
                if (plateType != value)
                {
                    plateType = value;
                    EvtPlateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler EvtInsertPlate;
        public event EventHandler EvtEjectPlate;
        public event EventHandler EvtPlateChanged;

        public FakeHeadstageState(DataSourceSettings settings, bool inserted, InfoPlate.enPlateLayout layout, int plateType)
        {
            this.Settings = settings;

            // Starting from the field defaults, passing false, the default layout or 0 leaves that
            // field unchanged.
            PlateInserted = inserted;
            Plate = layout;
            PlateType = plateType;
        }
    }
}
