namespace Branelor.Multiwell.Pipet.Commands
{
    /// <summary>
    /// run state of protocol execution
    /// </summary>
    public enum enProtocolRunState
    {
        /// <summary>
        /// Finished, Cancelled and Error end a run; WaitForRunState compares against these values.
        /// </summary>
        NotRunning, WaitingForUpload, WaitingForStart, WaitingForInput, Running, Paused, Finished, Cancelled, Error
    }

    /// <summary>
    /// protocol type of the currently uploaded protocol
    /// </summary>
    public enum enUploadedProtocolType
    {
        /// <summary>
        /// None is last, so default(enUploadedProtocolType) is Preparation, not None.
        /// </summary>
        Preparation, Application, Other, None
    }
}
