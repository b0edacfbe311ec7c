namespace Branelor.Multiwell.GUI.Commands
{
    /// <summary>
    /// A command is a data tuple that encapsulates an operation. Write a class that implements this 
    /// interface whenever you would like to perform a reversible operation easily. Just put the
    /// code that changes the state of your application into the Execute method and the
    /// code that reverts this change into the UnExecute method.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Executes an operation.
        /// </summary>
        void Execute();

        /// <summary>
        /// Reverses the effects of a call to <see cref="Execute"/>.
        /// May only be called after the corresponding call to Execute.
        /// </summary>
        void UnExecute();
    }
}
