using System;
using System.Windows;
using System.Collections.Generic;
using Branelor.Multiwell.Settings;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// Defines units which enable the timer to disconnect from the Bluetooth-LE device
    /// due to inactivity.
    /// </summary>
    public enum enTimerUnit
    {
        /// <summary>
        /// Unit for the inactivity disconnect timer value. The same number means a very different
        /// timeout depending on the unit, for example 5 with s is five seconds, but with h it is
        /// five hours.
        /// </summary>
        s,
        min,
        h
    }


    /// <summary>
    /// Interface for the code scanner control.
    /// 
    /// The scanner should not be connected permanently, to save the battery and
    /// to let the tool main PC find the scanner for its own purpose.
    /// </summary>
    public interface ICodeScannerControl
    {
        /// <summary>
        /// the lock that protects access to class data elements (for example <see cref="Settings"/>).
        /// Must not be locked when calling functions that lock this same object.
        /// </summary>
        object LockObject { get; set; }

        /// <summary>
        /// Current code scanner settings. This property is protected by <see cref="LockObject"/>
        /// </summary>
        CodeScannerSettings Settings { get; set; }

        /// <summary>
        /// Serial Number of headstage text box value. Saved when user asks for a new settings file.
        /// Needed to connect the experiment to a headstage serial number when the scanner was not
        /// connected during the settings file request.
        /// </summary>
        string LastUsedHeadStageId { get; set; }

        /// <summary>
        /// Writeonly property, to set available headstage serial numbers to <see cref="CodeScannerSettings"/>.
        /// This list of available headstage serial numbers is used for AutoSettingsFile.
        /// </summary>
        string[] HeadstageSerialNumbers { set; }

        /// <summary>
        /// Returns true if the scan process is active.
        /// </summary>
        bool IsScanning { get; }

        /// <summary>
        /// Returns true if <see cref="Initialize"/> was successful
        /// and connection to scanner is possible.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// List of available macAddresses that was found from last scanning.
        /// </summary>
        List<string> AvailableMacAddresses
        {
            // Replaced on each scan, so an entry may refer to a scanner that is no longer in
            // range. Readers that use it across threads should hold LockObject, as with Settings.
            get; set;
        }

        /// <summary>
        /// Raised when data has been received from the code scanner.
        /// </summary>
        event EventHandler<ScannerDataEventArgs> EvtScannerDataReceived;

        /// <summary>
        /// Returns the subscribers of <see cref="EvtScannerDataReceived"/>.
        /// </summary>
        List<string> GetEvtScannerDataReceivedInvocationList();

        /// <summary>
        /// The pipet needs to update its available serial numbers of connected headstages
        /// in the code scanner control to detect if the same headstage is connected
        /// as last time the user scanned the MacAddress.
        /// </summary>
        event EventHandler EvtUpdateAvailableHeadstageSerialNumbers;

        /// <summary>
        /// For the settings file request and automatic settings file save
        /// we need to remember the headstage serial number, which was last in use.
        /// 
        /// Additionally this event can be raised when the user manually changes the headstage id.
        /// </summary>
        event EventHandler<LastHeadStageIdSetEventArgs> EvtNewLastUsedHsId;

        /// <summary>
        /// Scanner was removed from its originally commissioned MainFrame.
        /// </summary>
        event EventHandler<DisConnectedScannerEventArgs> EvtDisConnectScanner;

        /// <summary>
        /// When we connect to a new scanner after the scanner is no longer on
        /// any of the commissioned devices on all MainFrames, we need to add
        /// it to the those devices.
        /// </summary>
        event EventHandler<string> EvtNewMacAddressDiscovered;

        /// <summary>
        /// Disconnect timer has been changed.
        /// </summary>
        event EventHandler<DisconnectTimerChangedEventArgs> EvtDisconnectTimerChanged;

        /// <summary>
        /// Used for connecting a code scanner to branelor pipet.
        /// </summary>
        void ConnectToScanner();

        /// <summary>
        /// Used for disconnecting the current code scanner candidate.
        /// </summary>
        void DisconnectFromScanner();

        /// <summary>
        /// Used to start scanning for scanners.
        /// </summary>
        ResultTuple StartScanningForScanners();

        /// <summary>
        /// Used to stop scanning for scanners.
        /// </summary>
        ResultTuple StopScanningForScanners();

        /// <summary>
        /// Returns true if there is a connection to a code scanner.
        /// </summary>
        bool IsCurrentlyConnectedToScanner();

        /// <summary>
        /// Sets the last used headstage serial number.
        /// </summary>
        ResultTuple SetInitialLastUsedHeadStageId(string headStageSerialNumber);

        /// <summary>
        /// Returns the current macaddress string.
        /// </summary>
        string GetCurrentMacAddress();

        /// <summary>
        /// Sets the current macaddress string.
        /// </summary>
        void SetCurrentMacAddress(string macAddress);
        

        /// <summary>
        /// Initializes the CodeScanner Bluetooth functions.
        /// </summary>
        ResultTuple Initialize();
    }
}
