/*
 * Abstract contract for the application's settings: stimulator, LED stimulator and report-sheet
 * sections, plus XML write and read and a shared helper that checks which element the reader has
 * reached.
 */
using System;
using System.Xml;

using GalmeNex;
using Branelor.InstrumentBase;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings.Stimulator;

namespace Branelor.Multiwell.Settings
{
    public abstract class ApplicationSettings
    {
        #region Stimulator settings
        public abstract Stimulator.StimulatorSettings StimulatorSettings { get; set; }

		public abstract LedStimulatorSettings LedStimulatorSettings { get; set; }
        #endregion

        #region Write methods

        public abstract ReportSheetSettings ReportSheetSettings { get; set; }
        public abstract void Write(XmlWriter writer, bool writeDisplaySettings);
        #endregion

        #region Read methods
        public abstract void Read(XmlReader reader, LoadConfiguration config, GalmeNex.InfoPlate.enPlateLayout layout);
        #endregion

        public abstract void SetExperimentGuid(Guid experiment);
        public abstract bool AlgorithmSettingsEquals(ApplicationSettings other);
        /// <summary>
        /// Returns true without moving when the reader already sits on the named element. Otherwise
        /// it consumes one node, skips to the next content node and compares names, so a false
        /// result still leaves the reader advanced.
        /// </summary>
        protected bool IsNextField(string fieldName, XmlReader reader)
        {
            // The current node may already be the element we are looking for
            if (reader.NodeType == XmlNodeType.Element && reader.Name == fieldName)
            {
                return true;
            }

            // Otherwise, try next element.
            reader.Read();
            reader.IsStartElement();
            return (reader.Name == fieldName);
        }
    }
}
