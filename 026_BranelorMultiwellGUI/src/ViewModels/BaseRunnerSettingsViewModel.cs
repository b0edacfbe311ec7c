using Branelor.Multiwell.GUI.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.ViewModels
{
    /// <summary>
    /// Basic settings view model
    /// </summary>
    public abstract class BaseRunnerSettingsViewModel : ViewModelBase
    {
        #region Event handling

        /// <summary>
        /// PopulateEventArgs
        /// </summary>
        public class PopulateEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the instrument
            /// </summary>
            public enAnalysisInstrument Instrument { get; }

            /// <summary>
            /// Initializes a new instance of the <see cref="PopulateEventArgs"/> class
            /// </summary>
            /// <param name="instrument">the instrument</param>
            public PopulateEventArgs(enAnalysisInstrument instrument)
            {
                Instrument = instrument;
            }
        }

        /// <summary>
        /// Int value changed
        /// </summary>
        public event EventHandler<SettingStateChange<int?>> EvtIntSettingChanged;

        /// <summary>
        /// Long value changed
        /// </summary>
        public event EventHandler<SettingStateChange<long?>> EvtLongSettingChanged;

        /// <summary>
        /// String value changed
        /// </summary>
        public event EventHandler<SettingStateChange<string>> EvtStringSettingChanged;

        /// <summary>
        /// Decimal value changed
        /// </summary>
        public event EventHandler<SettingStateChange<decimal?>> EvtDecimalSettingChanged;

        /// <summary>
        /// Bool value changed
        /// </summary>
        public event EventHandler<SettingStateChange<bool?>> EvtBoolSettingChanged;

        /// <summary>
        /// Signal display of changed settings
        /// </summary>
        public event EventHandler<PopulateEventArgs> EvtPopulate;

        #endregion Event handling

        #region fields

        /// <summary>
        /// A flag indicating that changes are directly user initiated
        /// </summary>
        protected bool userAction = true;

        /// <summary>
        /// The WellID this view model is currently edited for (-1 indicates no well = render it disabled)
        /// </summary>
        protected int wellID;

        /// <summary>
        /// The SamplingTick Tick of the underlying recording file
        /// </summary>
        protected long tick;

        /// <summary>
        /// The underlying settings
        /// </summary>
        protected BaseAlgorithmSettings settings;

        /// <summary>
        /// A flag indicating whether a value is available or not
        /// </summary>
        protected Dictionary<string, bool> hasValue;

        #endregion fields

        #region Construction and Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRunnerSettingsViewModel"/> class
        /// </summary>
        protected BaseRunnerSettingsViewModel()
        {
            // Every field name has to be added here before any of the Get or Process helpers run,
            // because they index the dictionary directly.
            hasValue = new Dictionary<string, bool>();
        }

        #endregion Construction and Initialization

        #region Event listeners

        /// <summary>
        /// Send a SettingChanged event using interfaced data
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="s">the event argument</param>
        protected void SendSettingChangeLong(object sender, SettingStateChange<long?> s)
        {
            EvtLongSettingChanged?.Invoke(sender, s);
        }

        /// <summary>
        /// Send a SettingChanged event using interfaced data
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="s">the event argument</param>
        protected void SendSettingChangeInt(object sender, SettingStateChange<int?> s)
        {
            EvtIntSettingChanged?.Invoke(sender, s);
        }

        /// <summary>
        /// Send a SettingChanged event using interfaced data
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="s">the event argument</param>
        protected void SendSettingChangeString(object sender, SettingStateChange<string> s)
        {
            EvtStringSettingChanged?.Invoke(sender, s);
        }

        /// <summary>
        /// Send a SettingChanged event using interfaced data
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="s">the event argument</param>
        protected void SendSettingChangeDecimal(object sender, SettingStateChange<decimal?> s)
        {
            EvtDecimalSettingChanged?.Invoke(sender, s);
        }

        /// <summary>
        /// Sena a SettingChanged event using interfaced data
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="s">the event argument</param>
        protected void SendSettingChangeBool(object sender, SettingStateChange<bool?> s)
        {
            EvtBoolSettingChanged?.Invoke(sender, s);
        }

        /// <summary>
        /// Singal the display update
        /// </summary>
        /// <param name="instrument">the instrument to update the display of</param>
        protected void SignalPopulate(enAnalysisInstrument instrument)
        {
            EvtPopulate?.Invoke(this, new PopulateEventArgs(instrument));
        }

        #endregion Event listeners

        /// <summary>
        /// Corrects the given value and increment for ticks
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="increment">The increment</param>
        /// <returns>The values with correction for the experiments tick</returns>
        public (decimal, decimal) CorrectValueAndIncrementForTick(decimal value, decimal increment)
        {
            // The reference is the recording tick, so both results are whole multiples of it and
            // never below one tick.
            return CorrectValueAndIncrement(value, increment, tick);
        }

        /// <summary>
        /// Corrects the given value and increment for a given reference value
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="increment">The increment</param>
        /// <param name="reference">The reference value</param>
        /// <returns>the corrected value</returns>
        public (decimal, decimal) CorrectValueAndIncrement(decimal value, decimal increment, long reference)
        {
            // The increment is raised to at least one reference step and then rounded up to a
            // whole multiple of it, so a reference of 40 turns an increment of 30 into 40 and 50
            // into 80; a reference of zero makes the modulo throw DivideByZeroException.
            increment = Math.Max(increment, reference);
            if (increment % reference != 0)
            {
                increment = Math.Ceiling(increment / reference) * reference;
            }
            // The value gets the same treatment as the increment: at least one reference step,
            // then rounded up to a multiple, so 90 with a reference of 40 becomes 120.
            value = Math.Max(value, reference);
            if (value % reference != 0)
            {
                value = Math.Ceiling(value / reference) * reference;
            }
            return (value, increment);
        }

        /// <summary>
        /// Corrects the given value for a given increment and a fixed range
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="increment">The increment</param>
        /// <param name="maximum">The maximum value</param>
        /// <param name="minimum">The minimum value</param>
        /// <returns>the corrected value</returns>
        public decimal CorrectValueForIncrement(decimal value, decimal increment, decimal maximum, decimal minimum)
        {
            // Values that already lie on the increment grid are returned unchanged, even when they
            // fall outside minimum and maximum; only off-grid values are snapped and clamped.
            if (value % increment != 0)
            {
                // Snaps down to the grid, so 7.5 with an increment of 2 becomes 6; the loops then
                // step back inside the range by whole increments, which keeps the result on the
                // grid.
                value = Math.Floor(value / increment) * increment;
                // With a range narrower than one increment the second loop can push the value back
                // above the maximum, and a zero increment makes the modulo above throw.
                while (value > maximum)
                {
                    value -= increment;
                }
                while (value < minimum)
                {
                    value += increment;
                }
            }

            return value;
        }

        #region commands handling

        /// <summary>
        /// Deliver the processed user input to the command system
        /// </summary>
        /// <param name="instrument">the instrument</param>
        /// <param name="newValue">The user input</param>
        /// <param name="fieldName">The settings field name</param>
        /// <param name="set">Override the settings root object</param>
        protected void ProcessLongResult(enAnalysisInstrument instrument, long? newValue, string fieldName, BaseAlgorithmSettings set = null)
        {
            BaseAlgorithmSettings setObject = set ?? settings;
            SettingStateChange<long?> command = new SettingStateChange<long?>
            {
                Instrument = instrument,
                FieldName = fieldName,
                OldValue = hasValue[fieldName] ? (long)setObject.GetSetting(fieldName) : default(long?),
                NewValue = newValue
            };
            // Nothing is written or announced while userAction is false, or when the value did not
            // change, which includes null to null; this keeps programmatic refreshes from
            // producing commands.
            if (userAction && command.OldValue != command.NewValue)
            {
                // The flag follows the new value, so clearing the input to null marks the field as
                // empty while leaving the last stored value in the settings object untouched.
                hasValue[command.FieldName] = newValue != null;
                if (newValue != null)
                {
                    setObject.ModifySetting(fieldName, (long)command.NewValue);
                }
                // The event fires after the settings object is modified, so listeners already see
                // the new value when they handle it.
                SendSettingChangeLong(this, command);
            }
        }

        /// <summary>
        /// Query the given setting value
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="set">Override the settings root object</param>
        /// <returns>the setting value or null</returns>
        protected long? GetLongResult(string fieldName, BaseAlgorithmSettings set = null)
        {
            // A field without a value reads as null, whatever the settings object still holds; a
            // field name that was never registered in hasValue throws.
            if (!hasValue[fieldName])
            {
                return null;
            }
            BaseAlgorithmSettings setObject = set ?? settings;
            // The unboxing cast requires the stored setting to be exactly a long; a boxed int
            // stored under this name throws InvalidCastException.
            return (long)setObject.GetSetting(fieldName);
        }

        /// <summary>
        /// Deliver the processed user input to the command system
        /// </summary>
        /// <param name="instrument">the instrument</param>
        /// <param name="newValue">The user input</param>
        /// <param name="fieldName">The settings field name</param>
        /// <param name="set">Override the settings root object</param>
        protected void ProcessIntResult(enAnalysisInstrument instrument, int? newValue, string fieldName, BaseAlgorithmSettings set = null)
        {
            BaseAlgorithmSettings setObject = set ?? settings;
            SettingStateChange<int?> command = new SettingStateChange<int?>
            {
                Instrument = instrument,
                FieldName = fieldName,
                OldValue = hasValue[fieldName] ? (int)setObject.GetSetting(fieldName) : default(int?),
                NewValue = newValue
            };
            // Same rules as the long variant: only user-initiated, actually changed values are
            // written and announced.
            if (userAction && command.OldValue != command.NewValue)
            {
                hasValue[command.FieldName] = newValue != null;
                if (newValue != null)
                {
                    setObject.ModifySetting(fieldName, (int)command.NewValue);
                }
                SendSettingChangeInt(this, command);
            }
        }

        /// <summary>
        /// Query the given setting value
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="set">Override the settings root object</param>
        /// <returns>the setting value or null</returns>
        protected int? GetIntResult(string fieldName, BaseAlgorithmSettings set = null)
        {
            if (!hasValue[fieldName])
            {
                return null;
            }
            BaseAlgorithmSettings setObject = set ?? settings;
            // The stored setting must be boxed as an int for this cast to succeed.
            return (int)setObject.GetSetting(fieldName);
        }

        /// <summary>
        /// Deliver the processed user input to the command system
        /// </summary>
        /// <param name="instrument">the instrument</param>
        /// <param name="newValue">The user input</param>
        /// <param name="fieldName">The settings field name</param>
        /// <param name="set">Override the settings root object</param>
        protected void ProcessBoolResult(enAnalysisInstrument instrument, bool? newValue, string fieldName, BaseAlgorithmSettings set = null)
        {
            BaseAlgorithmSettings setObject = set ?? settings;
            SettingStateChange<bool?> command = new SettingStateChange<bool?>
            {
                Instrument = instrument,
                FieldName = fieldName,
                OldValue = hasValue[fieldName] ? (bool)setObject.GetSetting(fieldName) : default(bool?),
                NewValue = newValue
            };
            // A bool field that is cleared to null is reported as a change from its previous true
            // or false.
            if (userAction && command.OldValue != command.NewValue)
            {
                hasValue[command.FieldName] = newValue != null;
                if (newValue != null)
                {
                    setObject.ModifySetting(fieldName, (bool)command.NewValue);
                }

                SendSettingChangeBool(this, command);
            }
        }

        /// <summary>
        /// Query the given setting value
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="set">Override the settings root object</param>
        /// <returns>the setting value or null</returns>
        protected bool? GetBoolResult(string fieldName, BaseAlgorithmSettings set = null)
        {
            if (!hasValue[fieldName])
            {
                return null;
            }
            BaseAlgorithmSettings setObject = set ?? settings;
            return (bool)setObject.GetSetting(fieldName);
        }


        /// <summary>
        /// Deliver the processed user input to the command system
        /// </summary>
        /// <param name="instrument">the instrument</param>
        /// <param name="newValue">The user input</param>
        /// <param name="fieldName">The settings field name</param>
        /// <param name="set">Override the settings root object</param>
        protected void ProcessStringResult(enAnalysisInstrument instrument, string newValue, string fieldName, BaseAlgorithmSettings set = null)
        {
            BaseAlgorithmSettings setObject = set ?? settings;
            SettingStateChange<string> command = new SettingStateChange<string>
            {
                Instrument = instrument,
                FieldName = fieldName,
                OldValue = hasValue[fieldName] ? setObject.GetSetting(fieldName).ToString() : null,
                NewValue = newValue?.ToString()
            };
            if (userAction && command.OldValue != command.NewValue)
            {
                hasValue[command.FieldName] = newValue != null;
                if (newValue != null)
                {
                    setObject.ModifySetting(fieldName, command.NewValue);
                }
                SendSettingChangeString(this, command);
            }
        }

        /// <summary>
        /// Query the given setting value
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="set">Override the settings root object</param>
        /// <returns>the setting value or null</returns>
        protected string GetStringResult(string fieldName, BaseAlgorithmSettings set = null)
        {
            if (!hasValue[fieldName])
            {
                return null;
            }
            BaseAlgorithmSettings setObject = set ?? settings;
            return (string)setObject.GetSetting(fieldName);
        }

        /// <summary>
        /// Deliver the processed user input to the command system
        /// </summary>
        /// <param name="instrument">the instrument</param>
        /// <param name="newValue">The user input</param>
        /// <param name="fieldName">The settings field name</param>
        /// <param name="set">Override the settings root object</param>
        protected void ProcessDecimalResult(enAnalysisInstrument instrument, decimal? newValue, string fieldName, BaseAlgorithmSettings set = null)
        {
            BaseAlgorithmSettings setObject = set ?? settings;
            SettingStateChange<decimal?> command = new SettingStateChange<decimal?>
            {
                Instrument = instrument,
                FieldName = fieldName,
                OldValue = hasValue[fieldName] ? (decimal)setObject.GetSetting(fieldName) : default(decimal?),
                NewValue = newValue
            };

            // Decimal equality ignores scale, so changing 1.0 to 1.00 is treated as no change.
            if (userAction && command.OldValue != command.NewValue)
            {
                hasValue[command.FieldName] = newValue != null;
                if (newValue != null)
                {
                    setObject.ModifySetting(fieldName, (decimal)command.NewValue);
                }
                SendSettingChangeDecimal(this, command);
            }
        }

        /// <summary>
        /// Query the given setting value
        /// </summary>
        /// <param name="fieldName">the field name</param>
        /// <param name="set">Override the settings root object</param>
        /// <returns>the setting value or null</returns>
        protected decimal? GetDecimalResult(string fieldName, BaseAlgorithmSettings set = null)
        {
            if (!hasValue[fieldName])
            {
                return null;
            }

            BaseAlgorithmSettings setObject = set ?? settings;
            return (decimal)setObject.GetSetting(fieldName);
        }

        /// <summary>
        /// Deliver the processed user input to the command system
        /// </summary>
        /// <param name="instrument">the instrument</param>
        /// <param name="newValue">The user input</param>
        /// <param name="fieldName">The settings field name</param>
        /// <param name="set">Override the settings root object</param>
        /// <typeparam name="T">Enum type</typeparam>
        protected void ProcessEnumResult<T> (enAnalysisInstrument instrument, T newValue, string fieldName, BaseAlgorithmSettings set = null)
        {
            BaseAlgorithmSettings setObject = set ?? settings;
            SettingStateChange<string> command = new SettingStateChange<string>
            {
                Instrument = instrument,
                FieldName = fieldName,
                OldValue = hasValue[fieldName] ? setObject.GetSetting(fieldName).ToString() : null,
                NewValue = newValue?.ToString()
            };
            // Since T is unconstrained, newValue can be null only when it is a reference or
            // nullable type; an enum value always produces a non-null string.
            if (userAction && command.OldValue != command.NewValue)
            {
                hasValue[command.FieldName] = newValue != null;
                if (newValue != null)
                {
                    setObject.ModifySetting(fieldName, command.NewValue);
                }
                SendSettingChangeString(this, command);
            }
        }
       
        #endregion
    }
}
