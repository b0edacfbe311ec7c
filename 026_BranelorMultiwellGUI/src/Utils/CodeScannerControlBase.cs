using Branelor.Multiwell.Settings;
using System;
using System.Collections.Generic;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// Holds the scanner code constants and the static parser shared by all scanner
    /// implementations.
    /// </summary>
    public abstract class CodeScannerControlBase : ICodeScannerControl
    {
        public const string TestCodeString = "BRANELOR Test Code 14151801";
        public const string PlateIdPrefix = "MWP"; // New barcode (i.e. the ones in use for classic, mini and maxi)
        public const string PlateIdPrefixClassic = "MWC"; // Old barcode (i.e. the ones in use for classic)
        public const string HeadstageIdPrefix = "INC";

        public abstract object LockObject { get; set; }

        // Headstage settings have to be set from outside
        public abstract CodeScannerSettings Settings { get; set; }

        public abstract string LastUsedHeadStageId { get; set; }

        public abstract string[] HeadstageSerialNumbers { protected get; set; }

        public abstract bool IsScanning { get; protected set; }

        public abstract bool IsInitialized { get; protected set; }

        public abstract List<string> AvailableMacAddresses { get; set; }

        public abstract event EventHandler<ScannerDataEventArgs> EvtScannerDataReceived;
        public abstract List<string> GetEvtScannerDataReceivedInvocationList();

        public abstract event EventHandler EvtUpdateAvailableHeadstageSerialNumbers;

        public abstract event EventHandler<LastHeadStageIdSetEventArgs> EvtNewLastUsedHsId;

        public abstract event EventHandler<DisConnectedScannerEventArgs> EvtDisConnectScanner;

        public abstract event EventHandler<string> EvtNewMacAddressDiscovered;

        public abstract event EventHandler<DisconnectTimerChangedEventArgs> EvtDisconnectTimerChanged;

        public abstract void ConnectToScanner();

        public abstract void DisconnectFromScanner();

        public abstract ResultTuple StartScanningForScanners();

        public abstract ResultTuple StopScanningForScanners();

        public abstract bool IsCurrentlyConnectedToScanner();

        public abstract ResultTuple SetInitialLastUsedHeadStageId(string headStageSerialNumber);

        public abstract string GetCurrentMacAddress();

        public abstract void SetCurrentMacAddress(string macAddress);

        public abstract ResultTuple Initialize();

        protected abstract void AddToAvailableMacAddresses(string macAddress);

        /// <summary>
        /// Matches any string of the form 'INC12345'.
        /// </summary>
        public static System.Text.RegularExpressions.Regex HeadstageIdRegex = new System.Text.RegularExpressions.Regex("^INC[0-9]{5}$");

        /// <summary>
        /// Either: Matches any string of the form 'MWP123-0003526'.
        ///     or: Matches any string of the form 'MWC123-0003526'.
        /// </summary>
        public static System.Text.RegularExpressions.Regex PlateIdWithPrefixRegex = new System.Text.RegularExpressions.Regex("^(" + PlateIdPrefix + "|" + PlateIdPrefixClassic + ")[0-9]{3}-[0-9]{7}$");

        /// <summary>
        /// Matches any string of the form '123-0003526'.
        /// </summary>
        public static System.Text.RegularExpressions.Regex PlateIdWithoutPrefixRegex = new System.Text.RegularExpressions.Regex("^[0-9]{3}-[0-9]{7}$");

        // For some reason UTF-8 characters get an additional prefix, \000829 for ä or \001066 for ö
        public static System.Text.RegularExpressions.Regex Utf8Regex = new System.Text.RegularExpressions.Regex("^\\\\[0-9]{6}.*$");

        /// <summary>
        /// Accepts six hex pairs separated by ':' or '-'. Separators may be mixed, for example
        /// "00:1A-2B:3C-4D:5E".
        /// </summary>
        public static System.Text.RegularExpressions.Regex MacRegex = new System.Text.RegularExpressions.Regex("^([0-9A-Fa-f]{2}[:-]){5}[0-9A-Fa-f]{2}$");

        /// <summary>
        /// Classifies one scanner read and returns it with its prefix removed. For example,
        /// "INC01234" gives (HeadstageId, "01234") and "MWC123-0003526" gives (Plate,
        /// "123-0003526"). A null read makes Regex.IsMatch throw.
        /// </summary>
        public static (enScannerDataType type, string value) VerifyData(string data)
        {
            (enScannerDataType type, string value) returnVal;

            try
            {
                // filter out \000829 and \001066
                if (Utf8Regex.IsMatch(data))
                    data = data.Remove(0, 7);

                // Exact, case-sensitive match after the prefix strip.
                if (data == TestCodeString)
                {
                    returnVal = (enScannerDataType.Test, TestCodeString);
                }
                else if (HeadstageIdRegex.IsMatch(data))
                {
                    // '$' also matches before a trailing newline, so Trim removes one that slipped
                    // through. Five ASCII digits always fit an int, and leading zeros stay in the
                    // returned string.
                    data = data.Remove(0, HeadstageIdPrefix.Length).Trim();
                    int temp;
                    if (int.TryParse(data, out temp))
                        returnVal = (enScannerDataType.HeadStageId, data);
                    else
                        returnVal = (enScannerDataType.Undefined, data);
                }
                else if (PlateIdWithPrefixRegex.IsMatch(data))
                {
                    // in case of prefix --> remove it, it we will have the full plate id
                    if (data.StartsWith(PlateIdPrefix))
                        data = data.Remove(0, PlateIdPrefix.Length).Trim();
                    else if (data.StartsWith(PlateIdPrefixClassic))
                        data = data.Remove(0, PlateIdPrefixClassic.Length).Trim();

                    // regex match already guarantees that we can only have a string of the form 123-0003526 in this path
                    int temp;
                    data = data.Trim(); // just to be sure nothing is left from before
                    // Three and seven digits both fit an int, since the largest is 9,999,999.
                    if (int.TryParse(data.Split('-')[0], out temp) &&
                        int.TryParse(data.Split('-')[1], out temp))
                        returnVal = (enScannerDataType.PlateId, data);
                    else
                        returnVal = (enScannerDataType.Undefined, data);
                }
                else
                {
                    // unknown
                    returnVal = (enScannerDataType.Undefined, data);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return returnVal;
        }
    }
}
