/*
 * Groups commands into one undoable step: Execute runs them in list order and UnExecute undoes
 * them in reverse, so later changes are rolled back first.
 */
using System.Collections.Generic;

namespace Branelor.Multiwell.GUI.Commands
{
  #region class MultiCommand

  public class MultiCommand : ICommand
  {
    private List<ICommand> commandList;

    public MultiCommand(List<ICommand> commands)
    {
      // The list is kept by reference, so Add and the caller share it.
      commandList = commands;
    }

    public void Add(ICommand command)
    {
      commandList.Add(command);
    }

    public void Execute()
    {
      for (var i = 0; i < commandList.Count; i++)
      {
        commandList[i].Execute();
      }
    }

    public void UnExecute()
    {
      for (var i = commandList.Count - 1; i >= 0; i--)
      {
        commandList[i].UnExecute();
      }
    }
  }

  #endregion
}
