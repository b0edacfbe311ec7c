namespace Branelor.Multiwell.AnalyzerNodes
{
	using Branelor.Multiwell.Settings;

	/// <summary>
	/// Interface for tree states.
	/// Tree state represents coherent and consistent set of active instruments
	/// The tree state handler provides the basic functinality for tree state handling
	/// like clearing and changing states.
	/// </summary>
	public interface ITreeStateHandler
	{
        /// <summary>
        /// Returns the current root node of the analysis subtree
        /// </summary>
        AnalysisInstrumentNode GetAnalysisSubtreeRoot(enAnalysisInstrument triggeringInstrument);

        /// <summary>
        /// States are exchanged as one dictionary, so a state taken with GetInstrumentStates can be
        /// restored as a whole.
        /// </summary>
        void SetInternalInstrumentStates(BaseApplicationAnalysisNode.InstrumentStateDict states);

        BaseApplicationAnalysisNode.InstrumentStateDict GetInstrumentStates();

        void Clear();

        /// <summary>
        /// Declared directly rather than through IDisposable, so a using statement cannot be used
        /// with this interface.
        /// </summary>
        void Dispose();
	}
}
