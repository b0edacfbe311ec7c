/*
 * Prepares the start for a multiwell data source of the MultiwellSysavik kind that is not both
 * powered and linked. It rewinds the headstage boot handler to timestamp zero and awaits a boot
 * that runs until the link is up, passing the configured high-pass and low-pass filters. Any other
 * source, or one that is already powered and linked, is left alone, and the step reports OK.
 */
using System.Threading.Tasks;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    internal class BootHeadstage : ExperimentPrepareAction
    {
        private readonly HeadstageBootHandler headstageBootHandler;
        private readonly IDataSource dataSource;
        private readonly IVelvaVia velvaVia;

        public BootHeadstage(HeadstageBootHandler headstageBootHandler, IDataSource dataSource, IVelvaVia velvaVia)
        {
            this.headstageBootHandler = headstageBootHandler;
            this.dataSource = dataSource;
            this.velvaVia = velvaVia;
        }

        public override async Task<ResultTuple> PrepareForStart()
        {
            // A source that does not implement IMultiwellDataSource becomes null here, so no boot
            // happens.
            IMultiwellDataSource multiwellDataSource = dataSource as IMultiwellDataSource;
            if (multiwellDataSource != null && multiwellDataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
                if (!(multiwellDataSource.IsPowered && multiwellDataSource.IsLinked))
                {
                    headstageBootHandler.ResetToTimestamp(0);
                    // With CancellationToken.None this wait cannot be cancelled from here. The
                    // step returns only after the boot task completes.
                    await headstageBootHandler.BootHeadstageUntilLinkedAsync(multiwellDataSource.Settings.HighPassFilter,
                        multiwellDataSource.Settings.LowPassFilter, System.Threading.CancellationToken.None);
                }
            }

            return ResultTuple.CreateOkTuple();
        }
    }
}
