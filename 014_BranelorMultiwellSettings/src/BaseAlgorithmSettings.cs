/*
 * Base for algorithm settings objects whose values live in a registry of named IAlgorithmParameter
 * entries. Subclasses register their parameters; the base then reads them from XML by element
 * name, copies and compares them entry by entry, and sets or gets them by name through reflection
 * on properties of the same name. Read and Copy switch Notify off while they work and raise one
 * reset event at the end, whereas ChangeParameter raises a change event for each field.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.Reflection;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Utilities;
using GalmeNex;
namespace Branelor.Multiwell.Settings
{
    public abstract class BaseAlgorithmSettings : Branelor.InstrumentBase.Settings
    {
        /// <summary>
        /// Event payload naming the settings object and the changed field, or All for a full reset.
        /// </summary>
        public class ResetEventArgs : EventArgs
        {
            public BaseAlgorithmSettings Settings { get; }
            public string LastChanged { get; }

            public ResetEventArgs(BaseAlgorithmSettings settings, string lastChanged)
            {
                Settings = settings;
                LastChanged = lastChanged;
            }
        }

        internal event EventHandler<ResetEventArgs> EvtSettingChanged;
        internal event EventHandler<ResetEventArgs> EvtReset;

        /// <summary>
        /// Keyed by field name, which is also the XML element name that Read looks up.
        /// </summary>
        Dictionary<String, IAlgorithmParameter> parameters = new Dictionary<String, IAlgorithmParameter>();
        protected AlgorithmParameter<int> paramID;
        public virtual bool Enabled { get; set; } = true;

        public int ID
        {
            get => paramID.Value;
            protected set => paramID.Value = value;
        }

        public abstract void Write(System.Xml.XmlWriter writer);

        protected abstract string GetName();

        /// <summary>
        /// The base constructor runs first, so ID is registered before any subclass constructor
        /// adds its own parameters.
        /// </summary>
        protected BaseAlgorithmSettings(int id)
        {
            paramID = new AlgorithmParameter<int>("ID", id, IntWriter, int.Parse);
            AddParameter(paramID);
        }
        /// <summary>
        /// Reads the given xml-Settings
        /// </summary>
        /// <param name="reader">Reader positioned before the settings element</param>
        public void Read(System.Xml.XmlReader reader)
        {
            Notify = false;
            string myName = GetName();
            // Read followed by IsStartElement moves from before the settings element onto its
            // start tag, so a reader already on that tag would step past it and fail the name
            // check.
            reader.Read();
            reader.IsStartElement();

            if (myName != reader.Name)
            {
                throw new FieldAccessException("Cannot read " + myName + " settings from settings file.");
            }

            Version = int.Parse(reader.GetAttribute("Version"));
            while (reader.Read())
            {
                // Stops at the closing tag of this settings element and leaves the reader there
                // for the caller.
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.Name == myName)
                        break;
                }
                // Empty elements are skipped, so self-closed parameters keep their current values.
                // Unknown names fall back to GetAlias and are otherwise ignored.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (parameters.ContainsKey(reader.Name))
                    {
                        parameters[reader.Name].Read(reader);
                    }
                    else
                    {
                        IAlgorithmParameter param = GetAlias(reader.Name);
                        param?.Read(reader);
                    }
                }
            }
            // Events are switched back on before the single full reset, so that listeners receive
            // it.
            Notify = true;
            SignalFullReset();
        }

        protected virtual IAlgorithmParameter GetAlias(string fieldName)
        {
            return null;
        }

        public void Copy(BaseAlgorithmSettings source, bool copyID = true)
        {
            Notify = false;
            foreach (var key in parameters.Keys)
            {
                // With copyID false, this object keeps its own ID and takes every other value.
                if (key == "ID" && !copyID)
                {
                    continue;
                }
                // source must have every key registered here, or the lookup throws. Values pass
                // through Get and Set, so class and dictionary parameters are copied in place.
                parameters[key].Set(source.parameters[key].Get());
            }
            Notify = true;
            SignalFullReset();
        }

        public void CopyDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            // Each field is updated only when this settings type has registered it.
            if (parameters.ContainsKey("Tick"))
            {
                this.ModifySetting<Int64>("Tick", dataSourceSettings.Tick);
            }

            if (parameters.ContainsKey("ConversionFactor"))
            {
                this.ModifySetting<Int64>("ConversionFactor", dataSourceSettings.ConversionFactor);
            }

            if (parameters.ContainsKey("SignalExponent"))
            {
                this.ModifySetting<int>("SignalExponent", dataSourceSettings.SignalExponent);
            }
        }

        /// <summary>
        /// Sets the value through the public property of the same name, so fieldName must match
        /// both a property and a registered parameter. A value that is already a T is set directly;
        /// otherwise the parameter's Parse converts it, as an enum parameter does with a member
        /// name. The base Parse accepts only the parameter's own type, so an Int64 given for an int
        /// parameter throws ArgumentException.
        /// </summary>
        public void ModifySetting<T> (string fieldName, T value)
        {
            PropertyInfo myPropertyInfo = GetType().GetProperty(fieldName);
            if (myPropertyInfo != null)
            {
                if (parameters[fieldName].Get() is T)
                {
                    myPropertyInfo.SetValue(this, value, null);
                    return;
                }

                var convertedVal = parameters[fieldName].Parse(value);
                if (convertedVal != null)
                {
                    myPropertyInfo.SetValue(this, convertedVal, null);
                    return;
                }

                throw new ArgumentException("Property " + fieldName + " is not a valid target for " + value);
            }
            throw new ArgumentException("Property " + fieldName + " does not exist for " + GetName());
        }

        public object GetSetting(string fieldName)
        {
            PropertyInfo myPropertyInfo = GetType().GetProperty(fieldName);
            if (myPropertyInfo != null)
            {
                object val = myPropertyInfo.GetValue(this, null);
                // Enums come back as their names, which ModifySetting accepts again through the
                // enum parameter's Parse.
                if (val is Enum)
                {
                    return val.ToString();
                }
                return val;
            }
            throw new ArgumentException("Property " + fieldName + " does not exist for " + GetName());
        }

        /// <summary>
        /// Equal counts plus every key being found in other mean identical key sets; each pair is
        /// then compared with the parameter's own Equals.
        /// </summary>
        public bool Equals(BaseAlgorithmSettings other)
        {
            if (parameters.Count != other.parameters.Count)
            {
                return false;
            }

            foreach (var key in parameters.Keys)
            {
                if (!other.parameters.ContainsKey(key))
                {
                    return false;
                }
                if (!parameters[key].Equals(other.parameters[key]))
                {
                    return false;
                }
            }
            return true;
        }

        // Common writer/reader functions
        protected string StringWriter(string val)
        {
            return val;
        }

        protected string StringReader(string val)
        {
            return val;
        }

        /// <summary>
        /// The invariant culture writes numbers such as 1.5 the same way under every machine
        /// locale, so files read back whatever the regional settings.
        /// </summary>
        protected string LongWriter(Int64 val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        protected Int64 LongReader(string s)
        {
            return Int64.Parse(s, CultureInfo.InvariantCulture);
        }

        protected string IntWriter(int val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        protected int IntReader(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        protected string BoolWriter(bool val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        protected bool BoolReader(string s)
        {
            // bool.Parse accepts True or False in any letter case, which covers what BoolWriter
            // produces.
            return bool.Parse(s);
        }

        protected string DecimalWriter(decimal val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        protected decimal DecimalReader(String s)
        {
            return decimal.Parse(s, CultureInfo.InvariantCulture);
        }

        protected string DoubleWriter(double val)
        {
            return val.ToString(CultureInfo.InvariantCulture);
        }

        protected Double DoubleReader(String s)
        {
            return Double.Parse(s, CultureInfo.InvariantCulture);
        }

        protected string EnumWriter<T>(T en)
        {
            return en.ToString();
        }

        protected T EnumReader<T>(String s)
        {
            // Enum.Parse takes the member name that EnumWriter emits and throws on unknown names.
            return (T)Enum.Parse(typeof(T), s);
        }

        protected void AddParameter<T>(AlgorithmParameter<T> param)
        {
            // Dictionary.Add throws when a field name is registered twice.
            parameters.Add(param.FieldName, param);
        }

        /// <summary>
        /// Registers under a key that may differ from param.FieldName, and Read matches element
        /// names against that key.
        /// </summary>
        protected void AddParameter<T>(String fieldName, AlgorithmParameter<T> param)
        {
            parameters.Add(fieldName, param);
        }

        protected void WriteParameter<T>(String fieldName, AlgorithmParameter<T> param, System.Xml.XmlWriter writer)
        {
            writer.WriteElementString(fieldName, param.Write());
        }

        protected void WriteParameter<T>(AlgorithmParameter<T> param, System.Xml.XmlWriter writer)
        {
            WriteParameter(param.FieldName, param, writer);
        }

        protected void SignalSettingsChanged(string field)
        {
            // Does nothing while Notify is false, which Read and Copy use to avoid raising one
            // event per field.
            if (!Notify) return;

            EvtSettingChanged?.Invoke(this, new ResetEventArgs(this, field));
        }

        void SignalFullReset()
        {
            if (!Notify) return;

            EvtReset?.Invoke(this, new ResetEventArgs(this, "All"));
        }

        protected void ChangeParameter<T>(AlgorithmParameter<T> param, T value)
        {
            param.Value = value;
            SignalSettingsChanged(param.FieldName);
        }

        public IEnumerable<String> GetParameterNames()
        {
            return parameters.Keys;
        }
    }
}
