/*
 * Skippable start condition for plates with more than one region. It fails if any region is not
 * marked visited and lists those regions in a yes/no question, so the user can still continue.
 */
using System.Linq;
using Branelor.Multiwell.Utilities;
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    public class AreAllMultiplexRegionsVisited : ExperimentStartCondition
    {
        private readonly PlateRegionHandler plateRegionHandler;
        /// <summary>
        /// Cleared at the start of every failing check before the IDs are joined, so text from an
        /// earlier check does not carry over.
        /// </summary>
        private string missedRegionString;

        public AreAllMultiplexRegionsVisited(PlateRegionHandler plateRegionHandler, ResultVisualizer visualizer) : base("Unvisited Plate Regions", visualizer, true)
        {
            this.plateRegionHandler = plateRegionHandler;
        }

        protected override ResultTuple PerformCheck()
        {
            // A plate with a single region passes whatever its Visited flag says.
            if (plateRegionHandler.PlateRegions.Count == 1)
                return ResultTuple.CreateOkTuple();

            if (!plateRegionHandler.PlateRegions.Values.All(x => x.Visited))
            {
                // IDs are shown one-based and in ascending order. For example, unvisited IDs 3 and
                // 0 give the text "1, 4".
                var missedRegions = plateRegionHandler.PlateRegions.Values.Where(x => !x.Visited).Select(x => x.ID + 1).OrderBy(x => x).ToList();
                missedRegionString = string.Empty;

                for (int i = 0; i < missedRegions.Count; i++)
                {
                    missedRegionString += missedRegions[i];
                    if (i < missedRegions.Count - 1)
                        missedRegionString += ", ";
                }

                return ResultTuple.CreateFailTuple("Not all regions of the plate have been explored. The missing regions (" + missedRegionString + ") won't have " +
                                                   "automatically selected thresholds and channels." + new string(System.Environment.NewLine.ToCharArray()) + new string(System.Environment.NewLine.ToCharArray()) +
                                                   "Do you want to continue the experiment anyway?");
            }

            return ResultTuple.CreateOkTuple();
        }
    }
}
