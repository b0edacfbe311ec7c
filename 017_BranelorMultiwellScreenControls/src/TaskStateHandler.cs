/*
 * Shared table of the state of every enTask; each task starts Disabled, and handlers write and
 * read it through SetState and GetState. SetState raises EvtStateChanged only when the value
 * actually changes, so writing the same state again is silent. A task counts as active in any
 * state other than Disabled or Idle, such as Starting, Running or Stopping.
 */
using System;
using System.Collections.Concurrent;

namespace Branelor.Multiwell.ScreenControls
{
    public class TaskStateHandler
    {
        public event EventHandler<TaskStateChangedEventArgs> EvtStateChanged;

        private ConcurrentDictionary<enTask, enTaskState> taskStates = new ConcurrentDictionary<enTask, enTaskState>();

        /// <summary>
        /// Pre-filling every enum value lets GetState index the dictionary directly without a
        /// missing-key case.
        /// </summary>
        public TaskStateHandler()
        {
            foreach (enTask task in Enum.GetValues(typeof(enTask)))
            {
                taskStates.TryAdd(task, enTaskState.Disabled);
            }
        }

        public enTaskState GetState(enTask task)
        {
            return taskStates[task];
        }

        public void SetState(enTask task, enTaskState state)
        {
            if (taskStates[task] != state)
            {
                taskStates[task] = state;
                EvtStateChanged?.Invoke(this, new TaskStateChangedEventArgs(task, state));
            }
        }

        public bool IsExploreActive()
        {
            return IsTaskActive(enTask.Explore);
        }

        public bool IsExperimentActive()
        {
            return IsTaskActive(enTask.Experiment);
        }

        public bool IsStimulationActive()
        {
            return IsTaskActive(enTask.Stimulate);
        }

        public bool IsLedStimulationActive()
        {
            return IsTaskActive(enTask.StimulateLed);
        }

        private bool IsTaskActive(enTask task)
        {
            enTaskState state = GetState(task);
            return state != enTaskState.Disabled && state != enTaskState.Idle;
        }

        public class TaskStateChangedEventArgs: EventArgs
        {
            public enTask Task { get; }

            public enTaskState State { get; }

            public TaskStateChangedEventArgs(enTask task, enTaskState state)
            {
                this.Task = task;
                this.State = state;
            }
        }
    }
}
