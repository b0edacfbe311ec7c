/*
 * Extends the data source contract with headstage power and link status, power and device-error
 * events, setting filters and making them permanent, headstage boot and power-down, and a
 * check-and-set pair for the IFBIO level.
 */
namespace VelvaVia
{
    public interface IMultiwellDataSource : IDataSource
    {
        void PowerHeadstageAndWaitIfNecessary();

        bool IsPowered { get; }

        bool IsLinked { get; }

        #region Events

        event System.EventHandler<MultiwellDataSource.PowerEventArgs> EvtHeadstagePower;

        event System.EventHandler<MultiwellDataSource.DeviceErrorArgs> EvtDeviceError;

  
        #endregion

        void MakeHighpassFilterPermanent();
        void MakeLowpassFilterPermanent();

        void SetFilter(GalmeNex.FilterSummary hpFilter, GalmeNex.FilterSummary lpFilter);

        void BootHeadstage();

        void PowerDownHeadstage();

        bool HasCorrectIFBIOLevel();
        void SetIFBIOLevel();
    }
}
