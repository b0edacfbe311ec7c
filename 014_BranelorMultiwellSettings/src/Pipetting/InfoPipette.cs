/*
 * Describes one pipette by its model, from which Create derives whether it has one channel or
 * several, its nominal volume class and its smallest allowed volume. Model names are translated to
 * and from lowercase ID strings: GetOpentronsNameString drops a trailing "_gen1",
 * GetModelFromString accepts exactly those outputs, and IsSameModel accepts either form. HasTips
 * is the one piece of state that raises an event, and only when its value actually changes.
 */
using System;

namespace Branelor.Multiwell.Settings.Pipetting
{
    public class InfoPipette
    {
        public enum enPipetteModel
        {
            P10_Single_Gen1,
            P20_Single_Gen2,
            P50_Single,
            P300_Single_Gen1,
            P300_Single_Gen2,
            P1000_Single_Gen1,
            P1000_Single_Gen2,
            P10_Multi,
            P20_Multi_Gen2,
            P50_Multi,
            P300_Multi_Gen1,
            P300_Multi_Gen2
        }

        public enum enPipetteType
        {
            Single,
            Multi
        }

        public enum enPipetteVolume
        {
            P10_Gen1,
            P20_Gen2,
            P50,
            P300_Gen1,
            P300_Gen2,
            P1000_Gen1,
            P1000_Gen2
        }

        /// <summary>
        /// Set only in Create, where PipetteType and Volume are derived from it; none of the three
        /// changes afterwards.
        /// </summary>
        public enPipetteModel Model { get; private set; }

        public enPipetteType PipetteType { get; private set; }

        public enPipetteVolume Volume { get; private set; }

        public long VolumeInMicroLiters
        {
            // Nominal capacity of the volume class; P300_Gen1 and P300_Gen2 both give 300.
            get { return InfoPipette.GetVolume(this.Volume); }
        }

        public int MinimalVolume
        {
            get
            {
                // Lower limit per volume class. The two 300 classes differ: Gen2 allows 20 and
                // Gen1 allows 30. Any value outside the seven named members, such as a cast
                // integer, reaches the throw.
                switch (Volume)
                {
                    case enPipetteVolume.P10_Gen1:
                    case enPipetteVolume.P20_Gen2:
                        return 1;
                    case enPipetteVolume.P50:
                        return 5;
                    case enPipetteVolume.P300_Gen2:
                        return 20;
                    case enPipetteVolume.P300_Gen1:
                        return 30;
                    case enPipetteVolume.P1000_Gen1:
                    case enPipetteVolume.P1000_Gen2:
                        return 100;
                }

                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Create sets it equal to MinimalVolume, but it is a plain settable value, and later
        /// changes to it do not touch MinimalVolume.
        /// </summary>
        public long MinimalSensibleVolume { get; set; }

        public InfoPipettor.enMount Mount { get; set; }

        private bool hasTips;
        public bool HasTips
        {
            get => hasTips;

            set
            {
                // Comparing first means setting the same value twice raises EvtHasTipsChanged only
                // once.
                if (hasTips != value)
                {
                    hasTips = value;
                    EvtHasTipsChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler EvtHasTipsChanged;

        private InfoPipette()
        { }

        public static InfoPipette Create(enPipetteModel model)
        {
            InfoPipette result = new InfoPipette();

            // Each model maps to one channel type and one volume class, and single and multi
            // models of the same capacity share a class; for example, P300_Multi_Gen2 gets Multi
            // and P300_Gen2. A model with no case throws before anything is returned.
            result.Model = model;

            switch (model)
            {
                case enPipetteModel.P10_Single_Gen1:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P10_Gen1;
                    break;
                case enPipetteModel.P20_Single_Gen2:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P20_Gen2;
                    break;
                case enPipetteModel.P50_Single:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P50;
                    break;
                case enPipetteModel.P300_Single_Gen1:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P300_Gen1;
                    break;
                case enPipetteModel.P300_Single_Gen2:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P300_Gen2;
                    break;
                case enPipetteModel.P1000_Single_Gen1:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P1000_Gen1;
                    break;
                case enPipetteModel.P1000_Single_Gen2:
                    result.PipetteType = enPipetteType.Single;
                    result.Volume = enPipetteVolume.P1000_Gen2;
                    break;
                case enPipetteModel.P10_Multi:
                    result.PipetteType = enPipetteType.Multi;
                    result.Volume = enPipetteVolume.P10_Gen1;
                    break;
                case enPipetteModel.P20_Multi_Gen2:
                    result.PipetteType = enPipetteType.Multi;
                    result.Volume = enPipetteVolume.P20_Gen2;
                    break;
                case enPipetteModel.P50_Multi:
                    result.PipetteType = enPipetteType.Multi;
                    result.Volume = enPipetteVolume.P50;
                    break;
                case enPipetteModel.P300_Multi_Gen1:
                    result.PipetteType = enPipetteType.Multi;
                    result.Volume = enPipetteVolume.P300_Gen1;
                    break;
                case enPipetteModel.P300_Multi_Gen2:
                    result.PipetteType = enPipetteType.Multi;
                    result.Volume = enPipetteVolume.P300_Gen2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(model), model, null);
            }

            // Must follow the switch, because MinimalVolume reads Volume; P50_Single yields 5.
            result.MinimalSensibleVolume = result.MinimalVolume;

            return result;
        }

        private static long GetVolume(enPipetteVolume volume)
        {
            switch (volume)
            {
                case enPipetteVolume.P10_Gen1: return 10;
                case enPipetteVolume.P20_Gen2: return 20;
                case enPipetteVolume.P50: return 50;
                case enPipetteVolume.P300_Gen1: return 300;
                case enPipetteVolume.P300_Gen2: return 300;
                case enPipetteVolume.P1000_Gen1: return 1000;
                case enPipetteVolume.P1000_Gen2: return 1000;
                default:
                    throw new ArgumentOutOfRangeException(nameof(volume), volume, null);
            }
        }

        public override string ToString()
        {
            // Names the volume class, not the model; P300_Multi_Gen2 gives "P300_Gen2 Multi".
            return Volume.ToString() + " " + PipetteType.ToString();
        }

        public string GetOpentronsNameString()
        {
            return GetOpentronsNameString(this.Model);
        }

        public bool IsSameModel(string opentronsID)
        {
            // First compares against the full lowercase enum name, so "p300_single_gen1" matches
            // P300_Single_Gen1 here before the shortened form is tried.
            if (Model.ToString().ToLower() == opentronsID)
                return true;

            try
            {
                // try again without "_gen1"
                return GetModelFromString(opentronsID) == Model;
            }
            catch (ArgumentOutOfRangeException)
            {
                // An ID that GetModelFromString does not know, including null, which goes to its
                // default case, ends here as false instead of an exception.
                return false;
            }
        }

        public static string GetOpentronsNameString(InfoPipette.enPipetteModel model)
        {
            // Only a trailing "_gen1" is removed. P300_Single_Gen1 becomes "p300_single_gen1",
            // then "p300_single", while P20_Multi_Gen2 stays "p20_multi_gen2" and P50_Single stays
            // "p50_single".
            string modelLower = model.ToString().ToLower();
            if (modelLower.EndsWith("_gen1"))
            {
                return modelLower.Substring(0, modelLower.Length - 5);
            }
            return modelLower;
        }

        public static InfoPipette.enPipetteModel GetModelFromString(string modelString)
        {
            // The case strings are exactly what GetOpentronsNameString returns for the twelve
            // models, so the two methods round-trip. Matching is case-sensitive, and the full
            // "_gen1" spellings are not accepted here.
            switch (modelString)
            {
                case "p10_single": return InfoPipette.enPipetteModel.P10_Single_Gen1;
                case "p20_single_gen2": return InfoPipette.enPipetteModel.P20_Single_Gen2;
                case "p50_single": return InfoPipette.enPipetteModel.P50_Single;
                case "p300_single": return InfoPipette.enPipetteModel.P300_Single_Gen1;
                case "p300_single_gen2": return InfoPipette.enPipetteModel.P300_Single_Gen2;
                case "p1000_single": return InfoPipette.enPipetteModel.P1000_Single_Gen1;
                case "p1000_single_gen2": return InfoPipette.enPipetteModel.P1000_Single_Gen2;
                case "p10_multi": return InfoPipette.enPipetteModel.P10_Multi;
                case "p20_multi_gen2": return InfoPipette.enPipetteModel.P20_Multi_Gen2;
                case "p50_multi": return InfoPipette.enPipetteModel.P50_Multi;
                case "p300_multi": return InfoPipette.enPipetteModel.P300_Multi_Gen1;
                case "p300_multi_gen2": return InfoPipette.enPipetteModel.P300_Multi_Gen2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(modelString), modelString, null);
            }
        }
    }
}
