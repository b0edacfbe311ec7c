/*
 * Prepares the start by sending the data source's high-pass filter frequency to the plate region
 * handler and, if one is present, to the headstage boot handler. It then rewinds the plate region
 * handler to timestamp zero. If no filter setting is present, the filter settings are first read
 * out of the data source.
 */
using Branelor.Tools;
using VelvaVia;

namespace Branelor.Multiwell.ScreenControls
{
    internal class ApplyHighPassFilter : ExperimentPrepareAction
    {
        private readonly IDataSource dataSource;
        private readonly PlateRegionHandler plateRegionHandler;
        private readonly HeadstageBootHandler headstageBootHandler;

        public ApplyHighPassFilter(IDataSource dataSource, PlateRegionHandler plateRegionHandler, HeadstageBootHandler headstageBootHandler)
        {
            this.dataSource = dataSource;
            this.plateRegionHandler = plateRegionHandler;
            this.headstageBootHandler = headstageBootHandler;
        }

        public override System.Threading.Tasks.Task<ResultTuple> PrepareForStart()
        {
            // A null HighPassFilter gives -1, which triggers the read-out. A frequency that is
            // configured as exactly -1 takes the same path.
            decimal frequency = (decimal)(dataSource.Settings.HighPassFilter?.Frequency ?? -1);
            if (frequency == -1)
            {
                dataSource.ReadOutFilterSettings();
                frequency = (decimal)dataSource.Settings.HighPassFilter.Frequency;
            }

            plateRegionHandler.SetHighPassFilter(frequency, 0);
            // headstageBootHandler may be null, and the call is then skipped.
            headstageBootHandler?.SetHighPassFilter(frequency, 0);

            plateRegionHandler.ResetToTimestamp(0);

            return System.Threading.Tasks.Task.FromResult(ResultTuple.CreateOkTuple());
        }
    }
}
