/*
 * Keeps a catalog of the deck slots, the two pipette mounts and the known labware definitions for
 * a pipetting robot. The constructor fills the free slot list, then creates the labware dictionary
 * and stocks it through CreateDefaultLabware, which first adds one empty list per labware type and
 * only then calls the per-type creation methods that index into those lists. Both pipettes start
 * as null until SetPipette assigns them. Callers then look up pipettes by mount or by type, and
 * labware by its Opentrons ID across all type lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Multiwell.Settings.Pipetting
{
    /// <summary>
    /// Describes the actual configuration/hardware of the pipetting robot. This class is the base for all protocols.
    /// </summary>
    public class InfoPipettor
    {
        /// <summary>
        /// Parsed once from the string into major 3, minor 21, build 2. The field is static and not
        /// readonly, so assigning it changes the value seen through every instance.
        /// </summary>
        public static Version ExpectedOpentronsApiVersion = new Version("3.21.2");

        /// <summary>
        /// The pipette currently mounted on the left side
        /// </summary>
        public InfoPipette LeftPipette { get; private set; }

        /// <summary>
        /// The pipette currently mounted on the right side
        /// </summary>
        public InfoPipette RightPipette { get; private set; }

        /// <summary>
        /// List of all available slots of the deck. These aren't necessarily empty but they can be used by new items on the deck.
        /// </summary>
        public List<int> FreeDeckSlots { get; }

        /// <summary>
        /// List of all labwares in the current hardware configuration.
        /// <b>Note:</b> Although this list is left public mutable intentionally in order to provide maximum flexibility it's recommended to only manipulate this list by using the available default methods.
        /// </summary>
        public Dictionary<InfoLabware.enLabwareType, List<InfoLabware>> AvailableLabware { get; }

        /// <summary>
        /// The order of steps matters: AvailableLabware must be assigned before
        /// CreateDefaultLabware runs, because every creation method indexes into it. LeftPipette
        /// and RightPipette stay null here.
        /// </summary>
        public InfoPipettor()
        {
            // Seven slot numbers are offered; any slot not in this list is never offered by this
            // class. The list is mutable through the getter, and nothing in this class removes
            // entries from it.
            FreeDeckSlots = new List<int> {1, 2, 3, 6, 9, 10, 11};

            AvailableLabware = new Dictionary<InfoLabware.enLabwareType, List<InfoLabware>>();
            CreateDefaultLabware();
        }

        /// <summary>
        /// Returns whatever was last stored for the mount, which is null if SetPipette was never
        /// called for that side or was called with null.
        /// </summary>
        public InfoPipette GetPipette(enMount mount)
        {
            switch (mount)
            {
                case enMount.Left:
                    return LeftPipette;
                case enMount.Right:
                    return RightPipette;
                default:
                    // Reached only for values outside the enum, for example (enMount)2, since Left
                    // is 0 and Right is 1.
                    throw new ArgumentOutOfRangeException(nameof(mount), mount, null);
            }
        }

        /// <summary>
        /// Builds a new pipette from the model and stamps it with the mount before storing it. The
        /// overload below stores the instance as given and never touches its Mount property.
        /// </summary>
        public void SetPipette(InfoPipette.enPipetteModel model, enMount mount)
        {
            var pipette = InfoPipette.Create(model);
            pipette.Mount = mount;
            // Delegates to the instance overload, so the mount switch and its exception for
            // undefined values live in one place.
            SetPipette(pipette, mount);
        }

        /// <summary>
        /// Replaces any pipette already on that mount. Passing null empties the mount, and
        /// GetPipette(mount) then returns null for it.
        /// </summary>
        public void SetPipette(InfoPipette pipette, enMount mount)
        {
            switch (mount)
            {
                case enMount.Left:
                    LeftPipette = pipette;
                    break;
                case enMount.Right:
                    RightPipette = pipette;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mount), mount, null);
            }
        }

        /// <summary>
        /// The left mount is checked first, so if both pipettes share the requested type the left
        /// one is returned. Null entries are skipped, and the result is null when neither mount
        /// matches.
        /// </summary>
        public InfoPipette GetPipette(InfoPipette.enPipetteType pipetteType)
        {
            if (LeftPipette != null && LeftPipette.PipetteType == pipetteType) return LeftPipette;
            if (RightPipette != null && RightPipette.PipetteType == pipetteType) return RightPipette;
            return null;
        }

        /// <summary>
        /// Must run exactly once on a fresh dictionary: Dictionary.Add throws ArgumentException if
        /// any of these type keys already exists, so a second call would fail on the first Add.
        /// </summary>
        private void CreateDefaultLabware()
        {
            // All seven keys are registered before any creation method runs. Those methods read
            // the list through the indexer, which throws KeyNotFoundException for a missing key.
            // The Other list is never filled here and stays empty.
            AvailableLabware.Add(InfoLabware.enLabwareType.TipRack, new List<InfoLabware>());
            AvailableLabware.Add(InfoLabware.enLabwareType.Reservoir, new List<InfoLabware>());
            AvailableLabware.Add(InfoLabware.enLabwareType.CompoundHolder, new List<InfoLabware>());
            AvailableLabware.Add(InfoLabware.enLabwareType.MeaPlate, new List<InfoLabware>());
            AvailableLabware.Add(InfoLabware.enLabwareType.MixPlate, new List<InfoLabware>());
            AvailableLabware.Add(InfoLabware.enLabwareType.Other, new List<InfoLabware>());
            AvailableLabware.Add(InfoLabware.enLabwareType.Trash, new List<InfoLabware>());
            // Each creation method appends only to its own type's list, so changing the order of
            // these six calls does not change the contents of any list.
            CreateDefaultTipRacks();
            CreateDefaultMeaPlates();
            CreateDefaultReservoirs();
            CreateDefaultTrash();
            CreateDefaultMixPlates();
            CreateDefaultCompoundHolders();
        }

        /// <summary>
        /// Ten tube racks are added. Rows times Columns matches the tube count in each ID: 4 × 6 =
        /// 24 for the 24-tube racks and 3 × 5 = 15 for the 15-tube racks. MaxWellVolume follows the
        /// names in microliters, for example 2 ml becomes 2000 and 0.5 ml becomes 500.
        /// </summary>
        private void CreateDefaultCompoundHolders()
        {
            var labware = InfoLabware.Create("opentrons_24_tuberack_eppendorf_2ml_safelock_snapcap");
            labware.Name = "Tuberack 2ml Eppendorf";
            labware.MaxWellVolume = 2000;
            labware.Rows = 4;
            labware.Columns = 6;
            labware.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware);
            var labware2 = InfoLabware.Create("opentrons_24_tuberack_eppendorf_1.5ml_safelock_snapcap");
            labware2.Name = "Tuberack 1.5ml Eppendorf";
            labware2.MaxWellVolume = 1500;
            labware2.Rows = 4;
            labware2.Columns = 6;
            labware2.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware2);
            var labware3 = InfoLabware.Create("opentrons_24_tuberack_generic_2ml_screwcap");
            labware3.Name = "Tuberack 2ml Screwcap";
            labware3.MaxWellVolume = 2000;
            labware3.Rows = 4;
            labware3.Columns = 6;
            labware3.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware3);
            var labware4 = InfoLabware.Create("opentrons_24_tuberack_nest_0.5ml_screwcap");
            labware4.Name = "Tuberack 0.5ml NEST Screwcap";
            labware4.MaxWellVolume = 500;
            labware4.Rows = 4;
            labware4.Columns = 6;
            labware4.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware4);
            var labware5 = InfoLabware.Create("opentrons_24_tuberack_nest_1.5ml_screwcap");
            labware5.Name = "Tuberack 1.5ml NEST Screwcap";
            labware5.MaxWellVolume = 1500;
            labware5.Rows = 4;
            labware5.Columns = 6;
            labware5.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware5);
            var labware6 = InfoLabware.Create("opentrons_24_tuberack_nest_1.5ml_snapcap");
            labware6.Name = "Tuberack 1.5ml NEST Snapcap";
            labware6.MaxWellVolume = 1500;
            labware6.Rows = 4;
            labware6.Columns = 6;
            labware6.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware6);
            var labware7 = InfoLabware.Create("opentrons_24_tuberack_nest_2ml_screwcap");
            labware7.Name = "Tuberack 2ml NEST Screwcap";
            labware7.MaxWellVolume = 2000;
            labware7.Rows = 4;
            labware7.Columns = 6;
            labware7.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware7);
            var labware8 = InfoLabware.Create("opentrons_24_tuberack_nest_2ml_snapcap");
            labware8.Name = "Tuberack 2ml NEST Snapcap";
            labware8.MaxWellVolume = 2000;
            labware8.Rows = 4;
            labware8.Columns = 6;
            labware8.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware8);
            // The 15-position conical rack uses a 3 × 5 grid instead of 4 × 6, and each tube holds
            // 15 ml, stored as 15000.
            var labware9 = InfoLabware.Create("opentrons_15_tuberack_falcon_15ml_conical");
            labware9.Name = "Tuberack 15 Falcon 15ml";
            labware9.MaxWellVolume = 15000;
            labware9.Rows = 3;
            labware9.Columns = 5;
            labware9.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware9);
            var labware10 = InfoLabware.Create("opentrons_15_tuberack_nest_15ml_conical");
            labware10.Name = "Tuberack 15 Nest 15ml";
            labware10.MaxWellVolume = 15000;
            labware10.Rows = 3;
            labware10.Columns = 5;
            labware10.Type = InfoLabware.enLabwareType.CompoundHolder;
            AvailableLabware[InfoLabware.enLabwareType.CompoundHolder].Add(labware10);
        }

        /// <summary>
        /// Six plates are added, each with the standard 96-well layout of 8 rows × 12 columns = 96.
        /// They differ only in ID, name and MaxWellVolume.
        /// </summary>
        private void CreateDefaultMixPlates()
        {
            var labware = InfoLabware.Create("axygen_96_wellplate_2000ul_deep");
            labware.Name = "Axygen 96 Deep Well Plate 2.0 ml";
            labware.MaxWellVolume = 2000;
            labware.Type = InfoLabware.enLabwareType.MixPlate;
            labware.Rows = 8;
            labware.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.MixPlate].Add(labware);
            var labware2 = InfoLabware.Create("usascientific_96_wellplate_2.4ml_deep");
            labware2.Name = "96 Deep Well Plate 2.4ml";
            labware2.MaxWellVolume = 2000;
            labware2.Rows = 8;
            labware2.Columns = 12;
            labware2.Type = InfoLabware.enLabwareType.MixPlate;
            AvailableLabware[InfoLabware.enLabwareType.MixPlate].Add(labware2);
            var labware3 = InfoLabware.Create("nest_96_wellplate_200ul_flat");
            labware3.Name = "96 Well Flat Plate 200 µl";
            labware3.MaxWellVolume = 200;
            labware3.Type = InfoLabware.enLabwareType.MixPlate;
            labware3.Rows = 8;
            labware3.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.MixPlate].Add(labware3);
            var labware4 = InfoLabware.Create("corning_96_wellplate_360ul_flat");
            labware4.Name = "96 Well Flat Plate 360 µl";
            labware4.MaxWellVolume = 360;
            labware4.Type = InfoLabware.enLabwareType.MixPlate;
            labware4.Rows = 8;
            labware4.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.MixPlate].Add(labware4);
            var labware5 = InfoLabware.Create("biorad_96_wellplate_200ul_pcr");
            labware5.Name = "96 Well PCR V-Plate";
            labware5.MaxWellVolume = 200;
            labware5.Type = InfoLabware.enLabwareType.MixPlate;
            labware5.Rows = 8;
            labware5.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.MixPlate].Add(labware5);
            var labware6 = InfoLabware.Create("nest_96_wellplate_2ml_deep");
            labware6.Name = "96 Deep Well Plate 2 ml";
            labware6.MaxWellVolume = 2000;
            labware6.Type = InfoLabware.enLabwareType.MixPlate;
            labware6.Rows = 8;
            labware6.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.MixPlate].Add(labware6);
        }

        /// <summary>
        /// Seven reservoirs are added, each with a single row, so Columns equals the well count: 1
        /// for single-well troughs, 4 for the four-channel one and 12 for the twelve-channel ones.
        /// Volumes are in microliters, for example 300 ml becomes 300000.
        /// </summary>
        private void CreateDefaultReservoirs()
        {
            var labware = InfoLabware.Create("integra_1_reservoir_300000ul");
            labware.Name = "Integra Reservoir 300 ml";
            labware.MaxWellVolume = 300000;
            labware.Rows = 1;
            labware.Columns = 1;
            labware.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware);
            var labware2 = InfoLabware.Create("axygen_1_reservoir_90ml");
            labware2.Name = "1 Well Reservoir 90ml";
            labware2.MaxWellVolume = 90000;
            labware2.Rows = 1;
            labware2.Columns = 1;
            labware2.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware2);
            // Four wells laid out as 1 row × 4 columns, with each well's limit of 12.5 ml stored
            // as 12500.
            var labware3 = InfoLabware.Create("axygen_4_reservoir_12500ul");
            labware3.Name = "4 Well Reservoir 12.5ml";
            labware3.MaxWellVolume = 12500;
            labware3.Rows = 1;
            labware3.Columns = 4;
            labware3.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware3);
            var labware4 = InfoLabware.Create("agilent_1_reservoir_290ml");
            labware4.Name = "1 Well Reservoir 290ml";
            labware4.MaxWellVolume = 290000;
            labware4.Rows = 1;
            labware4.Columns = 1;
            labware4.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware4);
            var labware5 = InfoLabware.Create("nest_12_reservoir_15ml");
            labware5.Name = "12 Well Reservoir 15ml";
            labware5.MaxWellVolume = 15000;
            labware5.Rows = 1;
            labware5.Columns = 12;
            labware5.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware5);
            var labware6 = InfoLabware.Create("nest_1_reservoir_195ml");
            labware6.Name = "1 Well Reservoir 195ml";
            labware6.MaxWellVolume = 195000;
            labware6.Rows = 1;
            labware6.Columns = 1;
            labware6.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware6);
            var labware7 = InfoLabware.Create("usascientific_12_reservoir_22ml");
            labware7.Name = "12 Well Reservoir 22ml";
            labware7.MaxWellVolume = 22000;
            labware7.Rows = 1;
            labware7.Columns = 12;
            labware7.Type = InfoLabware.enLabwareType.Reservoir;
            AvailableLabware[InfoLabware.enLabwareType.Reservoir].Add(labware7);
        }

        /// <summary>
        /// A single trash entry of 1 × 1 wells. Its 1100 ml capacity is stored as 1100000 in the
        /// same microliter scale as the other labware.
        /// </summary>
        private void CreateDefaultTrash()
        {
            var labware = InfoLabware.Create("opentrons_1_trash_1100ml");
            labware.Name = "Fixed Trash";
            labware.MaxWellVolume = 1100000;
            labware.Columns = 1;
            labware.Rows = 1;
            labware.Type = InfoLabware.enLabwareType.Trash;
            AvailableLabware[InfoLabware.enLabwareType.Trash].Add(labware);
        }

        /// <summary>
        /// Two MEA plates are added. The 96-well plate uses 8 × 12 = 96 wells of 200 each, and the
        /// 24-well plate uses 4 × 6 = 24 wells of 2430 each.
        /// </summary>
        private void CreateDefaultMeaPlates()
        {
            var labware = InfoLabware.Create("branelor_multiwell_mea_96");
            labware.Name = "Multiwell-MEA 96 Well Plate";
            labware.MaxWellVolume = 200;
            labware.Rows = 8;
            labware.Columns = 12;
            labware.Type = InfoLabware.enLabwareType.MeaPlate;
            AvailableLabware[InfoLabware.enLabwareType.MeaPlate].Add(labware);
            var labware2 = InfoLabware.Create("branelor_multiwell_mea_24");
            labware2.Name = "Multiwell-MEA 24 Well Plate";
            labware2.MaxWellVolume = 2430;
            labware2.Rows = 4;
            labware2.Columns = 6;
            labware2.Type = InfoLabware.enLabwareType.MeaPlate;
            AvailableLabware[InfoLabware.enLabwareType.MeaPlate].Add(labware2);
        }
        
        /// <summary>
        /// Three 96-position racks are added, each 8 × 12. Here MaxWellVolume carries the tip
        /// capacity: 300, 10 and 1000, matching the figure in each ID.
        /// </summary>
        private void CreateDefaultTipRacks()
        {
            var labware = InfoLabware.Create("opentrons_96_tiprack_300ul");
            labware.Name = "Tip Rack 300 µl";
            labware.MaxWellVolume = 300;
            labware.Rows = 8;
            labware.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.TipRack].Add(labware);
            var labware2 = InfoLabware.Create("opentrons_96_tiprack_10ul");
            labware2.Name = "Tip Rack 10 µl";
            labware2.MaxWellVolume = 10;
            labware2.Rows = 8;
            labware2.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.TipRack].Add(labware2);
            var labware3 = InfoLabware.Create("opentrons_96_tiprack_1000ul");
            labware3.Name = "Tip Rack 1000 µl";
            labware3.MaxWellVolume = 1000;
            labware3.Rows = 8;
            labware3.Columns = 12;
            AvailableLabware[InfoLabware.enLabwareType.TipRack].Add(labware3);
        }

        /// <summary>
        /// Flattens every type list in dictionary enumeration order and returns the first entry
        /// whose OpentronsID equals the argument. The string == comparison is ordinal and
        /// case-sensitive, and the result is null when nothing matches or when opentronsID is null,
        /// because all default IDs are set. If the same ID were added to two lists, only the first
        /// one enumerated would ever be returned.
        /// </summary>
        public InfoLabware GetLabware(String opentronsID)
        {
            return AvailableLabware.SelectMany(x => x.Value).FirstOrDefault(x => x.OpentronsID == opentronsID);
        }

        /// <summary>
        /// The explicit values 0 and 1 are the only ones the mount switches accept; any other cast
        /// value makes them throw ArgumentOutOfRangeException.
        /// </summary>
        public enum enMount
        {
            Left = 0,
            Right = 1,
        }
    }
}
