/*
 * Event data carrying one enCommand, fixed at construction and read-only to handlers.
 */
using System;

namespace Branelor.Multiwell.ScreenControls.Interfaces
{
    public class CommandEventArgs : EventArgs
    {
        public enCommand Command { get; private set; }

        public CommandEventArgs(enCommand command)
        {
            Command = command;
        }
    }
}
