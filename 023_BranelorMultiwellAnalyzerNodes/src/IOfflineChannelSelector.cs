namespace Branelor.Multiwell.AnalyzerNodes
{
	using System;
	using Branelor.Multiwell.Results;
	using Branelor.Multiwell.RawData;
	using Branelor.Multiwell.Settings;
	using Branelor.Multiwell.Utilities;

	/// <summary>
	/// Interface between Analyzer and a neuro data specific channel selection algorithm
	/// </summary>
	internal interface IOfflineChannelSelector
	{
		ChannelSelectionSettings Settings { get; }

		/// <summary>
		/// Raised once channel selection has finished.
		/// </summary>
		event EventHandler<ChannelSelectionFinishedEventArgs> EvtChannelSelectionFinished;

		void SelectChannels();

		/// <summary>
		/// Selectors are kept per well, and the flag is given well by well, so selection can be
		/// switched on or off for each well.
		/// </summary>
		void AddSelector(WellIdentifier well, bool performChannelSelection);
		void RemoveSelector(WellIdentifier well);
		void RemoveAllSelectors();
	}
}
