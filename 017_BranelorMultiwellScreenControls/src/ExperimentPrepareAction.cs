/*
 * Base for prepare steps: an async PrepareForStart result and a Rollback that does nothing unless
 * it is overridden.
 */
using Branelor.Tools;

namespace Branelor.Multiwell.ScreenControls
{
    public abstract class ExperimentPrepareAction
    {
        public abstract System.Threading.Tasks.Task<ResultTuple> PrepareForStart();
        public virtual void Rollback()
        {
        }
    }
}
