using System.Collections.Generic;
using Branelor.Multiwell.GUI.Commands;

namespace Branelor.Multiwell.GUI.Utils
{
    /// <summary>
    /// This class defines the undo and redo stacks for the Undo/Redo commands.
    /// </summary>
    public class UndoRedo
    {
        /// <summary>
        /// Commands on top are the most recent; each stack only ever receives commands moved from
        /// the other one or added by Insert.
        /// </summary>
        private Stack<ICommand> UndoStack;
        private Stack<ICommand> RedoStack;
        private object stackLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public UndoRedo()
        {
            UndoStack = new Stack<ICommand>();
            RedoStack = new Stack<ICommand>();
        }

        /// <summary>
        /// Perform the UnExecute function on the item ICommand on top of the Undo Stack 
        /// and move it to the Redo Stack
        /// </summary>
        public void Undo()
        {
            lock (stackLock)
            {
                if (UndoStack.Count == 0)
                    return;
                // The command is moved before UnExecute runs, so if UnExecute throws it is already
                // on the redo stack.
                ICommand command = UndoStack.Pop();
                RedoStack.Push(command);
                command.UnExecute();
            }
        }

        /// <summary>
        /// Perform the Execute function on the item ICommand on top of the Redo Stack and move 
        /// it to the Undo Stack
        /// </summary>
        public void Redo()
        {
            lock (stackLock)
            {
                if (RedoStack.Count == 0)
                    return;
                // The same holds here: a throwing Execute leaves the command on the undo stack.
                ICommand command = RedoStack.Pop();
                UndoStack.Push(command);
                command.Execute();
            }
        }

        /// <summary>
        /// Clear the Redo Stack adding Command to the Undo Stack with the passed Command's state
        /// </summary>
        /// <param name="command">The ICommand which is to be pushed onto the undo stack.</param>
        public void Insert(ICommand command)
        {
            lock (stackLock)
            {
                // Only records the command; it does not call Execute.
                UndoStack.Push(command);
                // A new command discards the redo history, so redo is only possible directly after
                // undo.
                RedoStack.Clear();
            }
        }

        /// <summary>
        /// Clears both stacks.
        /// </summary>
        public void Clear()
        {
            lock (stackLock)
            {
                UndoStack.Clear();
                RedoStack.Clear();
            }
        }

        public bool CanUndo()
        {
            // Reads without the lock, so the answer can be stale if another thread changes the
            // stacks.
            return UndoStack.Count > 0;
        }

        public bool CanRedo()
        {
            return RedoStack.Count > 0;
        }
    }
}
