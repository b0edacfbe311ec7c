/*
 * Runs the start sequence of an experiment: the Experiment task must be idle, every registered
 * start condition must pass, then every registered prepare action runs in registration order, and
 * only then is the data source started. Conditions and actions are added beforehand through
 * AddStartCondition and AddPrepareAction and stay registered for every later start. Failures come
 * back as a fail ResultTuple rather than an exception. A prepare failure rolls back the actions
 * that already succeeded and returns both Experiment and Explore to Idle. The shared
 * TaskStateHandler shows progress: Experiment moves to Preparing, then to WaitingForTrigger or
 * Starting, while Explore is disabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.Multiwell.Settings;
using Branelor.Tools;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public class ExperimentStartHandler
    {
        private readonly TaskStateHandler stateHandler;
        private readonly IDataSource dataSource;
        private readonly bool hasDigitalTrigger;
        /// <summary>
        /// Checked in insertion order; the first failing condition stops the check, so later
        /// conditions are not evaluated.
        /// </summary>
        private List<ExperimentStartCondition> preconditionChecks;
        private List<ExperimentPrepareAction> prepareActions;

        public ExperimentStartHandler(TaskStateHandler stateHandler, IDataSource dataSource, bool hasDigitalTrigger)
        {
            this.stateHandler = stateHandler;
            this.dataSource = dataSource;
            this.hasDigitalTrigger = hasDigitalTrigger;
            this.preconditionChecks= new List<ExperimentStartCondition>();
            this.prepareActions = new List<ExperimentPrepareAction>();
        }

        /// <summary>
        /// isReplayerControl only chooses between StartManual and Start on the data source; the
        /// state transitions are the same either way.
        /// </summary>
        public async Task<ResultTuple> StartExperiment(bool isReplayerControl)
        {
            // Any state other than Idle is refused, including one already Preparing, so a second
            // call during an awaited preparation fails here.
            if (this.stateHandler.GetState(enTask.Experiment) != enTaskState.Idle)
            {
                return ResultTuple.CreateFailTuple("Experiment has to be idle, is " +
                                                   this.stateHandler.GetState(enTask.Experiment));
            }

            // Checks run before any state change, so a failed check leaves Experiment and Explore
            // exactly as they were.
            var preCheckResult = this.PerformPreconditionChecks();
            if (preCheckResult.IsOK() == false)
            {
                return preCheckResult;
            }

            this.stateHandler.SetState(enTask.Experiment, enTaskState.Preparing);
            // Explore stays disabled while the experiment prepares and runs; only the
            // prepare-failure path below re-enables it.
            this.stateHandler.SetState(enTask.Explore, enTaskState.Disabled);

            var prepareResult = await this.PrepareExperiment();
            if (prepareResult.IsOK() == false)
            {
                // Both tasks go back to Idle whatever state Explore held before the start.
                this.stateHandler.SetState(enTask.Experiment, enTaskState.Idle);
                this.stateHandler.SetState(enTask.Explore, enTaskState.Idle);

                return prepareResult;
            }

            // With a digital trigger the experiment waits for it; without one it is starting, and
            // the control starts it (and sets it running) when the data source reports its start.
            var finalExperimentState = (this.hasDigitalTrigger == true) ? enTaskState.WaitingForTrigger : enTaskState.Starting;
            this.stateHandler.SetState(enTask.Experiment, finalExperimentState);

            if (isReplayerControl)
            {
                this.dataSource.StartManual();
            }
            else
            {
                this.dataSource.Start();
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// An exception thrown by a condition is turned into a fail tuple carrying its message, so
        /// callers see one failure shape.
        /// </summary>
        private ResultTuple PerformPreconditionChecks()
        {
            try
            {
                foreach (var condition in this.preconditionChecks)
                {
                    var result = condition.Check();
                    if (result.IsOK() == false)
                    {
                        return result;
                    }
                }

                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }
        private async Task<ResultTuple> PrepareExperiment()
        {
            // Holds only the actions whose PrepareForStart succeeded, so the failing action itself
            // is never rolled back.
            var actionQueue = new Queue<ExperimentPrepareAction>();
            try
            {
                foreach (var action in this.prepareActions)
                {
                    var Result = await action.PrepareForStart();
                    if (Result.IsOK() == false)
                    {
                        this.RollBackPreparations(actionQueue);
                        return Result;
                    }
                    // Enqueued only after success; with actions A, B, C and B failing, only A is
                    // rolled back.
                    actionQueue.Enqueue(action);
                }

                return ResultTuple.CreateOkTuple();
            }
            catch (Exception ex)
            {
                // The same rollback runs when an action throws, covering the actions finished
                // before the throw.
                this.RollBackPreparations(actionQueue);
                return ResultTuple.CreateFailTuple(ex.Message);
            }
        }

        /// <summary>
        /// Dequeues in the order the actions were prepared, so the first prepared action is rolled
        /// back first.
        /// </summary>
        private void RollBackPreparations(Queue<ExperimentPrepareAction> performedActions)
        {
            while (performedActions.Count > 0)
            {
                performedActions.Dequeue().Rollback();
            }
        }

        public void AddStartCondition(ExperimentStartCondition condition)
        {
            this.preconditionChecks.Add(condition);
        }

        public void AddPrepareAction(ExperimentPrepareAction action)
        {
            this.prepareActions.Add(action);
        }
    }
}
