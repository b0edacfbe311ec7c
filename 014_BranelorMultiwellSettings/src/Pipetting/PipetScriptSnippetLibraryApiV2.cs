/*
 * Holds Python fragments for Opentrons protocol API scripts, each returned as a PipetScriptSnippet
 * tagged with a category and the API level. Setup snippets open a script: they fill the metadata
 * and define labware and pipettes at the top of run(). The indented snippets are bodies that
 * continue inside run(). DefineCompounds uses the classes and helpers from the preparation setup
 * and defines what the distribution and dilution bodies call, so it must sit between them.
 * Capitalised names are not bound in these texts, so the assembled script must supply them before
 * they run.
 */
using System;
using System.Linq;

namespace Branelor.Multiwell.Settings.Pipetting
{
    internal static class PipetScriptSnippetLibraryApiV2
    {
        #region Private members

        /// <summary>
        /// The API level goes into the setup metadata and is passed to every snippet. It is
        /// formatted with the invariant culture so it reads 2.7 rather than 2,7 under locales that
        /// use a comma separator.
        /// </summary>
        private const decimal apiVersion = 2.7m;

        #endregion

        #region Setup

        #region Preparation

        /// <summary>
        /// Opens a preparation protocol. WellInfo treats a well as the compound well when its
        /// plate_id equals the compound holder slot, and PrepareStep is initial when its source is
        /// such a well. run() loads mix plates keyed by slot, tip racks, the compound holder, the
        /// trash in slot 12 and the first reservoir well. Both pipettes share the same tip racks.
        /// </summary>
        public static PipetScriptSnippet GetDefaultPreparationSetup()
        {
            // _get_volume_sequence keeps min_volume of each stroke free for the air gap. It sends
            // full strokes while more than two remain, then splits any rest above one stroke into
            // two equal halves. Example with volume 700, max 300 and min 20: capacity is 280, so
            // it yields 280; the remaining 420 is then halved into 210 and 210. Each stroke
            // aspirates at the well bottom, rises slowly, draws the air gap and dispenses liquid
            // plus gap. Mixing is capped at the pipette maximum.
            string scriptSnippet =
@"from opentrons import protocol_api
from math import floor, ceil

metadata = {
    'protocolName': 'Series Preparation',
    'author': 'Multiwell-Screen',
    'description': 'Generated protocol to prepare a dilution series for use with the Multiwell-MEA',
    'apiLevel': '" + apiVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + @"'
}

class WellInfo:
    def __init__(self, diluent_vol, plate_id, well_id):
        self.diluent_vol = diluent_vol
        self.plate_id = plate_id
        self.well_id = well_id
        self.is_compound_well = plate_id == COMPOUND_HOLDER_SLOT

class PrepareStep:
    def __init__(self, source_well: WellInfo, target_well: WellInfo, transfer_vol):
        self.source_well = source_well
        self.target_well = target_well
        self.transfer_vol = transfer_vol
        self.is_initial_step = source_well.is_compound_well

def _get_volume_sequence(volume, max_volume, min_volume):
    max_volume -= min_volume # air gap
    while volume > max_volume * 2:
        yield max_volume
        volume -= max_volume
    if volume > max_volume:
        volume /= 2
        yield volume
    yield volume

def _execute_transfer(pipette, pipette_max_volume, pipette_min_volume, volume, from_well, to_well):
    volumes = _get_volume_sequence(volume, pipette_max_volume, pipette_min_volume)
    for volume in volumes:
        pipette.aspirate(volume, from_well.bottom())
        pipette.move_to(from_well.top(), speed=10)
        pipette.air_gap(pipette_min_volume)
        pipette.dispense(volume + pipette_min_volume, to_well)

def _execute_mix(pipette, pipette_max_volume, transfer_volume):
    mix_volume = min(transfer_volume, pipette_max_volume)
    pipette.mix(MIX_STEPS_PREP, mix_volume)

def run(protocol: protocol_api.ProtocolContext):
    
    # Define Labware
    mix_plate = {}
    tip_racks = []
    for slot in MIX_PLATE_SLOTS:
        mix_plate[slot] = protocol.load_labware(MIX_PLATE_NAME, slot)
    for slot in TIP_RACK_SLOTS:
        tip_racks += [protocol.load_labware(TIP_RACK_NAME, slot)]
    compounds = protocol.load_labware(COMPOUND_HOLDER_NAME, COMPOUND_HOLDER_SLOT)
    trash_lw = protocol.load_labware('opentrons_1_trash_1100ml_fixed', '12')
    trash = trash_lw.wells()[-1].top()
    reservoir = protocol.load_labware(RESERVOIR_NAME, RESERVOIR_SLOT).wells()[0]

    # Define Pipettes
    pipette_multi = protocol.load_instrument(PIPETTE_MULTI_MODEL, PIPETTE_MULTI_MOUNT, tip_racks=tip_racks)
    pipette_single = protocol.load_instrument(PIPETTE_SINGLE_MODEL, PIPETTE_SINGLE_MOUNT, tip_racks=tip_racks)
";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.SetupPreparation, apiVersion);
        }

        #endregion

        #region Application

        #region Single
        /// <summary>
        /// Starts an application protocol for the single-channel pipette. It loads the plate named
        /// by MEA_PLATE_NAME into slot 5, the mix plates by slot, the tip racks and the trash top
        /// in slot 12. Only the single pipette is loaded, so GetPipetScriptSingle is the matching
        /// body.
        /// </summary>
        public static PipetScriptSnippet GetDefaultApplicationSetupSingle()
        {
            string scriptSnippet =
@"from opentrons import protocol_api
from math import floor, ceil

metadata = {
    'protocolName': 'Series Application',
    'author': 'Multiwell-Screen',
    'description': 'Generated protocol to apply dilution series during an experiment with the Multiwell-MEA',
    'apiLevel': '" + apiVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + @"'
}

def run(protocol: protocol_api.ProtocolContext):
    
    # Define Labware
    mea_plate = protocol.load_labware(MEA_PLATE_NAME, '5')
    mix_plate = {}
    tip_racks = []
    for slot in MIX_PLATE_SLOTS:
        mix_plate[slot] = protocol.load_labware(MIX_PLATE_NAME, slot)
    for slot in TIP_RACK_SLOTS:
        tip_racks += [protocol.load_labware(TIP_RACK_NAME, slot)]

    trash_lw = protocol.load_labware('opentrons_1_trash_1100ml_fixed', '12')
    trash = trash_lw.wells()[-1].top()

    # Define Pipettes
    pipette_single = protocol.load_instrument(PIPETTE_SINGLE_MODEL, PIPETTE_SINGLE_MOUNT, tip_racks=tip_racks)
";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.SetupApplicationSingle, apiVersion);
        }
        #endregion

        #region Multi
        /// <summary>
        /// Same as the single setup, except that only the multi-channel pipette is loaded;
        /// GetPipetScriptMulti is the matching body.
        /// </summary>
        public static PipetScriptSnippet GetDefaultApplicationSetupMulti()
        {
            string scriptSnippet =
@"from opentrons import protocol_api
from math import floor, ceil

metadata = {
    'protocolName': 'Series Application',
    'author': 'Multiwell-Screen',
    'description': 'Generated protocol to apply dilution series during an experiment with the Multiwell-MEA',
    'apiLevel': '" + apiVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + @"'
}

def run(protocol: protocol_api.ProtocolContext):
    
    # Define Labware
    mea_plate = protocol.load_labware(MEA_PLATE_NAME, '5')
    mix_plate = {}
    tip_racks = []
    for slot in MIX_PLATE_SLOTS:
        mix_plate[slot] = protocol.load_labware(MIX_PLATE_NAME, slot)
    for slot in TIP_RACK_SLOTS:
        tip_racks += [protocol.load_labware(TIP_RACK_NAME, slot)]

    trash_lw = protocol.load_labware('opentrons_1_trash_1100ml_fixed', '12')
    trash = trash_lw.wells()[-1].top()

    # Define Pipettes
    pipette_multi = protocol.load_instrument(PIPETTE_MULTI_MODEL, PIPETTE_MULTI_MOUNT, tip_racks=tip_racks)
";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.SetupApplicationMulti,  apiVersion);
        }
        #endregion

        #endregion

        #endregion

        #region Pipetting Protocol

        #region Definitions

        #region Multi 
        /// <summary>
        /// Multi-channel application body, using one tip throughout. For each active column it
        /// takes TRANSFER_VOLUME from MIX_PLATE_ACTIVE_COLUMN. It dispenses and mixes at
        /// PIPETTE_HEIGHT_MEA_WELL above the bottom of that column's first-row well, then blows out
        /// 2 mm below the top.
        /// </summary>
        public static PipetScriptSnippet GetPipetScriptMulti()
        {
            // Once every column is dosed, consolidate draws the same volume back from each dosed
            // well into the trash, with the aspirate rate scaled by PIPETTE_MEA_FLOW_RATE. The
            // API's rate arguments are multipliers of the default flow rate, so this factor is
            // applied consistently. old_rate is saved first and restored after drop_tip so later
            // steps run at the default rate.
            string scriptSnippet =
@"    protocol.comment('Using 8-channel pipette')  
    pipette_multi.pick_up_tip()
    wells_first_row = [mea_plate.columns()[col][0] for col in MEA_PLATE_ACTIVE_COLUMNS]
    for c in wells_first_row:
        loc = c.bottom(PIPETTE_HEIGHT_MEA_WELL)
        pipette_multi.aspirate(TRANSFER_VOLUME, MIX_PLATE_ACTIVE_COLUMN)
        pipette_multi.dispense(TRANSFER_VOLUME, loc, rate=PIPETTE_MEA_FLOW_RATE)
        pipette_multi.mix(MIX_STEPS_MEA, TRANSFER_VOLUME, location=loc, rate=PIPETTE_MEA_FLOW_RATE)
        pipette_multi.blow_out(c.top(-2))
    old_rate = pipette_multi.flow_rate.aspirate
    pipette_multi.flow_rate.aspirate = PIPETTE_MEA_FLOW_RATE * old_rate
    pipette_multi.consolidate(TRANSFER_VOLUME, [c.bottom(PIPETTE_HEIGHT_MEA_WELL) for c in wells_first_row], trash, new_tip='never', blow_out=True)
    pipette_multi.drop_tip()
    pipette_multi.flow_rate.aspirate = old_rate
";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.PipetMulti, apiVersion);
        }
        #endregion

        #region Single
        /// <summary>
        /// Single-channel counterpart of the multi body: the same dose, mix, blow-out and withdraw
        /// sequence. It runs over the wells() indices in MEA_PLATE_ACTIVE_WELLS and draws from
        /// MIX_PLATE_ACTIVE_WELL.
        /// </summary>
        public static PipetScriptSnippet GetPipetScriptSingle()
        {
            string scriptSnippet =
@"    protocol.comment('Using 1-channel pipette')  
    pipette_single.pick_up_tip()
    active_wells = [mea_plate.wells()[w] for w in MEA_PLATE_ACTIVE_WELLS]
    for w in active_wells:
        loc = w.bottom(PIPETTE_HEIGHT_MEA_WELL)
        pipette_single.aspirate(TRANSFER_VOLUME, MIX_PLATE_ACTIVE_WELL)
        pipette_single.dispense(TRANSFER_VOLUME, loc, rate=PIPETTE_MEA_FLOW_RATE)
        pipette_single.mix(MIX_STEPS_MEA, TRANSFER_VOLUME, location=loc, rate=PIPETTE_MEA_FLOW_RATE)
        pipette_single.blow_out(w.top(-2))
    old_rate = pipette_single.flow_rate.aspirate
    pipette_single.flow_rate.aspirate = PIPETTE_MEA_FLOW_RATE * old_rate
    pipette_single.consolidate(TRANSFER_VOLUME, [w.bottom(PIPETTE_HEIGHT_MEA_WELL) for w in active_wells], trash, new_tip='never', blow_out=True)
    pipette_single.drop_tip()
    pipette_single.flow_rate.aspirate = old_rate
";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.PipetSingle, apiVersion);
        }
        #endregion

        #endregion

        #region Compounds
        /// <summary>
        /// Defines, inside run(), the step executors and the tables the later preparation bodies
        /// read. perform_step_single takes an initial step's source from the compound holder and
        /// any other step's source from the mix plate in that step's slot. perform_step_multi
        /// rounds both well ids down to a multiple of 8, which is the top well of a column in
        /// column-ordered wells(). For example, well_id 13 becomes 8, so the eight channels work on
        /// the whole column.
        /// </summary>
        public static PipetScriptSnippet DefineCompounds()
        {
            string scriptSnippet =
@"    def perform_step_single(pipette, step: PrepareStep):
        if step.is_initial_step:
            from_well = compounds.wells()[step.source_well.well_id]
        else:
            from_well = mix_plate[step.source_well.plate_id].wells()[step.source_well.well_id]
        to_well = mix_plate[step.target_well.plate_id].wells()[step.target_well.well_id]
        _execute_transfer(pipette, PIPETTE_SINGLE_MAX_VOLUME, PIPETTE_SINGLE_MIN_VOLUME, step.transfer_vol, from_well, to_well)
        _execute_mix(pipette, PIPETTE_SINGLE_MAX_VOLUME, step.transfer_vol)

    def perform_step_multi(pipette, step: PrepareStep):
        from_well = mix_plate[step.source_well.plate_id].wells()[(step.source_well.well_id // 8) * 8]
        to_well = mix_plate[step.target_well.plate_id].wells()[(step.target_well.well_id // 8) * 8]
        _execute_transfer(pipette, PIPETTE_MULTI_MAX_VOLUME, PIPETTE_MULTI_MIN_VOLUME, step.transfer_vol, from_well, to_well)
        _execute_mix(pipette, PIPETTE_MULTI_MAX_VOLUME, step.transfer_vol)

    well_infos_single = WELL_INFOS_SINGLE
    well_infos_multi = WELL_INFOS_MULTI
    compound_batch_size = COMPOUND_BATCH_SIZE
    compound_infos = COMPOUND_INFOS";

            // Marked for both pipettes because it holds the step helper for each.
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.DefineCompounds, apiVersion)
            {TargetPipette = PipetScriptSnippet.enSnippetPipette.Both};
        }
        #endregion

        #region Diluent distribution
        #region Multi
        /// <summary>
        /// For each mix-plate slot, collects the multi-channel well infos on that slot whose
        /// diluent_vol is above zero, and skips slots with none. It distributes those volumes from
        /// the reservoir into the top well of column well_id. One tip serves every slot.
        /// </summary>
        public static PipetScriptSnippet DiluentDistributionMulti()
        {
            string scriptSnippet =
@"    protocol.comment('Using 8-channel pipette')  
    pipette_multi.pick_up_tip()
    for slot in MIX_PLATE_SLOTS:
        mix_wells = [w for w in well_infos_multi.values() if w.plate_id == slot and w.diluent_vol > 0]
        if len(mix_wells) == 0:
            continue
        diluent_volumes = [w.diluent_vol for w in mix_wells]
        well_ids = [w.well_id for w in mix_wells]
        target_wells = [mix_plate[slot].columns()[w][0] for w in well_ids] 
        pipette_multi.distribute(diluent_volumes, reservoir, target_wells, new_tip='never')
    pipette_multi.drop_tip()";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.DiluentDistributionMulti, apiVersion);
        }
        #endregion

        #region Single
        /// <summary>
        /// Same as the multi version over well_infos_single, except that well_id indexes wells()
        /// directly, so each target is a single well.
        /// </summary>
        public static PipetScriptSnippet DiluentDistributionSingle()
        {
            string scriptSnippet =
@"    protocol.comment('Using 1-channel pipette')  
    pipette_single.pick_up_tip()
    for slot in MIX_PLATE_SLOTS:
        mix_wells = [w for w in well_infos_single.values() if w.plate_id == slot and w.diluent_vol > 0]
        if len(mix_wells) == 0:
            continue
        diluent_volumes = [w.diluent_vol for w in mix_wells]
        well_ids = [w.well_id for w in mix_wells]
        target_wells = [mix_plate[slot].wells()[w] for w in well_ids]
        pipette_single.distribute(diluent_volumes, reservoir, target_wells, new_tip='never')
    pipette_single.drop_tip()";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.DiluentDistributionSingle, apiVersion);
        }
        #endregion
        #endregion

        #region Dilution
        #region Single
        /// <summary>
        /// Runs each compound's steps in order with the single pipette, using one fresh tip per
        /// compound. After each compound it publishes progress as count+1 out of the compound total
        /// through the protocol's broker.
        /// </summary>
        public static PipetScriptSnippet PerformDilutionSingle()
        {
            string scriptSnippet =
@"    protocol.comment('Using 1-channel pipette')
    for count, compound in enumerate(compound_infos):
        pipette_single.pick_up_tip()
        for step in compound:
            perform_step_single(pipette_single, step)
        pipette_single.drop_tip()
        protocol._broker.publish(""Multiwell"", ""Dilution Series: Finished compound "" + str(count+1) + ""/"" + str(len(compound_infos)))";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.PerformDilutionSingle, apiVersion);
        }
        #endregion

        #region Multi
        /// <summary>
        /// First does step 0 of every compound with the single pipette, since that step draws from
        /// the compound's own holder well. Then it takes compounds in batches of
        /// compound_batch_size and finds the batch member with the most steps (the first one on
        /// ties). If that member has more than one step, its remaining steps run with
        /// perform_step_multi, which works on whole columns. The progress total counts compounds
        /// plus batches, e.g. 10 compounds with batch size 8 give 10 + ceil(10/8) = 12.
        /// </summary>
        public static PipetScriptSnippet PerformDilutionMulti()
        {
            string scriptSnippet =
@"    protocol.comment('Using 1-channel pipette')  
    for count, compound in enumerate(compound_infos):
        pipette_single.pick_up_tip()
        perform_step_single(pipette_single, compound[0])
        pipette_single.drop_tip()
        protocol._broker.publish(""Multiwell"", ""Dilution Series: Finished compound "" + str(count+1) + ""/"" + str(len(compound_infos)+ceil(len(compound_infos)/compound_batch_size)))
    
    protocol.comment('Using 8-channel pipette')
    for idx in range(0, len(compound_infos), compound_batch_size):
        mix_steps = [len(c) for c in compound_infos[idx:min(idx+compound_batch_size,len(compound_infos))]]
        longest = max(enumerate(mix_steps), key=lambda x:x[1])[0]
        if len(compound_infos[longest + idx]) > 1:
            pipette_multi.pick_up_tip()
            for step in compound_infos[longest + idx][1:]:
                perform_step_multi(pipette_multi, step)
            pipette_multi.drop_tip()
        protocol._broker.publish(""Multiwell"", ""Dilution Series: Finished compound "" + str((idx/compound_batch_size)+1) + ""/"" + str(len(compound_infos)+ceil(len(compound_infos)/compound_batch_size)))";
            return new PipetScriptSnippet(scriptSnippet, PipetScriptSnippet.enSnippetCategory.PerformDilutionMulti, apiVersion);
        }
        #endregion

        #endregion

        #endregion
    }
}
