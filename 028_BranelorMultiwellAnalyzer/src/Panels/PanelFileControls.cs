/*
 * Shows a row of four buttons (import, clear, analyze and generate report), reports their clicks
 * as commands, and redraws the buttons from task states pushed in by the rest of the program. A
 * click raises EvtCommand with the matching enCommand and a Cancelled flag, which is true when the
 * button was busy at that moment. SetTaskState keeps two lists, one of enabled tasks and one of
 * running tasks, and then sets every button from them. The progress methods forward counts to the
 * import, analyze and save items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Branelor.Multiwell.GUI;
using Branelor.Multiwell.Results;

namespace Branelor.MultiwellAnalyzer.Panels
{
    public class PanelFileControls : PanelControls
    {
        /// <summary>
        /// Carries the command a button stands for and whether that button was in a busy state when
        /// clicked, so subscribers can tell a click on a busy button from an ordinary one.
        /// </summary>
        public class CommandEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }
            public bool Cancelled { get; private set; }

            public CommandEventArgs(enCommand command, bool cancelled)
            {
                Command = command;
                Cancelled = cancelled;
            }
        }

        public enum enCommand
        {
            Import,
            Clear,
            Analyze,
            Save
        };

        public event EventHandler<CommandEventArgs> EvtCommand;

        /// <summary>
        /// runningTasks holds tasks last set to Active, and enabledTasks holds tasks last set to
        /// Idle or Active. Each task appears at most once in either list, because every addition
        /// and removal checks Contains first.
        /// </summary>
        private List<UIStateHandler.enTask> runningTasks = new List<UIStateHandler.enTask>();
        private List<UIStateHandler.enTask> enabledTasks = new List<UIStateHandler.enTask>();

        public PanelFileControls()
            : base(new Size(80, 40))
        {
            this.Name = "PanelFileControls";
            minimumWidth = 60;
            InitControlItems();
        }

        /// <summary>
        /// Places the items left to right starting at (10, 10) and registers each under its
        /// enPanelControlItem key. Every later lookup in controlItems relies on those keys.
        /// </summary>
        private void InitControlItems()
        {
            Point nextPos = new Point(10, 10);

            PanelControlItem guiItemImport = PanelControlItemFactory.CreateItem(enPanelControlItem.ITEM_IMPORT, nextPos, true);
            SetControlButtonLayout(guiItemImport, "Import files", "Import files", "Import files", "Cancel", "Cancel");
            nextPos.X += guiItemImport.Width + 10;

            PanelControlItem guiItemClear = PanelControlItemFactory.CreateItem(enPanelControlItem.ITEM_CLEAR, nextPos, true);
            SetControlButtonLayout(guiItemClear, "Clear", "Clear", "Clear", "", "");
            nextPos.X += guiItemImport.Width + 10;

            PanelControlItem guiItemAnalyze = PanelControlItemFactory.CreateItem(enPanelControlItem.ITEM_ANALYZE, nextPos, true);
            SetControlButtonLayout(guiItemAnalyze, "Analyze", "Analyze", "Analyze", "Stop Analysis", "Stop Analysis");
            nextPos.X += guiItemImport.Width + 10;

            PanelControlItem guiItemSave = PanelControlItemFactory.CreateItem(enPanelControlItem.ITEM_SAVE, nextPos, true);
            SetControlButtonLayout(guiItemSave, "Generate Report", "Generate Report", "Generate Report", "Cancel", "Cancel");
            nextPos.X += guiItemImport.Width + 10;
            
            
            controlItems.Add(enPanelControlItem.ITEM_IMPORT, guiItemImport);
            controlItems.Add(enPanelControlItem.ITEM_CLEAR, guiItemClear);
            controlItems.Add(enPanelControlItem.ITEM_ANALYZE, guiItemAnalyze);
            controlItems.Add(enPanelControlItem.ITEM_SAVE, guiItemSave);

            Controls.Add(guiItemImport);
            Controls.Add(guiItemClear);
            Controls.Add(guiItemAnalyze);
            Controls.Add(guiItemSave);
        }


        protected override void OnPanelControlItemEvtClick(object sender, PanelControlItem.MouseClickEventArgs e)
        {
            // Copying the event to a local before the null test means a handler removed on another
            // thread after the test cannot make the call hit null.
            var evt = EvtCommand;
            if (evt != null)
            {
                switch (e.GuiItemID)
                {
                    case enPanelControlItem.ITEM_IMPORT:
                        evt(this, new CommandEventArgs(enCommand.Import, IsRunning(e.GuiItemID)));
                        break;

                    case enPanelControlItem.ITEM_CLEAR:
                        evt(this, new CommandEventArgs(enCommand.Clear, IsRunning(e.GuiItemID)));
                        break;

                    case enPanelControlItem.ITEM_ANALYZE:
                        evt(this, new CommandEventArgs(enCommand.Analyze, IsRunning(e.GuiItemID)));
                        break;

                    case enPanelControlItem.ITEM_SAVE:
                        evt(this, new CommandEventArgs(enCommand.Save, IsRunning(e.GuiItemID)));
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A button counts as running only in ACTIVE_BUSY or PROGRESS_BUSY; any other state reports
        /// false.
        /// </summary>
        private bool IsRunning(enPanelControlItem id)
        {
            PanelControlItem.enGUIItemState state = controlItems[id].GetState();
            return state == PanelControlItem.enGUIItemState.ACTIVE_BUSY || 
                   state == PanelControlItem.enGUIItemState.PROGRESS_BUSY;
        }

        private delegate void DelegateSetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state);

        /// <summary>
        /// Can be called from any thread. Off the UI thread it queues itself with BeginInvoke and
        /// returns at once, so the buttons change later on the UI thread and the lists are only
        /// ever touched there. Both lists must be updated before UpdateControlItemStates reads
        /// them.
        /// </summary>
        public void SetTaskState( UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetTaskState(SetTaskState), task, state);
                return;
            }

            UpdateRunningTasks(task, state);
            UpdateEnabledTasks(task, state);
            UpdateControlItemStates();
        }

        /// <summary>
        /// This cast, like those in the following progress methods, requires the factory to have
        /// built progress items for import, analyze and save; any other item type under that key
        /// throws InvalidCastException.
        /// </summary>
        public void IncrementFileCount(int value)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_IMPORT]).Increment(value);
        }

        public void SetExpectedFileCount(int expected)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_IMPORT]).SetExpected(expected);
        }

        public void IncrementSaveCount(int value)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_SAVE]).Increment(value);
        }

        public void SetExpectedSaveCount(int expected)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_SAVE]).SetExpected(expected);
        }

        public void SetAnalysisProgress(int value)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_ANALYZE]).SetProgress(value);
        }

        public void IncrementAnalysisCount(int value)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_ANALYZE]).Increment(value);
        }

        public void SetExpectedAnalysisCount(int expected)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.ITEM_ANALYZE]).SetExpected(expected);
        }

        /// <summary>
        /// Active adds the task and every other state removes it, so a task moving from Active to
        /// Idle stops counting as running.
        /// </summary>
        private void UpdateRunningTasks(UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            if (state == UIStateHandler.enTaskState.Active)
            {
                if (!runningTasks.Contains(task))
                    runningTasks.Add(task);
            }
            else
            {
                if (runningTasks.Contains(task))
                    runningTasks.Remove(task);
            }
        }

        /// <summary>
        /// Idle and Active both count as enabled. Any other state removes the task from this list,
        /// and, through UpdateRunningTasks, from the running list as well.
        /// </summary>
        private void UpdateEnabledTasks( UIStateHandler.enTask task, UIStateHandler.enTaskState state )
        {
            if (state == UIStateHandler.enTaskState.Idle || state == UIStateHandler.enTaskState.Active)
            {
                if (!enabledTasks.Contains(task))
                    enabledTasks.Add(task);
            }
            else
            {
                if (enabledTasks.Contains(task))
                    enabledTasks.Remove(task);
            }
        }

        /// <summary>
        /// Example: SetTaskState(Analyze, Active) puts Analyze in both lists, so the analyze item
        /// gets SetState(true, true), and a later Idle gives SetState(true, false). Tasks other
        /// than Import, Clear, Analyze and Save are kept in the lists but are shown on no button
        /// here.
        /// </summary>
        private void UpdateControlItemStates()
        {
            controlItems[enPanelControlItem.ITEM_IMPORT].SetState(enabledTasks.Contains(UIStateHandler.enTask.Import), runningTasks.Contains(UIStateHandler.enTask.Import));
            controlItems[enPanelControlItem.ITEM_CLEAR].SetState(enabledTasks.Contains(UIStateHandler.enTask.Clear), runningTasks.Contains(UIStateHandler.enTask.Clear));
            controlItems[enPanelControlItem.ITEM_ANALYZE].SetState(enabledTasks.Contains(UIStateHandler.enTask.Analyze), runningTasks.Contains(UIStateHandler.enTask.Analyze));
            controlItems[enPanelControlItem.ITEM_SAVE].SetState(enabledTasks.Contains(UIStateHandler.enTask.Save), runningTasks.Contains(UIStateHandler.enTask.Save));
        }
    }
}
