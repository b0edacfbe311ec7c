/*
 * Enumerations for analysis instrument kinds, trigger sources, a connect state and scanner data
 * types; QTDetectorSettings passes enAnalysisInstrument.QTDetector to its base. Where Undefined is
 * present it comes first, making it the default value.
 */
namespace Branelor.Multiwell.Settings
{
	public enum enAnalysisInstrument
	{
		HBDetector,
		HB2D,
		Averager,
		QTDetector,
		SpikeDetector,
		BurstDetector,
		SpectralFilter,
		TimeSegment,
		RawData,
		Results,
		ChannelSelector,
		MinMaxDetector,
        NetworkBurstDetector,
        SpikeAnalyzer,
    }

	public enum enAnalysisTriggerSource
    {
        ElectricalStimulation,
        LedStimulation,
        Led0,
        Led1,
        Led2,
        Disabled
    }

    public enum enDisOrConnect
    {
        Undefined,
        Connect,
        Disconnect
    }

    public enum enScannerDataType
    {
        Undefined,
        Invalid,
        HeadStageId,
        PlateId,
        Test
    }
}
