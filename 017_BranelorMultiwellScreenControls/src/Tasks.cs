namespace Branelor.Multiwell.ScreenControls
{
    /// <summary>
    /// Tasks the operator screen can run; each has its own state, reported through SetTaskState.
    /// </summary>
    public enum enTask
    {
        Explore,
        Experiment,
        Stimulate,
		SetupDataSource,
		LoadReplayerFile,
		SaveReplayerResults,
        StimulateLed
    }


    /// <summary>
    /// Task lifecycle, in the order a task normally moves through it.
    /// </summary>
    public enum enTaskState
    {
        Disabled,   // not allowed to start the task.
        Idle,       // waiting to start the task.
        Preparing,  // waiting for opening the device.
        Starting,   // waiting for the start of the task.
        WaitingForTrigger,
        Running,    // task is active.
        Stopping    // waiting for the task to end, cannot be interrupted anymore.
    }
}
