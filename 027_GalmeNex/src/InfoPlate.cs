/*
 * Describes one electrode plate: for a chosen layout it reads a channel map and a well and
 * electrode layout from XML files in a PlateLayouts folder under the working directory, and writes
 * each hardware channel ID onto the electrode it is routed to. Once a layout has been loaded, a
 * copy goes into a static cache, and later constructors or Initialize calls for that layout are
 * filled from the copy instead of the files. Lookups then find wells and electrodes by grid
 * position, channel ID or well and electrode ID, and split multiplex plates into regions. Static
 * helpers sort layouts into Cardio 2D, opto-stimulation and multiplex groups and map layouts to
 * MEA names and display texts. They also build dictionaries that pair layouts with hardware type
 * codes and labels. EvtReset tells subscribers that Initialize has replaced the plate contents.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GalmeNex
{
    /// <summary>
    /// All geometry properties have private setters, so the plate's contents change only through
    /// the constructors, Initialize and the private Copy.
    /// </summary>
    public class InfoPlate : IWellPlate
    {

        /// <summary>
        /// Raised at the end of Initialize, on both the cached and the file-loading path, after
        /// wells, counts and names have been replaced. The layout constructor never raises it in
        /// practice, because no handler can be attached before the constructor returns.
        /// </summary>
        public event EventHandler EvtReset;

        /// <summary>
        /// One entry of a channel map: the well (MEAID) and the electrode number inside that well
        /// (MEAChID) that a hardware channel is routed to. The channel ID itself is the dictionary
        /// key under which the entry is stored.
        /// </summary>
        internal class MEACh
        {
            /// <summary>
            /// Matched against the keys of Wells in Initialize, so it must use the same numbering
            /// as the well IDs produced by the layout reader.
            /// </summary>
            public int MEAID
            {
                get;
                private set;
            }

            /// <summary>
            /// Compared with InfoElectrode.ID, not with InfoElectrode.ChannelID, when the map is
            /// applied to the wells.
            /// </summary>
            public int MEAChID
            {
                get;
                private set;
            }

            public string MEAName { get; set; }


            /// <summary>
            /// Both IDs are fixed at construction; only MEAName can be set afterwards.
            /// </summary>
            public MEACh( int meaID, int chID )
            {
                MEAID = meaID;
                MEAChID = chID;
            }
        }

        /// <summary>
        /// Layouts known to the software. For every member except Undefined and Dummy, the member
        /// name is the stem of the two XML files Initialize reads, Routing_&lt;name&gt;.xml and
        /// &lt;name&gt;.xml. Renaming a member therefore changes which files are looked up, and the
        /// name also becomes LayoutName.
        /// </summary>
        public enum enPlateLayout
        {
            Undefined = 0,
            Plate_24W300_30GMA = 1,     // Multiwell 24W300/30GMA
            Plate_24W300_30GBA = 2,     // Multiwell 24W300/30GBA
            Plate_24W700_100FMA = 3,    // Multiwell 24W700/100FMA
            Plate_24W700_100FMB = 4,    // Multiwell 24W700/100FMB
            Plate_72W500_100FMA = 5,    // Multiwell 72W500/100FMA
            Plate_72W500_100PMA = 6,    // Multiwell 72W500/100PMA
            Plate_96W700_100GMA = 7,    // Multiwell 96W700/100GMA
            Plate_96W700_100FMA = 8,    // Multiwell 96W700/100FMA
            Plate_24W030MGA = 9,        // Multiwell 24W030MGA
            /// <summary>
            /// Has no files of its own; Initialize loads the Plate_24W700_100FMA files for it.
            /// </summary>
            Dummy = 10,                 // Multiwell testplate
            MEA_6Well_60MEA = 11,       // MEA 60: 6-well bottom plate for Cardio 2D.
            MEA_6Well_256MEA = 12,      // MEA 256: 6-well bottom plate with 256-channel MEAs for Cardio 2D
            MEA_9Well_256MEA = 13,      // MEA 256: 9-well bottom plate with 256-channel MEAs for Cardio 2D
            Plate_96W300_80_1152FMA = 14,// Multiplex 96W300/80FMA
            Plate_24W300_30GBB = 15,     // Multiwell 24W300/30GBB
            Plate_96W_Optostim = 16,    // Multiwell 96 (optoelectronic stimulation)
            Plate_96W700_100GBA = 17,   // Multiwell 96W700/100GBA
            Plate_96W400_80_1152FMB = 18,// Multiplex 96W400/80FMB
            MEA_6Well_256MEA_200_30_MEA2100_v2 = 19,      // MEA 256: 6-well bottom plate with 256-channel MEAs for Cardio 2D with adapter version order no 68-1001
            MEA_9Well_256MEA_300_30_MEA2100_v2 = 20,      // MEA 256: 9-well bottom plate with 256-channel MEAs for Cardio 2D with adapter version order no 68-1001
            Plate_24W300_30_1152GBA = 21, // Multiplex 24W300/30GBA
            MEA_6Well_256MEA_200_30_MEA2100_v3_6w = 22,      // MEA 256: 6-well plate with 252-channel MEAs for Cardio 2D, version of adapter order no 68-1001. Updated mechanical base. Also for Multiwell 6w Cardio systems.
            MEA_9Well_256MEA_300_30_MEA2100_v3_6w = 23,      // MEA 256: 9-well plate with 252-channel MEAs for Cardio 2D, version of adapter order no 68-1001. Updated mechanical base. Also for Multiwell 6w Cardio systems.
            Plate_24W700_100FMC = 24,    // Multiwell 24W700/100FMC
            Plate_96W700_100FMB = 25,    // Multiwell 96W700/100FMB
            Plate_96W700_100GBB = 26,    // Multiwell 96W700/100GBB
            Plate_24W_Optostim = 27,    // Multiwell 24 with LED
            Plate_96W_Optostim_Single = 28,    // Multiwell 96 with LED
            Plate_96W700_100GBC = 29,    // Multiwell 96W700/100GBC
            Plate_96W700_100GBD = 30,    // Multiwell 96W700/100GBD
            Plate_24W700_100PBA = 31,    // Multiwell 24W700/100PBA
            Plate_24W700_100PBB = 32,    // Multiwell 24W700/100PBB
            Plate_96W700_100PBB = 33,    // Multiwell 96W700/100PBB
            Plate_24W300_30GBC = 34,     // Multiwell 24W300/30GBC
            Plate_Linear = 35,           // Linear electrode layout for improved UI testing

            Plate_ICB8_24W700_100FRA = 36,// Sysavik 24W700/100FRA
            Plate_ICB8_96W700_100FRA = 37,// Sysavik 96W700/100FRA
            Plate_ICB8_24W700_50PE2A = 38,// Sysavik 24W700/50PE2A
            Plate_ICB8_24_Dummy = 39,    // Incub8 24 Well Dummy Well Plate
            Plate_ICB8_24_SG = 40,       // Incub8 24 Well Signal Generator Plate
            Plate_ICB8_96_Dummy = 41,    // Incub8 96 Well Dummy Well Plate
            Plate_ICB8_96_SG = 42,       // Incub8 96 Well Signal Generator Plate
            Plate_ICB8_96W700_50PE2A = 43,// Sysavik 96W700/50PE2A
            Plate_ICB8_Linear = 44,       // Linear electrode layout for improved UI testing
            Dish35 = 45,
            Sensomotoric12Well = 46,
            Vitrovivo24WellPlate = 47,
            NetrinTwelfth100wellPlate = 48,
        }

        /// <summary>
        /// Hardware type codes for the Incub8 family, paired with enPlateLayout members in
        /// GetAllIncub8Layouts and GetCorrespondingSpecialIncub8Layouts. The numeric value is what
        /// the " (Cddd)" suffix prints after a cast to int, and every value here fits in that
        /// range.
        /// </summary>
        public enum SysavikPlateTypeEnum : uint
        {
            Plate_ICB8_24_Dummy = 0x00,        // Incub8 24 Well Dummy Well Plate
            Plate_ICB8_24_SG = 0x10,           // Incub8 24 Well Signal Generator Plate
            Plate_ICB8_24W700_100FRA = 0x24,   // Sysavik 24W700/100FRA
            Plate_ICB8_96W700_100FRA = 0x25,   // Sysavik 96W700/100FRA
            Plate_ICB8_24W700_50PE2A = 0x44,   // Sysavik 24W700/50PE2A
            Plate_ICB8_96W700_50PE2A = 0x45,   // Sysavik 96W700/50PE2A
            Plate_ICB8_Linear = 0xFE,          // Linear electrode layout for improved UI testing
            No_Plate = 0xFF,
        };

        /// <summary>
        /// Hardware type codes for the other multiwell plates. Several codes can stand for one
        /// layout in GetAllMultiwellLayouts: Plate_24W700_100PBB_060 and _062 both pair with
        /// Plate_24W700_100PBB, and both dummy codes pair with Dummy.
        /// </summary>
        public enum MultiwellPlateTypeEnum : uint
        {
            Plate_24W700_100FMA = 0x01,   // Multiwell 24W700/100FMA
            Plate_24W030MGA = 0x02,       // Multiwell 24W030MGA
            Plate_72W500_100PMA = 0x03,   // Multiwell 72W500/100PMA
            Plate_72W500_100FMA = 0x05,   // Multiwell 72W500/100FMA
            Plate_24W700_100FMB = 0x06,   // Multiwell 24W700/100FMB
            Plate_96W700_100FMA = 0x07,   // Multiwell 96W700/100FMA
            Plate_96W300_80_1152FMA = 0x21,// Multiplex 96W300/80FMA
            Plate_96W400_80_1152FMB = 0x24,// Multiplex 96W400/80FMB
            Plate_24W300_30_1152GBA = 0x28,// Multiplex 24W300/30GBA
            Plate_24W700_100FMC = 0x2C,    // Multiwell 24W700/100FMC
            Plate_96W700_100FMB = 0x30,    // Multiwell 96W700/100FMB
            Plate_96W700_100GBC = 0x31,    // Multiwell 96W700/100GBC
            Plate_96W700_100GBD = 0x33,    // Multiwell 96W700/100GBD
            Plate_24W700_100PBB_060 = 0x3C,    // Multiwell 24W700/100PBB
            Plate_96W700_100PBB = 0x3D,    // Multiwell 96W700/100PBB
            Plate_24W700_100PBB_062 = 0x3E,    // Multiwell 24W700/100PBB
            Plate_Dummy_102 = 0x66,    // Multiwell testplate (red)
            Plate_Dummy_126 = 0x7E,    // Multiwell testplate (black)
            Plate_24W300_30GMA = 0xC1,    // Multiwell 24W300/30GMA
            Plate_96W700_100GMA = 0xC2,    // Multiwell 96W700/100GMA
            Plate_24W300_30GBA = 0xC3,    // Multiwell 24W300/30GBA
            Plate_96W700_100GBA = 0xE0,    // Multiwell 96W700/100GBA
            Plate_24W300_30GBB = 0xE8,    // Multiwell 24W300/30GBB
            Plate_96W700_100GBB = 0xF4,    // Multiwell 96W700/100GBB
            Plate_24W300_30GBC = 0xD4,    // Multiwell 24W300/30GBC
            Plate_Linear = 0xFE,          // Linear electrode layout for improved UI testing
            No_Plate = 0xFF,
        };

        /// <summary>
        /// Process-wide cache holding one loaded plate per layout, Undefined included. Initialize
        /// fills it the first time a layout is loaded from files, and nothing here removes entries,
        /// so file changes made after that first load are not seen. Instances are filled through
        /// Copy, which adds the CreateCopy result for each cached well rather than the cached
        /// InfoWell itself.
        /// </summary>
        private static ConcurrentDictionary<enPlateLayout, InfoPlate> defaultLayouts = new ConcurrentDictionary<enPlateLayout, InfoPlate>();

        /// <summary>
        /// Undefined until Initialize or the layout constructor sets it.
        /// </summary>
        public InfoPlate.enPlateLayout PlateLayout { get; private set; }

        /// <summary>
        /// Taken from the reader's PlateInfo, not computed from Wells.Count, so the two agree only
        /// if the reader makes them agree.
        /// </summary>
        public int WellCount { get; private set; }

        /// <summary>
        /// Like Columns, reported by the reader; GetWell(column, row) searches by each well's
        /// GridLocation and does not check these bounds.
        /// </summary>
        public int Rows { get; private set; }

        public int Columns { get; private set; }

        /// <summary>
        /// Always the enum member name of PlateLayout, for example "Plate_24W700_100FMA", not the
        /// display text from GetLayoutString.
        /// </summary>
        public string LayoutName { get; private set; }

        /// <summary>
        /// Keyed by well ID, the same numbers the channel map uses as MEAID. A file load replaces
        /// the whole dictionary with the reader's one, while Copy clears and refills the existing
        /// one in place.
        /// </summary>
        public Dictionary<int, InfoWell> Wells
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty plate with layout Undefined and an empty, non-null Wells dictionary. Copy and
        /// every lookup enumerate or clear Wells and rely on it never being null.
        /// </summary>
        public InfoPlate()
        {
            PlateLayout = enPlateLayout.Undefined;
            LayoutName = PlateLayout.ToString();
            WellCount = 0;
            Rows = 0;
            Columns = 0;
            Wells = new Dictionary<int, InfoWell>();
        }

        /// <summary>
        /// this() runs first so Wells exists before Copy clears it. A layout seen before is copied
        /// from the cache; any other layout is read from files by Initialize, which also caches the
        /// result.
        /// </summary>
        public InfoPlate( enPlateLayout layout ) : this()
        {
            // The check and the indexer are two separate calls, but no entry is ever removed from
            // the cache, so a key found here is still there for the lookup.
            if( defaultLayouts.ContainsKey( layout ) )
                Copy( defaultLayouts[layout] );
            else
                Initialize( layout );
        }

        /// <summary>
        /// Replaces this plate's contents with the given layout. A cached layout is copied.
        /// Otherwise the channel map and layout files are read, channel IDs are attached to the
        /// electrodes, and a copy of the result is cached. EvtReset fires at the end on both paths.
        /// </summary>
        public void Initialize( enPlateLayout plateLayout )
        {
            if( defaultLayouts.ContainsKey( plateLayout ) )
            {
                Copy( defaultLayouts[plateLayout] );
                if( EvtReset != null )
                    EvtReset( this, EventArgs.Empty );
            }
            else
            {
                // Environment.CurrentDirectory is the process's working directory, not the
                // executable's folder, so changing the working directory changes which
                // PlateLayouts folder is read.
                string strPath = System.Environment.CurrentDirectory;
                // Both paths stay empty only for Undefined, which never reaches the readers.
                string channelMapPath = "";
                string layoutPath = "";

                switch( plateLayout )
                {
                    // Undefined loads nothing: the plate is reset to zero size with a new empty
                    // Wells dictionary, and this state is still cached below.
                    case enPlateLayout.Undefined:

                        WellCount = 0;
                        Rows = 0;
                        Columns = 0;
                        Wells = new Dictionary<int, InfoWell>();
                        break;

                    case enPlateLayout.Dummy:

                        // Example: for Dummy the paths become
                        // <cwd>\PlateLayouts\Routing_Plate_24W700_100FMA.xml and
                        // <cwd>\PlateLayouts\Plate_24W700_100FMA.xml, so the dummy plate gets that
                        // plate's geometry, while PlateLayout and LayoutName still become Dummy
                        // below.
                        channelMapPath = strPath + "\\PlateLayouts\\Routing_" + enPlateLayout.Plate_24W700_100FMA.ToString() + ".xml";
                        layoutPath = strPath + "\\PlateLayouts\\" + enPlateLayout.Plate_24W700_100FMA.ToString() + ".xml";

                        break;

                    default:

                        // Every other layout, Cardio 2D, opto-stimulation and Incub8 ones
                        // included, needs both Routing_<name>.xml and <name>.xml in the folder.
                        channelMapPath = strPath + "\\PlateLayouts\\Routing_" + plateLayout.ToString() + ".xml";
                        layoutPath = strPath + "\\PlateLayouts\\" + plateLayout.ToString() + ".xml";

                        break;
                }
                // Set after the switch and before any file is read, so the cache key below is the
                // requested layout, Dummy included.
                PlateLayout = plateLayout;
                LayoutName = plateLayout.ToString();
                if (plateLayout !=      enPlateLayout.Undefined)
                {
                    IPlateLayoutReader reader;
                    // Every layout that is not Cardio 2D, opto-stimulation and Incub8 ones
                    // included, is read with McSuiteLayoutReader. Only the seven layouts listed in
                    // IsCardio2DLayout use Cardio2DLayoutReader.
                    if (IsReadableAsMultiwellMeaLayout(plateLayout))                    
                        reader = new McSuiteLayoutReader();                                        
                    else                    
                        reader = new Cardio2DLayoutReader();                    

                    // Key is the hardware channel ID; the value names the well and the electrode
                    // number inside that well.
                    Dictionary<int, MEACh> meaChannels = reader.LoadChannelMapFromFile(channelMapPath);

                    // Load business table to get GUI specific recording and stimulation setups
                    InfoWell wellTemplate = reader.LoadElectrodeLayoutFromFile(layoutPath);
                    // The plate reader gets the electrode template read from the same layout file
                    // together with the channel map, and returns the wells with their grid
                    // positions and the plate counts.
                    PlateInfo plateInfo   = reader.LoadPlateLayout(layoutPath, wellTemplate, meaChannels);

                    // The reader's dictionary becomes Wells as is, and the three counts are taken
                    // as reported rather than derived from it.
                    Wells             = plateInfo.Wells;
                    WellCount         = plateInfo.WellCount;
                    Columns           = plateInfo.Columns;
                    Rows              = plateInfo.Rows;

                    // Writes each channel ID onto the electrode it is routed to. Example: key 17
                    // with value (MEAID 3, MEAChID 12) sets ChannelID 17 on the electrode with ID
                    // 12 in well 3, in both its recording and its stimulation list. Entries whose
                    // MEAID is not a well key are skipped without error. Electrodes with no map
                    // entry keep their ChannelID unchanged.
                    foreach (KeyValuePair<int,MEACh> meaCh in meaChannels)
                    {
                        if (Wells.ContainsKey(meaCh.Value.MEAID))
                        {
                            foreach (InfoElectrode electrode in Wells[meaCh.Value.MEAID].RecordingElectrodes)
                            {
                                // Within each list only the first electrode with a matching ID
                                // receives the channel.
                                if (electrode.ID == meaCh.Value.MEAChID)
                                {
                                    electrode.ChannelID = meaCh.Key;
                                    break;
                                }
                            }

                            // Stimulation electrodes are matched separately, so an electrode ID
                            // present in both lists gets the same channel ID in both.
                            foreach (InfoElectrode electrode in Wells[meaCh.Value.MEAID].StimulationElectrodes)
                            {
                                if (electrode.ID == meaCh.Value.MEAChID)
                                {
                                    electrode.ChannelID = meaCh.Key;
                                    break;
                                }
                            }

                        }

                    }

                }

                // The copy is taken after channel IDs were attached, so later loads of this layout
                // get the mapped electrodes without reading files; those later calls take the
                // cached branch at the top.
                if (!defaultLayouts.ContainsKey(this.PlateLayout))
                {
                    // The cache entry is a separate InfoPlate with its own Wells dictionary, while
                    // this instance keeps the reader's dictionary.
                    defaultLayouts[this.PlateLayout] = new InfoPlate();
                    defaultLayouts[this.PlateLayout].Copy(this);
                }

                if (EvtReset != null)
                    EvtReset(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Picks the reader in Initialize: true for every layout that is not Cardio 2D, including
        /// Undefined and the opto-stimulation layouts.
        /// </summary>
        static bool IsReadableAsMultiwellMeaLayout(enPlateLayout layout)
        {
            return !IsCardio2DLayout(layout);
        }

        /// <summary>
        /// Narrower than IsReadableAsMultiwellMeaLayout, because it is also false for the three
        /// opto-stimulation layouts and for Undefined. Example: Plate_96W_Optostim is read with
        /// McSuiteLayoutReader yet reports false here.
        /// </summary>
        public static bool IsMultiwellMeaLayout(enPlateLayout layout)
        {
            return !IsCardio2DLayout(layout)
                && !IsOptoStimLayout(layout)
                && layout != InfoPlate.enPlateLayout.Undefined;
        }

        /// <summary>
        /// True only for the three LED stimulation layouts, 24-well, 96-well and 96-well single.
        /// </summary>
        static bool IsOptoStimLayout(enPlateLayout layout)
        {
            return layout == InfoPlate.enPlateLayout.Plate_24W_Optostim
                || layout == InfoPlate.enPlateLayout.Plate_96W_Optostim
                || layout == InfoPlate.enPlateLayout.Plate_96W_Optostim_Single;

        }


        /// <summary>
        /// These seven layouts are the only ones read with Cardio2DLayoutReader. A Cardio 2D layout
        /// missing from this list would be read with McSuiteLayoutReader instead.
        /// </summary>
        static bool IsCardio2DLayout(enPlateLayout layout)
        {
            return layout == InfoPlate.enPlateLayout.MEA_6Well_60MEA
                || layout == InfoPlate.enPlateLayout.MEA_9Well_256MEA
                || layout == InfoPlate.enPlateLayout.MEA_6Well_256MEA
                || layout == InfoPlate.enPlateLayout.MEA_6Well_256MEA_200_30_MEA2100_v2
                || layout == InfoPlate.enPlateLayout.MEA_9Well_256MEA_300_30_MEA2100_v2
                || layout == InfoPlate.enPlateLayout.MEA_6Well_256MEA_200_30_MEA2100_v3_6w
                || layout == InfoPlate.enPlateLayout.MEA_9Well_256MEA_300_30_MEA2100_v3_6w;
        }



        // Mapping well and electrode list to channel list

        public InfoWell GetWell( int column, int row )
        {
            // Linear search that compares each well's GridLocation, X against the column and Y
            // against the row. It returns the first match in dictionary enumeration order, or null
            // if no well has that position.
            foreach( InfoWell well in Wells.Values )
            {
                if( well.GridLocation.X == column && well.GridLocation.Y == row )
                {
                    return well;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the channel ID against recording electrodes only, so a channel assigned solely
        /// to a stimulation electrode gives null. The search stops at the first well holding a
        /// match.
        /// </summary>
        public InfoWell GetWell( int channelID )
        {
            foreach( InfoWell well in Wells.Values )
            {
                foreach( InfoElectrode electrode in well.RecordingElectrodes )
                {
                    if( electrode.ChannelID == channelID )
                    {
                        return well;
                    }
                }
            }
            return null;
        }

        public List<int> GetWellIDs()
        {
            // Sorted ascending, whatever order the wells were added to the dictionary in.
            return Wells.Keys.OrderBy( x => x ).ToList();
        }

        /// <summary>
        /// Same search as GetWell(channelID) but returns the electrode: recording electrodes only,
        /// first match, null if none.
        /// </summary>
        public InfoElectrode GetElectrode( int channelID)
        {
            foreach( InfoWell well in Wells.Values )
            {
                foreach( InfoElectrode electrode in well.RecordingElectrodes )
                {
                    if( electrode.ChannelID == channelID )
                    {
                        return electrode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up by electrode number within one well (InfoElectrode.ID, the value the channel
        /// map calls MEAChID), not by channel ID. An unknown well ID or an electrode that is only
        /// in the stimulation list gives null.
        /// </summary>
        public InfoElectrode GetElectrode( int wellID, int electrodeID )
        {
            if( Wells.ContainsKey( wellID ) )
            {
                foreach( InfoElectrode electrode in Wells[wellID].RecordingElectrodes )
                {
                    if( electrode.ID == electrodeID )
                    {
                        return electrode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Applies the static check to this plate's current layout.
        /// </summary>
        public bool IsMultiplexPlate()
        {
            return IsMultiplexPlate( this.PlateLayout );
        }

        /// <summary>
        /// True only for the three 1152-channel layouts, the only ones GetWellsInPlateRegion
        /// divides into regions.
        /// </summary>
        public static bool IsMultiplexPlate( enPlateLayout layout )
        {
            switch( layout )
            {
                case enPlateLayout.Plate_96W300_80_1152FMA:
                case enPlateLayout.Plate_96W400_80_1152FMB:
                case enPlateLayout.Plate_24W300_30_1152GBA:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// For multiplex plates returns the wells of one region in dictionary enumeration order.
        /// For every other layout, regionID is ignored and a new list of all wells is returned.
        /// </summary>
        public List<InfoWell> GetWellsInPlateRegion( int regionID )
        {
            List<InfoWell> wellsInPlateRegion = new List<InfoWell>();

            if( IsMultiplexPlate() )
            {
                // The two 96-well multiplex layouts group wells by column.
                if( ( PlateLayout == enPlateLayout.Plate_96W300_80_1152FMA ) ||
                ( PlateLayout == enPlateLayout.Plate_96W400_80_1152FMB )
                )
                {
                    foreach( int wellID in Wells.Keys )
                    {
                        // Example: a well at GridLocation.X = 5 gives 5 % 4 = 1 and belongs to
                        // region 1. For non-negative columns only IDs 0 to 3 can match, and any
                        // other regionID gives an empty list.
                        if( Wells[wellID].GridLocation.X % 4 == regionID )
                        {
                            wellsInPlateRegion.Add( Wells[wellID] );
                        }
                    }
                }
                else if( PlateLayout == enPlateLayout.Plate_24W300_30_1152GBA )
                {
                    foreach( int wellID in Wells.Keys )
                    {
                        if( Wells[wellID].GridLocation.Y % 4 == regionID )
                        {
                            wellsInPlateRegion.Add( Wells[wellID] );
                        }
                    }
                }
            }
            else
            {
                // Every well, whatever regionID is.
                wellsInPlateRegion = Wells.Values.ToList();
            }

            return wellsInPlateRegion;
        }

        /// <summary>
        /// Maps the current layout to a fixed MEA name. Unlike GetLayoutString it has no fallback:
        /// Dish35, Sensomotoric12Well, Vitrovivo24WellPlate, NetrinTwelfth100wellPlate and any
        /// value without a member throw ArgumentException. Some layouts share a name, such as both
        /// 96-well Optostim layouts ("LED-stim-96well") and both linear layouts ("288-Linear"), so
        /// a name does not identify one layout.
        /// </summary>
        public string GetMeaName()
        {
            switch (this.PlateLayout)
            {
                case enPlateLayout.Plate_24W030MGA:
                    return "288-24wellMEA300/30MGA";
                case enPlateLayout.Plate_24W300_30GMA:
                    return "288-24wellMEA300/30GMA";
                case enPlateLayout.Plate_24W300_30GBA:
                    return "288-24wellMEA300/30GBA";
                case enPlateLayout.Plate_24W300_30GBB:
                    return "288-24wellMEA300/30GBB";
                case enPlateLayout.Plate_24W300_30GBC:
                    return "288-24wellMEA300/30GBC";
                case enPlateLayout.Plate_24W700_100FMA:
                    return "288-24wellMEA700/100FMA";
                case enPlateLayout.Plate_24W700_100FMB:
                    return "288-24wellMEA700/100FMB";
                case enPlateLayout.Plate_72W500_100FMA:
                    return "288-72wellMEA500/100FMA";
                case enPlateLayout.Plate_72W500_100PMA:
                    return "288-72wellMEA500/100PMA";
                case enPlateLayout.Plate_96W700_100FMA:
                    return "288-96wellMEA700/100FMA";
                case enPlateLayout.Plate_96W700_100GMA:
                    return "288-96wellMEA700/100GMA";
                case enPlateLayout.Plate_96W700_100GBA:
                    return "288-96wellMEA700/100GBA";
                case enPlateLayout.Plate_96W300_80_1152FMA:
                    return "1152-96wellMEA300/80FMA";
                case enPlateLayout.Plate_24W300_30_1152GBA:
                    return "1152-24wellMEA300/30GBA";
                case enPlateLayout.Plate_24W700_100FMC:
                    return "288-24wellMEA700/100FMC";
                case enPlateLayout.Plate_96W700_100FMB:
                    return "288-96wellMEA700/100FMB";
                case enPlateLayout.Plate_96W700_100GBB:
                    return "288-96wellMEA700/100GBB";
                case enPlateLayout.Plate_96W700_100GBC:
                    return "288-96wellMEA700/100GBC";
                case enPlateLayout.Plate_96W700_100GBD:
                    return "288-96wellMEA700/100GBD";
                case enPlateLayout.Plate_24W700_100PBA:
                    return "288-24wellMEA700/100PBA";
                case enPlateLayout.Plate_24W700_100PBB:
                    return "288-24wellMEA700/100PBB";
                case enPlateLayout.Plate_96W700_100PBB:
                    return "288-96wellMEA700/100PBB";
                case enPlateLayout.Dummy:
                    return "Dummy";
                // Lower-case "undefined" here, whereas GetLayoutString returns "Unknown" for the
                // same layout.
                case enPlateLayout.Undefined:
                    return "undefined";
                case enPlateLayout.MEA_6Well_60MEA:
                    return "MEA_6Well_60MEA_200_30";
                case enPlateLayout.MEA_9Well_256MEA:
                    return "MEA_9Well_256MEA_300_30";
                case enPlateLayout.Plate_96W_Optostim:
                    return "LED-stim-96well";
                case enPlateLayout.MEA_6Well_256MEA:
                    return "MEA_6Well_256MEA_200_30";
                case enPlateLayout.Plate_96W400_80_1152FMB:
                    return "1152-96wellMEA400/80FMB";
                case enPlateLayout.MEA_6Well_256MEA_200_30_MEA2100_v2:
                    return "MEA_6Well_256MEA_200_30_MEA2100_v2";
                case enPlateLayout.MEA_9Well_256MEA_300_30_MEA2100_v2:
                    return "MEA_9Well_256MEA_300_30_MEA2100_v2";
                case enPlateLayout.MEA_6Well_256MEA_200_30_MEA2100_v3_6w:
                    return "MEA_6Well_256MEA_200_30_MEA2100_v3_6w";
                case enPlateLayout.MEA_9Well_256MEA_300_30_MEA2100_v3_6w:
                    return "MEA_9Well_256MEA_300_30_MEA2100_v3_6w";
                case enPlateLayout.Plate_24W_Optostim:
                    return "LED-stim-24well";
                case enPlateLayout.Plate_96W_Optostim_Single:
                    return "LED-stim-96well";
                case enPlateLayout.Plate_Linear:
                    return "288-Linear";
                case enPlateLayout.Plate_ICB8_24W700_100FRA:
                    return "288-24wellMEA700/100FRA";
                case enPlateLayout.Plate_ICB8_96W700_100FRA:
                    return "288-96wellMEA700/100FRA";
                case enPlateLayout.Plate_ICB8_24W700_50PE2A:
                    return "288-24wellMEA700/50PE2A";
                case enPlateLayout.Plate_ICB8_24_Dummy:
                    return "288-24well_Dummy_Plate";
                case enPlateLayout.Plate_ICB8_96_Dummy:
                    return "288-96well_Dummy_Plate";
                case enPlateLayout.Plate_ICB8_24_SG:
                    return "288-24well_Signal_Generator";
                case enPlateLayout.Plate_ICB8_96_SG:
                    return "288-96well_Signal_Generator";
                case enPlateLayout.Plate_ICB8_96W700_50PE2A:
                    return "288-96wellMEA700/50PE2A";
                case enPlateLayout.Plate_ICB8_Linear:
                    return "288-Linear";
                default:
                    // The message carries the enum member name, or the number if the value has no
                    // member.
                    throw new ArgumentException("MEA Name not defined for the plate type " + PlateLayout.ToString());
            }
        }

        /// <summary>
        /// Display text for this plate's current layout.
        /// </summary>
        public string GetLayoutString()
        {
            return InfoPlate.GetLayoutString( this.PlateLayout );
        }

        /// <summary>
        /// Display text for a layout. Layouts without a case, such as the three Optostim layouts
        /// and Dish35, fall back to the enum member name, so this never throws. Several layouts
        /// share a text, such as FMA, FMB and FMC all giving the same 24-well epoxy text, so the
        /// text does not identify a layout; the lists below use (layout, code) tuples as keys.
        /// </summary>
        public static string GetLayoutString( enPlateLayout layout )
        {
            switch( layout )
            {
                case enPlateLayout.Undefined:
                    return "Unknown";
                case enPlateLayout.Plate_24W300_30GMA:
                    return "24-Well Plate Glass (24W300/30G-288) V.193";
                case enPlateLayout.Plate_24W300_30GBA:
                    return "24-Well Plate Glass (24W300/30G-288) V.195";
                case enPlateLayout.Plate_24W300_30GBB:
                    return "24-Well Plate Glass (24W300/30G-288) V.232";
                case enPlateLayout.Plate_24W300_30GBC:
                    return "24-Well Plate Glass (24W300/30G-288) V.212";
                case enPlateLayout.Plate_24W700_100FMA:
                case enPlateLayout.Plate_24W700_100FMB:
                case enPlateLayout.Plate_24W700_100FMC:
                    // Three layouts share this text, so it does not tell them apart.
                    return "24-Well Plate Epoxy (24W700/100F-288)";
                case enPlateLayout.Plate_72W500_100FMA:
                    return "72-Well Plate Epoxy (72W500/100F-288)";
                case enPlateLayout.Plate_72W500_100PMA:
                    return "72-Well Plate Epoxy (72W500/100P-288)";
                case enPlateLayout.Plate_96W700_100GMA:
                    return "96-Well Plate Glass (96W700/100G-288)";
                case enPlateLayout.Plate_96W700_100FMA:
                case enPlateLayout.Plate_96W700_100FMB:
                    return "96-Well Plate Epoxy (96W700/100F-288)";
                case enPlateLayout.Plate_96W700_100GBA:
                case enPlateLayout.Plate_96W700_100GBB:
                case enPlateLayout.Plate_96W700_100GBC:
                case enPlateLayout.Plate_96W700_100GBD:
                    // Shares its text with Plate_96W700_100GMA above, and covers four layouts.
                    return "96-Well Plate Glass (96W700/100G-288)";

                case enPlateLayout.Plate_24W030MGA:
                    return "24-Well Plate Glass (24W300/30G-288)";

                case enPlateLayout.Plate_96W300_80_1152FMA:
                    return "96-Well Plate Epoxy (96W300/80F-1152)";
                case enPlateLayout.Plate_96W400_80_1152FMB:
                    return "96-Well Plate Epoxy (96W400/80F-1152)";


                case enPlateLayout.Plate_24W300_30_1152GBA:
                    return "24-Well Plate Glass (24W300/30G-1152)";
                case enPlateLayout.Plate_24W700_100PBA:
                case enPlateLayout.Plate_24W700_100PBB:
                    return "24-Well Plate PET (24W700/100P-288)";
                case enPlateLayout.Plate_96W700_100PBB:
                    return "96-Well Plate PET (96W700/100P-288)";

                case enPlateLayout.Dummy:
                    return "MW288-Testplate";

                case enPlateLayout.MEA_6Well_60MEA:
                    return "6-Well MEA, 54 Channels (60-6wellMEA200/30iR-Ti)";
                case enPlateLayout.MEA_9Well_256MEA:
                    return "9-Well MEA, 252 Channels (256-9wellMEA300/30iR-ITO)";
                case enPlateLayout.MEA_6Well_256MEA:
                    return "6-Well MEA, 252 Channels (256-6wellMEA200/30iR-ITO)";
                case enPlateLayout.MEA_6Well_256MEA_200_30_MEA2100_v2:
                    return "6-Well MEA, 252 Channels (256-6wellMEA200/30iR-ITO) Adapter V.2";
                case enPlateLayout.MEA_9Well_256MEA_300_30_MEA2100_v2:
                    return "9-Well MEA, 252 Channels (256-9wellMEA300/30iR-ITO) Adapter V.2";
                case enPlateLayout.MEA_6Well_256MEA_200_30_MEA2100_v3_6w:
                    return "6-Well MEA, 252 Channels (256-6wellMEA200/30iR-ITO) Adapter V.3";
                case enPlateLayout.MEA_9Well_256MEA_300_30_MEA2100_v3_6w:
                    return "9-Well MEA, 252 Channels (256-9wellMEA300/30iR-ITO) Adapter V.3";

                case enPlateLayout.Plate_Linear:
                    return "288-Linear";

                case enPlateLayout.Plate_ICB8_24W700_100FRA:
                    return "Incub8-24W700/100F-288";
                case enPlateLayout.Plate_ICB8_96W700_100FRA:
                    return "Incub8-96W700/100F-288";
                case enPlateLayout.Plate_ICB8_24W700_50PE2A:
                    return "Incub8-24W700/50PET-288";
                case enPlateLayout.Plate_ICB8_24_Dummy:
                    return "Incub8-TestPlate 24 Well";
                case enPlateLayout.Plate_ICB8_96_Dummy:
                    return "Incub8-TestPlate 96 Well";
                case enPlateLayout.Plate_ICB8_24_SG:
                    return "Incub8-SignalGenerator 24 Well";
                case enPlateLayout.Plate_ICB8_96_SG:
                    return "Incub8-SignalGenerator 96 Well";
                case enPlateLayout.Plate_ICB8_96W700_50PE2A:
                    return "Incub8-96W700/50PET-288";
                case enPlateLayout.Plate_ICB8_Linear:
                    return "288-Linear";
                default:
                    // Example: Plate_24W_Optostim returns "Plate_24W_Optostim".
                    return layout.ToString();
            }
        }

        /// <summary>
        /// Builds (layout, hardware code) → display text for the Incub8 family. The four production
        /// plates come first, sorted by text, then the four dummy and signal-generator entries,
        /// then, only when testMode is true, the linear test layout.
        /// </summary>
        public static Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string> GetAllIncub8Layouts( bool testMode )
        {
            // Appends " (C", the code with at least three digits, and ")". Example:
            // Plate_ICB8_24W700_100FRA is 0x24 = 36, giving "Incub8-24W700/100F-288 (C036)".
            Func<int, string> printCImposedCode = ( p ) => string.Format( " (C{0:D3})", p );

            // The production entries are sorted by text and rebuilt with ToDictionary, so they are
            // inserted in text order; entries added afterwards are not part of the sort. Tuple
            // keys compare by their components, so Add would throw ArgumentException if an entry
            // with the same layout and code were added twice.
            var plates =
                new Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string>()
                {
                    { Tuple.Create( enPlateLayout.Plate_ICB8_24W700_100FRA, SysavikPlateTypeEnum.Plate_ICB8_24W700_100FRA ), GetLayoutString( enPlateLayout.Plate_ICB8_24W700_100FRA ) + printCImposedCode ( (int)SysavikPlateTypeEnum.Plate_ICB8_24W700_100FRA ) },
                    { Tuple.Create( enPlateLayout.Plate_ICB8_96W700_100FRA, SysavikPlateTypeEnum.Plate_ICB8_96W700_100FRA ), GetLayoutString( enPlateLayout.Plate_ICB8_96W700_100FRA ) + printCImposedCode ( (int)SysavikPlateTypeEnum.Plate_ICB8_96W700_100FRA ) },
                    { Tuple.Create( enPlateLayout.Plate_ICB8_24W700_50PE2A, SysavikPlateTypeEnum.Plate_ICB8_24W700_50PE2A ), GetLayoutString( enPlateLayout.Plate_ICB8_24W700_50PE2A ) + printCImposedCode ( (int)SysavikPlateTypeEnum.Plate_ICB8_24W700_50PE2A ) },
                    { Tuple.Create( enPlateLayout.Plate_ICB8_96W700_50PE2A, SysavikPlateTypeEnum.Plate_ICB8_96W700_50PE2A ), GetLayoutString( enPlateLayout.Plate_ICB8_96W700_50PE2A ) + printCImposedCode ( (int)SysavikPlateTypeEnum.Plate_ICB8_96W700_50PE2A ) },
                }.OrderBy( ( kvp ) => kvp.Value ).ToDictionary( kvp => kvp.Key, kvp => kvp.Value );

            // Special plates are added without a code suffix.
            foreach (var kvp in GetAllSpecialIncub8Layouts())
                plates.Add(kvp.Key, kvp.Value);

            // The linear layout is added only in test mode, also without a code suffix.
            if (testMode)
                plates.Add(Tuple.Create(enPlateLayout.Plate_ICB8_Linear, SysavikPlateTypeEnum.Plate_ICB8_Linear), GetLayoutString(enPlateLayout.Plate_ICB8_Linear));

            return plates;
        }

        /// <summary>
        /// Asks GetCorrespondingSpecialIncub8Layouts with the 24-well member of the dummy and of
        /// the signal-generator pair. Each call returns both the 24-well and the 96-well entry, so
        /// the result has four entries.
        /// </summary>
        public static Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string> GetAllSpecialIncub8Layouts()
        {
            var plates = new Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string>();

            foreach (var kvp in GetCorrespondingSpecialIncub8Layouts(enPlateLayout.Plate_ICB8_24_Dummy))
                plates.Add(kvp.Key, kvp.Value);
            foreach (var kvp in GetCorrespondingSpecialIncub8Layouts(enPlateLayout.Plate_ICB8_24_SG))
                plates.Add(kvp.Key, kvp.Value);

            return plates;
        }

        /// <summary>
        /// Given either size of a dummy or signal-generator plate, returns both sizes; any other
        /// layout gives an empty dictionary. Both sizes carry the 24-well hardware code, so the
        /// layout half of the tuple is what tells the two entries apart.
        /// </summary>
        public static Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string> GetCorrespondingSpecialIncub8Layouts( enPlateLayout layout )
        {
            switch (layout)
            {
                case enPlateLayout.Plate_ICB8_24_Dummy:
                case enPlateLayout.Plate_ICB8_96_Dummy:
                    return new Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string>()
                    {
                        { Tuple.Create( enPlateLayout.Plate_ICB8_24_Dummy, SysavikPlateTypeEnum.Plate_ICB8_24_Dummy ), GetLayoutString( enPlateLayout.Plate_ICB8_24_Dummy ) },
                        { Tuple.Create( enPlateLayout.Plate_ICB8_96_Dummy, SysavikPlateTypeEnum.Plate_ICB8_24_Dummy ), GetLayoutString( enPlateLayout.Plate_ICB8_96_Dummy ) },
                    };
                case enPlateLayout.Plate_ICB8_24_SG:
                case enPlateLayout.Plate_ICB8_96_SG:
                    return new Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string>()
                    {
                        { Tuple.Create( enPlateLayout.Plate_ICB8_24_SG, SysavikPlateTypeEnum.Plate_ICB8_24_SG ), GetLayoutString( enPlateLayout.Plate_ICB8_24_SG ) },
                        { Tuple.Create( enPlateLayout.Plate_ICB8_96_SG, SysavikPlateTypeEnum.Plate_ICB8_24_SG ), GetLayoutString( enPlateLayout.Plate_ICB8_96_SG ) },
                    };
                default:
                    return new Dictionary<Tuple<enPlateLayout, SysavikPlateTypeEnum>, string>();
            }
        }

        /// <summary>
        /// Same shape as GetAllIncub8Layouts for the other multiwell plates: eleven coded entries
        /// sorted by text, then the two dummy entries. Here the texts are literals rather than
        /// GetLayoutString results.
        /// </summary>
        public static Dictionary<Tuple<enPlateLayout, MultiwellPlateTypeEnum>, string> GetAllMultiwellLayouts( bool testMode )
        {
            Func<int, string> printCImposedCode = ( p ) => string.Format( " (C{0:D3})", p );

            // Plate_24W700_100PBB appears twice, with codes 0x3C and 0x3E. The keys differ by
            // code, and the texts differ only in the suffix, "24W700/100PET-288 (C060)" and
            // "24W700/100PET-288 (C062)".
            var plates = new Dictionary<Tuple<enPlateLayout, MultiwellPlateTypeEnum>, string>()
            {
                { Tuple.Create( enPlateLayout.Plate_24W700_100FMC, MultiwellPlateTypeEnum.Plate_24W700_100FMC ), "24W700/100F-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_24W700_100FMC ) },
                { Tuple.Create( enPlateLayout.Plate_96W700_100FMB, MultiwellPlateTypeEnum.Plate_96W700_100FMB ), "96W700/100F-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_96W700_100FMB ) },
                { Tuple.Create( enPlateLayout.Plate_96W700_100GBC, MultiwellPlateTypeEnum.Plate_96W700_100GBC ), "96W700/100G-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_96W700_100GBC ) },
                { Tuple.Create( enPlateLayout.Plate_24W700_100PBB, MultiwellPlateTypeEnum.Plate_24W700_100PBB_060 ), "24W700/100PET-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_24W700_100PBB_060 ) },
                { Tuple.Create( enPlateLayout.Plate_96W700_100PBB, MultiwellPlateTypeEnum.Plate_96W700_100PBB ), "96W700/100PET-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_96W700_100PBB ) },
                { Tuple.Create( enPlateLayout.Plate_24W700_100PBB, MultiwellPlateTypeEnum.Plate_24W700_100PBB_062 ), "24W700/100PET-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_24W700_100PBB_062 ) },
                { Tuple.Create( enPlateLayout.Plate_24W300_30GBA, MultiwellPlateTypeEnum.Plate_24W300_30GBA ), "24W300/30G-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_24W300_30GBA ) },
                { Tuple.Create( enPlateLayout.Plate_24W300_30GBC, MultiwellPlateTypeEnum.Plate_24W300_30GBC ), "24W300/30G-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_24W300_30GBC ) },
                { Tuple.Create( enPlateLayout.Plate_96W700_100GBA, MultiwellPlateTypeEnum.Plate_96W700_100GBA ), "96W700/100G-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_96W700_100GBA ) },
                { Tuple.Create( enPlateLayout.Plate_24W300_30GBB, MultiwellPlateTypeEnum.Plate_24W300_30GBB ), "24W300/30G-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_24W300_30GBB ) },
                { Tuple.Create( enPlateLayout.Plate_96W700_100GBB, MultiwellPlateTypeEnum.Plate_96W700_100GBB ), "96W700/100G-288" + printCImposedCode ( (int)MultiwellPlateTypeEnum.Plate_96W700_100GBB ) },
            }.OrderBy( ( kvp ) => kvp.Value ).ToDictionary( kvp => kvp.Key, kvp => kvp.Value );

            // Both dummy codes pair with the Dummy layout and are added after the sorted entries,
            // as "MW288-Testplate (red)" and "MW288-Testplate (black)", without a code suffix.
            plates.Add( Tuple.Create( enPlateLayout.Dummy, MultiwellPlateTypeEnum.Plate_Dummy_102 ), GetLayoutString( enPlateLayout.Dummy ) + " (red)" );
            plates.Add( Tuple.Create( enPlateLayout.Dummy, MultiwellPlateTypeEnum.Plate_Dummy_126 ), GetLayoutString( enPlateLayout.Dummy ) + " (black)" );

            return plates;
        }

        /// <summary>
        /// Overwrites this plate with the source's layout, counts and names, plus a CreateCopy of
        /// each well under the same well ID. Wells is cleared in place rather than replaced, so it
        /// must already be non-null, and anyone holding this dictionary sees the new wells.
        /// EvtReset is not raised here.
        /// </summary>
        private void Copy( InfoPlate source )
        {
            // Clearing first keeps wells of an earlier layout from staying behind, and stops Add
            // below from throwing on a leftover key that the source also has.
            this.Wells.Clear();
            this.Columns = source.Columns;
            this.Rows = source.Rows;
            this.PlateLayout = source.PlateLayout;
            this.LayoutName = source.LayoutName;
            this.WellCount = source.WellCount;

            foreach( KeyValuePair<int, InfoWell> well in source.Wells )
            {
                this.Wells.Add( well.Key, well.Value.CreateCopy() );
            }
        }

        /// <summary>
        /// Returns an empty string, not null, for an unknown well ID.
        /// </summary>
        public string GetWellLabel( int wellID )
        {
            if( Wells.ContainsKey( wellID ) )
            {
                return Wells[wellID].Label;
            }
            return string.Empty;
        }
    }
}
