/*
 * Simulates a plate clamp, a lock flag and a plate multiplexer in memory. EjectPlate opens the
 * clamp on a thread-pool task after a 500 ms delay, resets Plate to Undefined and raises
 * EvtClampState with "Ejected". InsertPlate closes the clamp on the caller's thread after the same
 * delay, reloads Plate with the layout last stored by SetPlateLayout and raises "Inserted".
 * clampLock guards these clamp transitions, and the remaining interface members are empty or
 * return fixed values.
 */
using VelvaVia;
using static VelvaVia.PlateHandler;
using GalmeNex;
using System;
using System.Threading.Tasks;

namespace Branelor.Multiwell.Simulator
{
    /// <summary>
    /// Simulated plate handler: clamp state starts Unknown and the lock state starts Locked;
    /// nothing here touches real hardware.
    /// </summary>
    internal class FakePlateHandler : IPlateHandler
    {
        /// <summary>
        /// Taken by EjectPlate, InsertPlate and GetClampState; GetLockState and the plate-mux
        /// methods do not use it.
        /// </summary>
        private readonly object clampLock = new();
        /// <summary>
        /// Layout remembered from SetPlateLayout so that InsertPlate can reapply it after an eject
        /// has reset Plate to Undefined.
        /// </summary>
        private InfoPlate.enPlateLayout layout;
        private enLockState lockState = enLockState.Locked;
        private enClampState clampState = enClampState.Unknown;
        private int plateMux;

        public FakePlateHandler(FakeXpress fakeXpress)
        {
            FakeExpress = fakeXpress;
            Plate = new InfoPlate(InfoPlate.enPlateLayout.Undefined);
            PlateSupportInfo = new PlateSupportInfo();
        }

        public FakeXpress FakeExpress { get; }

        public InfoPlate Plate { get; }

        public PlateSupportInfo PlateSupportInfo { get; }

        public event EventHandler EvtPlateEjected;
        public event EventHandler<ClampStateEventArgs> EvtClampState;
        public event EventHandler<TactileSwitchStateEventArgs> EvtTactileSwitchState;
        public event EventHandler<UnidentifiedPlateEventArgs> EvtUnidentifiedPlate;
        public event EventHandler<PlateMuxChangedEventArgs>? EvtPlateMuxChanged;

        public void EjectPlate()
        {
            // The lock covers only the Open check and scheduling the task; the state change and
            // event happen later on a pool thread, so EjectPlate returns before the clamp reports
            // Open.
            lock (clampLock)
            {
                if (clampState == enClampState.Open)
                {
                    return;
                }

                _ = Task.Run(() =>
                {
                    if (clampState != enClampState.Open)
                    {
                        Task.Delay(500).Wait();
                    }
                    clampState = enClampState.Open;
                    // Only Plate is reset; the layout field is kept, so SetPlateLayout(X, n),
                    // EjectPlate, InsertPlate leaves Plate initialized with X again.
                    Plate.Initialize(InfoPlate.enPlateLayout.Undefined);
                    // Raised on the pool thread, not on the thread that called EjectPlate.
                    EvtClampState?.Invoke(this, new ClampStateEventArgs(DateTime.Now.Ticks, clampState, "Ejected"));
                });
            }
        }

        public void Finish()
        {
        }

        public enClampState GetClampState()
        {
            lock (clampLock)
            {
                return clampState;
            }
        }

        public enLockState GetLockState()
        {
            return lockState;
        }

        public int GetPlateMux()
        {
            return plateMux;
        }

        public bool Initialize()
        {
            return true;
        }

        public void InsertPlate()
        {
            lock (clampLock)
            {
                // Calling InsertPlate while already Closed returns at once, with no delay and no
                // event.
                if (clampState == enClampState.Closed)
                {
                    return;
                }

                if (clampState != enClampState.Closed)
                {
                    Task.Delay(500).Wait();
                }
                clampState = enClampState.Closed;
                Plate.Initialize(layout);
                // Raised while clampLock is still held, so a GetClampState call from another
                // thread waits until the handlers return.
                EvtClampState?.Invoke(this, new ClampStateEventArgs(DateTime.Now.Ticks, clampState, "Inserted"));
            }
        }

        public void SetLockState(enLockState state)
        {
            lockState = state;
        }

        public void SetPlateLayout(InfoPlate.enPlateLayout layout, int plateType)
        {
            // Work happens only when the layout changes, so PlateType follows it:
            // SetPlateLayout(A, 1) then SetPlateLayout(A, 2) leaves PlateType at 1.
            if (layout != this.layout)
            {
                this.layout = layout;
                // Plate is re-initialized at once, whatever the clamp state is.
                Plate.Initialize(layout);
                PlateSupportInfo.PlateType = plateType;
            }
        }

        public void SetPlateMux(int newMux)
        {
            plateMux = newMux;
            // Raised on every call, even when newMux equals the stored value.
            EvtPlateMuxChanged?.Invoke(this, new PlateMuxChangedEventArgs(newMux));
        }

        public bool ClampStateOpenOrLayoutChanged()
        {
            return false;
        }

        public void EnableTouchPad(bool enable)
        {
        }

        public void SetPlateMovementOffset(int distanceInMicroMeter)
        {
        }

        public int GetPlateMovementOffset()
        {
            return 0;
        }

        public void ReadPlateLayout(bool withNotification, bool powerDown = false)
        {
        }

        public class PlateMuxChangedEventArgs : EventArgs
        {
            public PlateMuxChangedEventArgs(int newMux)
            {
                NewMux = newMux;
            }

            public int NewMux { get; }
        }
    }
}
