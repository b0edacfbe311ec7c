/*
 * Contract for a cancellable runner that signals completion by event.
 */
namespace Branelor.Multiwell.AnalyzerNodes
{
	using System;
	using System.Threading;

	internal interface IRawDataDoseRunner
	{
		void Start(CancellationToken token);

		event EventHandler EvtFinished;
	}
}
