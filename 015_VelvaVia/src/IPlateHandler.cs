using GalmeNex;
using System;

namespace VelvaVia
{
    /// <summary>
    /// Controls the plate tray: clamping, locking, insert and eject, plate layout detection and
    /// vertical offset.
    /// </summary>
    public interface IPlateHandler
    {
        #region Public Properties

        InfoPlate Plate { get; }

        PlateSupportInfo PlateSupportInfo { get; }

        #endregion

        #region Events

        event EventHandler EvtPlateEjected;

        event EventHandler<PlateHandler.ClampStateEventArgs> EvtClampState;

        event EventHandler<PlateHandler.TactileSwitchStateEventArgs> EvtTactileSwitchState;

        /// <summary>
        /// Raised when a plate cannot be identified.
        /// </summary>
        event EventHandler<PlateHandler.UnidentifiedPlateEventArgs> EvtUnidentifiedPlate;

        #endregion

        /// <summary>
        /// Read out the current plate mux value from the device tcx.
        /// </summary>
        int GetPlateMux();

        /// <summary>
        /// Write a new plate mux value to the device tcx. A read-back check is performed implicitly. 
        /// Also the current movement offset value is changed due to new plate type.
        /// </summary>
        void SetPlateMux(int newMux);

        #region Public METHODS
        /// <summary>
        /// startup routine for the device
        /// </summary>
        bool Initialize();

        /// <summary>
        /// Clamp state and lock state are separate. Only the lock state can be set directly.
        /// </summary>
        PlateHandler.enClampState GetClampState();

        PlateHandler.enLockState GetLockState();

        void SetLockState(PlateHandler.enLockState state);

        void InsertPlate();

        void EjectPlate();

        /// <summary>
        /// The layout and plate type are given together.
        /// </summary>
        void SetPlateLayout(InfoPlate.enPlateLayout layout, int plateType);

        void Finish();

        /// <summary>
        /// withNotification controls whether the result is reported through the events. powerDown
        /// defaults to false.
        /// </summary>
        void ReadPlateLayout(bool withNotification, bool powerDown=false);

        /// <summary>
        /// Switches the touch pad input on or off.
        /// </summary>
        void EnableTouchPad(bool enable);

        #endregion

        #region Public Offset METHODS
        /// <summary>
        /// Vertical movement offset defined in micrometer. Positive value moves plate tray upwards
        /// </summary>
        void SetPlateMovementOffset(int distanceInMicroMeter);

        /// <summary>
        /// Get value for vertical movement offset. Value stored in device tcx and returned in micrometer. Positive value moves plate tray upwards
        /// </summary>
        int GetPlateMovementOffset();

        #endregion
    }
}
