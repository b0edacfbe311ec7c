using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.RawData;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// Encapsulates view model for bandpass filter processor settings.
    /// </summary>
    public class SpectralFilterRunnerSettingsViewModel : BaseRunnerSettingsViewModel
    {
        /// <summary>
        /// Gets DataSourceSettings object used to get additional information when 
        /// necessary.
        /// </summary>
        public DataSourceSettings DataSourceSettings { get; private set; }

        #region Constructor

        /// <summary>
        /// Constructor of SpectralFilterRunnerSettingsViewModel class.
        /// </summary>
        public SpectralFilterRunnerSettingsViewModel()
            : base()
        {
            // Placeholder settings so the getters have an object to read before the first Populate
            // call; Populate replaces them.
            this.settings = new SpectralFilterAlgorithmSettings(0, 1L);
            // Starts with an empty DataSourceSettings so the hardware filter and sampling rate
            // helpers have something to read before Populate.
            this.DataSourceSettings = new DataSourceSettings();
        }
        #endregion

        #region HighPassFilter/LowPassFilter/NotchFilter editing
        
        /// <summary>
        /// Populates dialog with new settings, after first disabling auto-processing when data changes.
        /// </summary>
        /// <param name="newSettings">New spectral filter settings to use in display</param>
        public void Populate(SpectralFilterAlgorithmSettings newSettings, DataSourceSettings dataSourceSettings, Dictionary<string,bool> hasValue)
        {
            // Clears userAction while the controls are refilled, so value changes raised by
            // repopulating the controls are not handled as user edits. It must be restored at the
            // end.
            this.userAction = false;

            // Settings, hasValue and DataSourceSettings must all be assigned before
            // SignalPopulate, because listeners read the new values back through the getters
            // below.
            this.settings = newSettings;            
            this.hasValue = hasValue;
            this.DataSourceSettings = dataSourceSettings;

            this.wellID = newSettings.ID;
            // Tick is taken from the data source here, unlike the spike view models, which receive
            // it as a parameter.
            this.tick = DataSourceSettings.Tick;

            // Raised only after every field is in place. Moving it above the assignments would let
            // listeners display the previous well's values.
            SignalPopulate(enAnalysisInstrument.SpectralFilter);

            // Turns user edits back on. If SignalPopulate throws, this line is skipped and
            // userAction stays false.
            this.userAction = true;
        }
        /// <summary>
        /// Process result to change in checkbox that enables/disables high pass filter, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessHighPassActiveResult(Boolean? newValue)
        {
            // All filter edits go to the UseSpectralFilter instrument. The string must match the
            // settings property name and its hasValue key exactly.
            ProcessBoolResult(enAnalysisInstrument.SpectralFilter, newValue, "HighPassActive");
        }
        /// <summary>
        /// Process result to change in checkbox that enables/disables low pass filter, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessLowPassActiveResult(Boolean? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.SpectralFilter, newValue, "LowPassActive");
        }
        /// <summary>
        /// Process result to change in checkbox that enables/disables the notch filter, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessNotchActiveResult(Boolean? newValue)
        {
            ProcessBoolResult(enAnalysisInstrument.SpectralFilter, newValue, "NotchActive");
        }
        /// <summary>
        /// Process result to selection of high pass filter family, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessHighPassFamilyResult(SpectralFilterAlgorithmSettings.enFamilyType? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.SpectralFilter, newValue, "HighPassFamilyType");
        }
        /// <summary>
        /// Process result to change in text box that changes high pass filter frequency, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessHighPassFrequencyResult(decimal? newValue)
        {
            ProcessDecimalResult(enAnalysisInstrument.SpectralFilter, newValue, "HighPassFrequency");
        }
        /// <summary>
        /// Process result to change in nud control that changes high pass filter order, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessHighPassOrderResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.SpectralFilter, newValue, "HighPassOrder");
        }
        /// <summary>
        /// Process result to change in text box that changes high pass filter ripple amount, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessHighPassRippleResult(decimal? newValue)
        {
            ProcessDecimalResult(enAnalysisInstrument.SpectralFilter, newValue, "HighPassRippleDb");
        }
        /// <summary>
        /// Process result to change in nud control that changes low pass filter family, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessLowPassFamilyResult(SpectralFilterAlgorithmSettings.enFamilyType? newValue)
        {
            ProcessEnumResult(enAnalysisInstrument.SpectralFilter, newValue, "LowPassFamilyType");
        }
        /// <summary>
        /// Process result to change in text box that changes low pass filter frequency, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessLowPassFrequencyResult(decimal? newValue)
        {
            ProcessDecimalResult(enAnalysisInstrument.SpectralFilter, newValue, "LowPassFrequency");
        }
        /// <summary>
        /// Process result to change in nud control that changes low pass filter order, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessLowPassOrderResult(int? newValue)
        {
            ProcessIntResult(enAnalysisInstrument.SpectralFilter, newValue, "LowPassOrder");
        }
        /// <summary>
        /// Process result to change in text box that changes low pass filter ripple amount, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessLowPassRippleResult(decimal? newValue)
        {
            ProcessDecimalResult(enAnalysisInstrument.SpectralFilter, newValue, "LowPassRippleDb");
        }
        /// <summary>
        /// Process result to change in text box that changes notch filter frequency, 
        /// sending the result back.
        /// </summary> 
        /// <param name="newValue">The new value (null for mixed selections)</param>
        public void ProcessNotchFrequencyResult(decimal? newValue)
        {
            ProcessDecimalResult(enAnalysisInstrument.SpectralFilter, newValue, "NotchFrequency");
        }

        #endregion
        #region Getting values from algorithm settings

        /// <summary>
        /// Gets the HighPassActive
        /// </summary>
        /// <returns>the HighPassActive (null for no setting)</returns>
        public Boolean? GetHighPassActive()
        {
            return GetBoolResult("HighPassActive");
        }
        /// <summary>
        /// Gets the HighPassFamilyType
        /// </summary>
        /// <returns>the HighPassFamilyType (null for no setting)</returns>
        public SpectralFilterAlgorithmSettings.enFamilyType? GetHighPassFamilyType()
        {
            // The hasValue key must be present. The Dictionary indexer throws KeyNotFoundException
            // for a missing key. A false entry means the selected wells disagree, so null is
            // shown.
            if (!hasValue["HighPassFamilyType"])
                return null;
            // Only the cast to the spectral settings type exposes the family; settings must hold a
            // SpectralFilterAlgorithmSettings.
            return ((SpectralFilterAlgorithmSettings)settings).HighPassFamilyType;
        }
        /// <summary>
        /// Gets the HighPassFrequency
        /// </summary>
        /// <returns>the HighPassFrequency (null for no setting)</returns>
        public decimal? GetHighPassFrequency()
        {
            return GetDecimalResult("HighPassFrequency");
        }
        /// <summary>
        ///  Gets the HighPassFamilyType as a string.
        /// </summary>
        /// <returns>A string if a high pass family is present, null if not.</returns>
        public string GetHighPassFamilyString()
        {
            return GetFilterFamilyString(GetHighPassFamilyType());
        }
        /// <summary>
        /// Gets the HighPassFrequency as a string.
        /// </summary>
        /// <returns>A string if a high pass frequency is present, null if not.</returns>
        public string GetHighPassFrequencyString()
        {
            // Formatted with the invariant culture, so 0.5 always gives "0.5" and never "0,5"
            // under a comma-decimal locale. A null value (mixed selection) gives null, not an
            // empty string.
            decimal? frequency = GetHighPassFrequency();
            if (frequency != null)
                return frequency.Value.ToString(CultureInfo.InvariantCulture);
            return null;
        }
        /// <summary>
        /// Gets the HighPassOrder
        /// </summary>
        /// <returns>the HighPassOrder (null for no setting)</returns>
        public int? GetHighPassOrder()
        {
            return GetIntResult("HighPassOrder");
        }
        /// <summary>
        /// Gets the HighPassRippleDb
        /// </summary>
        /// <returns>the HighPassRippleDb (null for no setting)</returns>
        public decimal? GetHighPassRippleDb()
        {
            return GetDecimalResult("HighPassRippleDb");
        }
        /// <summary>
        /// Gets the LowPassActive
        /// </summary>
        /// <returns>the LowPassActive (null for no setting)</returns>
        public Boolean? GetLowPassActive()
        {
            return GetBoolResult("LowPassActive");
        }
        /// <summary>
        /// Gets the LowPassFamilyType
        /// </summary>
        /// <returns>the LowPassFamilyType (null for no setting)</returns>
        public SpectralFilterAlgorithmSettings.enFamilyType? GetLowPassFamilyType()
        {
            if (!hasValue["LowPassFamilyType"])
                return null;
            return ((SpectralFilterAlgorithmSettings)settings).LowPassFamilyType;
        }
        /// <summary>
        /// Gets the LowPassFrequency
        /// </summary>
        /// <returns>the LowPassFrequency (null for no setting)</returns>
        public decimal? GetLowPassFrequency()
        {
            return GetDecimalResult("LowPassFrequency");
        }
        /// <summary>
        ///  Gets the LowPassFamilyType as a string.
        /// </summary>
        /// <returns>A string if a low pass family is present, null if not.</returns>
        public string GetLowPassFamilyString()
        {
            return GetFilterFamilyString(GetLowPassFamilyType());
        }
        /// <summary>
        /// Gets the LowPassFrequency as a string.
        /// </summary>
        /// <returns>A string if a low pass frequency is present, null if not.</returns>
        public string GetLowPassFrequencyString()
        {
            decimal? frequency = GetLowPassFrequency();
            if (frequency != null)
                return frequency.Value.ToString(CultureInfo.InvariantCulture);
            return null;
        }
        /// <summary>
        /// Gets the LowPassOrder
        /// </summary>
        /// <returns>the LowPassOrder (null for no setting)</returns>
        public int? GetLowPassOrder()
        {
            return GetIntResult("LowPassOrder");
        }
        /// <summary>
        /// Gets the LowPassRippleDb
        /// </summary>
        /// <returns>the LowPassRippleDb (null for no setting)</returns>
        public decimal? GetLowPassRippleDb()
        {
            return GetDecimalResult("LowPassRippleDb");
        }
        /// <summary>
        /// Gets the NotchActive
        /// </summary>
        /// <returns>the NotchActive (null for no setting)</returns>
        public Boolean? GetNotchActive()
        {
            return GetBoolResult("NotchActive");
        }
        /// <summary>
        /// Gets the NotchFrequency
        /// </summary>
        /// <returns>the NotchFrequency (null for no setting)</returns>
        public decimal? GetNotchFrequency()
        {
            return GetDecimalResult("NotchFrequency");
        }
        /// <summary>
        /// Gets the NotchFrequency as a string.
        /// </summary>
        /// <returns>A string if a notch frequency is present, null if not.</returns>
        public string GetNotchFrequencyString()
        {
            decimal? frequency = GetNotchFrequency();
            if (frequency != null)
                return frequency.Value.ToString(CultureInfo.InvariantCulture);
            return null;
        }
        #endregion
        #region Getting fields for controls

        /// <summary>
        /// Check if the rippleDb fields should be visible.
        /// </summary>
        /// <param name="familyType"></param>
        /// <returns></returns>
        public bool IsRippleVisible(SpectralFilterAlgorithmSettings.enFamilyType? familyType)
        {
            if (!familyType.HasValue)
                return false;
            return ((familyType.Value == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI)
                        || (familyType.Value == SpectralFilterAlgorithmSettings.enFamilyType.Elliptic));
        }

        /// <summary>
        /// Parse the filter family text.
        /// </summary>
        /// <param name="text"></param>
        /// <returns>The corresponding enum or null.</returns>
        public SpectralFilterAlgorithmSettings.enFamilyType? ParseFilterFamily(string text)
        {
            // Matching is exact and case-sensitive against the display strings from
            // GetFilterFamilyString. Null or empty gives null, and any other unmatched text gives
            // Unknown rather than an error.
            if (String.IsNullOrEmpty(text))
                return null;
            else if (text == "Bessel")
                return SpectralFilterAlgorithmSettings.enFamilyType.Bessel;
            else if (text == "Butterworth")
                return SpectralFilterAlgorithmSettings.enFamilyType.Butterworth;
            else if (text == "Chebyshev Type I")
                return SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI;
            else
                return SpectralFilterAlgorithmSettings.enFamilyType.Unknown;
        }

        /// <summary>
        /// Checks whether the current well has any electrode entities.
        /// </summary>
        /// <returns></returns>
        public bool HasEntities()
        {
            // Counts only the entities that belong to the current well. A well with no electrodes
            // returns false.
            return (DataSourceSettings.OutputStreamElectrodeData.Entities.GetItems(wellID).Count > 0);
        }


        /// <summary>
        /// Helper function to get the text for a high pass filter.
        /// </summary>
        /// <returns></returns>
        public string GetHighPassString()
        {
            // Only the first channel of the well is read, and its hardware filter description
            // stands for the whole well.
            DataStream.InfoChannel info = DataSourceSettings.OutputStreamElectrodeData.Entities.GetItems(wellID).FirstOrDefault();
            // Data counts as missing only when both the order and the cutoff are -1. If just one
            // of them is -1, the text is still built from it.
            if ((info == null) || ((info.HighPassFilterOrder == -1) && (info.HighPassFilterCutOffFrequency == -1))) //Missing or Invalid data.
                return "N/A";
            // The result reads like "2nd order <type> filter, 3000 Hz". The cutoff uses the
            // invariant culture, so the decimal separator is always a point.
            return GetOrderString(info.HighPassFilterOrder) + info.HighPassFilterType + " filter, " +
                            info.HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture) + " Hz";
        }

        /// <summary>
        /// Helper function to get the text for a low pass filter.
        /// </summary>
        /// <returns></returns>
        public string GetLowPassString()
        {
            DataStream.InfoChannel info = DataSourceSettings.OutputStreamElectrodeData.Entities.GetItems(wellID).FirstOrDefault();
            // The same rule as the high pass: "N/A" only when there is no channel, or when both
            // the order and the cutoff are -1.
            if ((info == null) || ((info.LowPassFilterOrder == -1) && (info.LowPassFilterCutOffFrequency == -1)))//Missing or Invalid data.
                return "N/A";
            return GetOrderString(info.LowPassFilterOrder) + info.LowPassFilterType + " filter, " +
                                info.LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture) + " Hz";
        }

        /// <summary>
        /// Builds the ordinal prefix from the last decimal digit of the order, e.g. 1 -&gt; "1st
        /// order ", 4 -&gt; "4th order ". The trailing space lets the filter type follow directly.
        /// </summary>
        private string GetOrderString(int order)
        {
            string result = order.ToString();
            if (order % 10 == 1)
            {
                result += "st order ";
            }
            else if (order % 10 == 2)
            {
                result += "nd order ";
            }
            else if (order % 10 == 3)
            {
                result += "rd order ";
            }
            else
            {
                result += "th order ";
            }
            return result;
        }

        /// <summary>
        /// Helper function to get the text for the sample rate used.
        /// </summary>
        /// <returns></returns>
        public string GetSamplingRateString()
        {
            // The sampling rate is one million divided by Tick, so Tick is read as microseconds
            // per sample. For example, Tick 50 gives "20000 Hz". Tick must be nonzero.
            return (1000000 / DataSourceSettings.Tick).ToString() + " Hz";
        }

        /// <summary>
        /// Returns the text representation of the filter family value.
        /// </summary>
        /// <param name="family">The filter family enumeration.</param>
        /// <returns></returns>
        public string GetFilterFamilyString(SpectralFilterAlgorithmSettings.enFamilyType? family)
        {
            if (family == null)
                return null;
            else if (family == SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI)
                return "Chebyshev Type I";
            return family.ToString();
        }

        /// <summary>
        /// The order of the entries is the order offered in the selection control. Only these three
        /// families are listed.
        /// </summary>
        public static readonly SpectralFilterAlgorithmSettings.enFamilyType[] FilterFamilies =
            new SpectralFilterAlgorithmSettings.enFamilyType[]{
             SpectralFilterAlgorithmSettings.enFamilyType.Bessel,
             SpectralFilterAlgorithmSettings.enFamilyType.Butterworth,
             SpectralFilterAlgorithmSettings.enFamilyType.ChebyshevI};
        /// <summary>
        /// The order choices are 1 to 4 for both the high pass and the low pass filter.
        /// </summary>
        public static readonly int[] HighPassOrderSelection = { 1, 2, 3, 4 };
        public static readonly int[] LowPassOrderSelection = { 1, 2, 3, 4 };
        /// <summary>
        /// Ripple choices in dB. They apply only when IsRippleVisible returns true.
        /// </summary>
        public static readonly decimal[] RippleDbSelection = { (decimal)0.5, (decimal)1.0, (decimal)2.0, (decimal)3.0 };
        /// <summary>
        /// The notch frequency choices are 50 and 60 Hz.
        /// </summary>
        public static readonly decimal[] ResonatorFrequencySelection = { 50, 60 };
        /// <summary>
        /// Cutoff choices in Hz, in ascending order from 0.01 to 5000. Values are written as
        /// decimal to avoid binary rounding in the displayed text.
        /// </summary>
        public static readonly decimal[] HighPassFrequencySelection = { (decimal)0.01, (decimal)0.1, (decimal)0.5, 1, 3, 5, 10, 20, 50, 100, 200, 300, 400, 500, 750, 1000, 3000, 5000 };
        /// <summary>
        /// Low pass cutoff choices in Hz, in ascending order from 10 to 10000.
        /// </summary>
        public static readonly decimal[] LowPassFrequencySelection = { 10, 20, 50, 100, 200, 500, 1000, 2000, 3500, 5000, 7000, 10000 };
        #endregion
    }
}
