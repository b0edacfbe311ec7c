// Stand-in for Branelor.AnalysisTree (the maker's library, not served): NodeSettings, the states a node can be in and how a state is drawn.
namespace Branelor.AnalysisTree
{
    public class NodeSettings
    {
        public enum enState
        {
            Enabled,
            Disabled,
            Bypassed,
            StartAtNode,
            Pass,
            Skip,
            Target,
            RecalculateOutput,
            // The states in which the flowchart of the Analyzer shows a node (each with its colour and image),
            // under the names its files give them.
            Normal = Enabled,
            Unselected = Enabled,
            isVisible = Enabled,
            Animate = RecalculateOutput + 1,
            Finished = Animate,
            isActive = Animate,
            Modified = RecalculateOutput + 2,
            Selected = Modified,
            isChecked = Modified,
            isDisabled = Disabled
        }

        /// <summary>The colour in which a node in this state is drawn.</summary>
        public System.Drawing.Color Color { get; set; }
    }
}
