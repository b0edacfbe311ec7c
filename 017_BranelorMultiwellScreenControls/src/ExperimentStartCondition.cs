/*
 * Base for pre-start checks. Check runs the subclass's PerformCheck. On failure, a skippable
 * condition asks a yes/no question, and any other condition shows an error. A Yes answer returns
 * OK without raising EvtFailure. Otherwise EvtFailure is raised and the failing result is returned
 * unchanged.
 */
using System;
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    public abstract class ExperimentStartCondition
    {
        private readonly string failureTitle;
        private readonly ResultVisualizer visualizer;
        private readonly bool canBeSkipped;

        protected abstract ResultTuple PerformCheck();

        public event EventHandler EvtFailure;

        protected ExperimentStartCondition(string failureTitle, ResultVisualizer visualizer, bool canBeSkipped)
        {
            this.failureTitle = failureTitle;
            this.visualizer = visualizer;
            this.canBeSkipped = canBeSkipped;
        }

        public ResultTuple Check()
        {
            ResultTuple checkResult = PerformCheck();

            if (!checkResult.IsOK())
            {
                if (canBeSkipped)
                {
                    // Answering No falls through to the event and the failing return.
                    if (visualizer.ShowQuestion(failureTitle, checkResult.Message))
                        return ResultTuple.CreateOkTuple();
                }
                else
                    visualizer.ShowError(failureTitle, checkResult.Message);

                EvtFailure?.Invoke(this, EventArgs.Empty);
            }

            return checkResult;
        }
    }
}
