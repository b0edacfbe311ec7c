/*
 * Contract for a named analysis node that can be finished.
 */
namespace Branelor.Multiwell.AnalyzerNodes
{
	public interface IAnalysisNode
	{
        string Name { get; }
        void Finish();
    }
}
