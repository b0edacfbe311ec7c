/*
 * Builds recorder descriptions for a plate. Each compound and plate region that share at least one
 * well get one entry, or one entry per dose in the multi-dose variant. Each entry takes the next
 * ID from the collection being filled and records the compound identifiers, the region ID, the
 * shared wells, their recording channels and file names from FileNameCreator. Wells with internal
 * compound ID -1 are skipped unless the settings ask for unassigned wells or that group is the
 * only compound.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Branelor.Multiwell.FileIO;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public static class RecorderConfigurator
    {
        public static RecorderInfoCollection GenerateRecorderInfos(RecorderSettings settings, CompoundCollection compounds,
            PlateRegionHandler plateRegionHandler, InfoPlate plate)
        {
            var result = new RecorderInfoCollection();
            var plateRegions = plateRegionHandler.PlateRegions.Values.ToList();

            foreach (var compound in compounds)
            {
                // With a single compound, the -1 group is kept even when RecordUnassignedWells is
                // false.
                if (!settings.RecordUnassignedWells && compounds.Count > 1 &&
                    compound.InternalCompoundID == -1)
                {
                    continue;
                }

                foreach (var plateRegion in plateRegions)
                {
                    // Wells keep the region's order; regions that share no well with the compound
                    // produce no entry.
                    var wellsOfRegionInCompound = plateRegion.Wells.Where(x => compound.WellIDs.Contains(x)).ToList();

                    if (wellsOfRegionInCompound.Count > 0)
                    {
                        var recorderInfo = new RecorderInfo();

                        recorderInfo.ID = result.GetNextID();
                        recorderInfo.InternalCompoundID = compound.InternalCompoundID;
                        recorderInfo.CompoundID = compound.CompoundID;
                        recorderInfo.PlateRegion = plateRegion.ID;

                        recorderInfo.WellIDs = wellsOfRegionInCompound.ToList();
                        // Channels follow well order and then electrode order, unsorted, unlike
                        // PlateRegion.Channels.
                        recorderInfo.ChannelIDs = wellsOfRegionInCompound.SelectMany(x => plate.Wells[x].RecordingElectrodes)
                            .Select(x => x.ChannelID).ToList();

                        // Passes false with no dose label, where the dose variant passes true and
                        // a label.
                        var fileNames = FileNameCreator.GenerateFileName(compound.CompoundID, settings,
                            plate.IsMultiplexPlate(), plateRegion.ID, false, null);

                        recorderInfo.FileNames = fileNames;
                        
                        result.Add(recorderInfo);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GenerateRecorderInfos, but takes compounds from expSettings and adds one
        /// RecorderDoseInfo per dose. Example: a compound with 3 doses per well found in 2 regions
        /// yields 6 entries that share wells and channels per region and differ in DoseIndex and
        /// file name.
        /// </summary>
        public static RecorderInfoCollection GenerateMultiRecorderInfos(RecorderSettings settings,
            ExperimentSettings expSettings,
            PlateRegionHandler plateRegionHandler, InfoPlate plate, string doseAlias)
        {
            var result = new RecorderInfoCollection();
            var uniqueCompoundsConfigurator = new CompoundCollectionConfigurator(expSettings);

            List<Compound> compoundCollection = expSettings.Compounds;
            List<PlateRegion> plateRegions = plateRegionHandler.PlateRegions.Values.ToList();

            foreach (var compound in compoundCollection)
            {
                if (!settings.RecordUnassignedWells && compoundCollection.Count > 1 &&
                    compound.InternalCompoundID == -1)
                {
                    continue;
                }

                // Labels are fetched once per compound and indexed by dose, so the list needs at
                // least GetDosePerWellCount entries.
                var compoundDoseLabels = uniqueCompoundsConfigurator.GetSingleCompoundDilutionSeriesLabels(compound,
                    doseAlias);
                
                foreach (var plateRegion in plateRegions)
                {
                    var wellsOfRegionInCompound = plateRegion.Wells.Where(x => compound.WellIDs.Contains(x)).ToList();
                    if (wellsOfRegionInCompound.Count > 0)
                    {
                        // A compound that reports zero doses gets no entries in any region.
                        for (int doseIndex = 0; doseIndex < compound.GetDosePerWellCount(); ++doseIndex)
                        {
                            var recorderInfo = new RecorderDoseInfo();

                            recorderInfo.ID = result.GetNextID();
                            recorderInfo.InternalCompoundID = compound.InternalCompoundID;
                            recorderInfo.CompoundID = compound.CompoundID;
                            recorderInfo.PlateRegion = plateRegion.ID;

                            recorderInfo.WellIDs = wellsOfRegionInCompound.ToList();
                            recorderInfo.ChannelIDs = wellsOfRegionInCompound
                                .SelectMany(x => plate.Wells[x].RecordingElectrodes).Select(x => x.ChannelID).ToList();

                            var fileNames = FileNameCreator.GenerateFileName(compound.CompoundID, settings,
                                plate.IsMultiplexPlate(), plateRegion.ID, true, compoundDoseLabels[doseIndex]);

                            recorderInfo.FileNames = fileNames;
                            recorderInfo.DoseIndex = doseIndex;

                            result.Add(recorderInfo);
                        }
                    }

                }
            }

            return result;
        }
    }
}
