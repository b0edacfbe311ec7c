using System.Collections.Generic;

namespace Branelor.Multiwell.Settings.Pipetting
{
    /// <summary>
    ///     Describes a protocol or experiment that shall use the pipetting robot.
    /// </summary>
    public class InfoProtocol
    {
        /// <summary>
        ///     In order to match the pipette the <see cref="InfoPipette.PipetteType"/> need to match that of the <see cref="InfoPipettor"/>
        /// </summary>
        public InfoPipette LeftPipette { get; set; }
        /// <summary>
        ///     In order to match the pipette the <see cref="InfoPipette.PipetteType"/> need to match that of the <see cref="InfoPipettor"/>
        /// </summary>
        public InfoPipette RightPipette { get; set; }

        /// <summary>
        /// A protocol uses a side exactly when a pipette is assigned to it. Setting the side to
        /// null marks it unused.
        /// </summary>
        public bool LeftPipetteInUse => LeftPipette != null;
        public bool RightPipetteInUse => RightPipette != null;

        /// <summary>
        /// <p>This list refers to actual labware used in the protocol.</p>
        /// <p>For the robot to work properly the labware needs to be physically placed at the correct slot
        /// which is defined by the <see cref="InfoLabware.DeckSlot"/>.</p>
        /// <p>This list works as a dictionary as well since it uses the deck slots as unique indexes.
        /// However the general order and positions of labware don't matter, only their deck slot do.
        /// For Skylark protocols <see cref="SkylarkProtocolWriter.WriteProtocol"/> will take care of ordering and selecting the labware correctly.
        /// </p>
        /// </summary>
        public Dictionary<int, InfoLabware> Labware { get; }

        /// <summary>
        /// <p>This dictionary relates certain labware to pipettes by deck slot. The values are used to tell Opentrons what pipettes should use available labware to pick up tips.
        /// One deck slot (key of the dictionary) can be associated with multiple pipettes.</p>
        /// </summary>
        public Dictionary<int, List<InfoPipette>> PipettesUsingLabware { get; }

        public InfoProtocol()
        {
            // The key is the deck slot, so one slot can hold at most one labware. Adding a second
            // labware to a used slot with Add throws, while the indexer replaces the existing one.
            Labware = new Dictionary<int, InfoLabware>();
            // Keys are deck slots as in Labware. The two dictionaries are not kept in sync here,
            // so a slot can appear in one and not the other.
            PipettesUsingLabware = new Dictionary<int, List<InfoPipette>>();
        }
    }
}
