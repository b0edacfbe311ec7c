/*
 * Shows a scrollable row of four buttons, Import, Clear, Analyze and Save, and turns their clicks
 * into EvtCommand events. Each event carries the matching command and a Cancelled flag, which is
 * true when the clicked button was in a running state. SetTaskState can be called from any thread.
 * It records which tasks are enabled and which are running in two lists, then pushes both facts to
 * every button. The remaining public methods feed counts and progress to the import, save and
 * analyze buttons.
 */
using System;
using System.Collections.Generic;
using Branelor.Multiwell.GUI;
using Branelor.MultiwellAnalyzer.Properties;

namespace Branelor.MultiwellAnalyzer.Panels
{
    public class PanelFileControls : PanelControls
    {
        #region Events

        public event EventHandler<CommandEventArgs> EvtCommand;

        #endregion Events

        #region Fields

        /// <summary>
        /// Tasks whose latest state was Active. Each task appears at most once.
        /// </summary>
        private List<UIStateHandler.enTask> runningTasks = new List<UIStateHandler.enTask>();
        /// <summary>
        /// Tasks whose latest state was Idle or Active. Each task appears at most once, and a
        /// running task is always enabled as well, since both lists are updated from the same
        /// state.
        /// </summary>
        private List<UIStateHandler.enTask> enabledTasks = new List<UIStateHandler.enTask>();

        #endregion Fields

        #region Enums

        /// <summary>
        /// One command per button, sent in CommandEventArgs by OnPanelControlItemEvtClick.
        /// </summary>
        public enum enCommand
        {
            Import,
            Clear,
            Analyze,
            Save
        }

        #endregion Enums

        #region Constructor

        public PanelFileControls() : base(new System.Drawing.Size(80, 40))
        {
            Name = "PanelFileControls";
            minimumWidth = 60;

            BackgroundImage = Resources.Multiwell_settings_background;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            BackColor = System.Drawing.Color.White;
            // The buttons stand in one row, wider than the docked panel: scroll to reach them.
            AutoScroll = true;

            InitControlItems();
        }

        #endregion Constructor

        #region Init

        /// <summary>
        /// Lays the buttons out left to right from (10, 10). Each next X adds importControl's width
        /// and a 10-pixel gap, so with a width of 100 the buttons start at X 10, 120, 230 and 340.
        /// </summary>
        private void InitControlItems()
        {
            System.Drawing.Point nextDefaultItemLocation = new System.Drawing.Point(10, 10);

            PanelControlItem importControl = PanelControlItemFactory.CreateItem(enPanelControlItem.btnImportOf, nextDefaultItemLocation, true);
            SetControlButtonLayout(importControl, "Import files", "Import files", "Import files", "Cancel", "Cancel");
            nextDefaultItemLocation.X += importControl.Width + 10;

            PanelControlItem clearControl = PanelControlItemFactory.CreateItem(enPanelControlItem.btnClearOf, nextDefaultItemLocation, true);
            SetControlButtonLayout(clearControl, "Clear", "Clear", "Clear");
            nextDefaultItemLocation.X += importControl.Width + 10;

            PanelControlItem analyzeControl = PanelControlItemFactory.CreateItem(enPanelControlItem.btnAnalyzeOf, nextDefaultItemLocation, true);
            SetControlButtonLayout(analyzeControl, "Analyze", "Analyze", "Analyze", "Stop Analysis", "Stop Analysis");
            nextDefaultItemLocation.X += importControl.Width + 10;

            PanelControlItem saveControl = PanelControlItemFactory.CreateItem(enPanelControlItem.btnSaveOf, nextDefaultItemLocation, true);
            SetControlButtonLayout(saveControl, "Save Analysis", "Save Analysis", "Save Analysis", "Cancel", "Cancel");
            nextDefaultItemLocation.X += importControl.Width + 10;

            // The dictionary keys are the IDs that the click handler, IsRunning,
            // UpdateControlItemStates and the progress methods index by. A button missing here
            // makes those lookups fail.
            controlItems.Add(enPanelControlItem.btnImportOf, importControl);
            controlItems.Add(enPanelControlItem.btnClearOf, clearControl);
            controlItems.Add(enPanelControlItem.btnAnalyzeOf, analyzeControl);
            controlItems.Add(enPanelControlItem.btnSaveOf, saveControl);

            this.Controls.Add(importControl);
            this.Controls.Add(clearControl);
            this.Controls.Add(analyzeControl);
            this.Controls.Add(saveControl);
        }

        #endregion Init

        #region Events

        /// <summary>
        /// Copies the event to a local first, so a subscriber removed between the null check and
        /// the call cannot cause a call on null. Clicks on IDs other than the four buttons raise
        /// nothing.
        /// </summary>
        protected override void OnPanelControlItemEvtClick(object sender, PanelControlItem.MouseClickEventArgs e)
        {
            EventHandler<CommandEventArgs> eventHandler = EvtCommand;
            switch (e.GuiItemID)
            {
                case enPanelControlItem.btnImportOf:
                    eventHandler?.Invoke(this, new CommandEventArgs(enCommand.Import, IsRunning(e.GuiItemID)));
                    break;
                case enPanelControlItem.btnClearOf:
                    eventHandler?.Invoke(this, new CommandEventArgs(enCommand.Clear, IsRunning(e.GuiItemID)));
                    break;
                case enPanelControlItem.btnAnalyzeOf:
                    eventHandler?.Invoke(this, new CommandEventArgs(enCommand.Analyze, IsRunning(e.GuiItemID)));
                    break;
                case enPanelControlItem.btnSaveOf:
                    eventHandler?.Invoke(this, new CommandEventArgs(enCommand.Save, IsRunning(e.GuiItemID)));
                    break;
            }
        }

        /// <summary>
        /// A button counts as running in both its plain and its mouse-over running state, so
        /// hovering over a running task still reports the click as a cancel.
        /// </summary>
        private bool IsRunning(enPanelControlItem id)
        {
            PanelControlItem.enGUIItemState state = controlItems[id].GetState();

            return state == PanelControlItem.enGUIItemState.Running || state == PanelControlItem.enGUIItemState.RunningMouseOver;
        }

        #endregion Events

        #region Access

        /// <summary>
        /// From a non-UI thread the call queues itself with BeginInvoke and returns at once, so the
        /// lists and buttons change later on the UI thread. Both lists must be updated before
        /// UpdateControlItemStates reads them.
        /// </summary>
        public void SetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetTaskState(SetTaskState), new object[]{ task, state});
            }
            else
            {
                UpdateRunningTasks(task, state);
                UpdateEnabledTasks(task, state);
                UpdateControlItemStates();
            }
        }

        /// <summary>
        /// The progress methods cast the stored item to PanelControlProgressItem. The cast throws
        /// InvalidCastException if the factory returned another PanelControlItem type for that
        /// button.
        /// </summary>
        public void IncrementFileCount(int value)
        {
            ((PanelControlProgressItem)(controlItems[enPanelControlItem.btnImportOf])).Increment(value);
        }

        public void SetExpectedFileCount(int expected)
        {
            ((PanelControlProgressItem)(controlItems[enPanelControlItem.btnImportOf])).SetExpected(expected);
        }

        public void IncrementSaveCount(int value)
        {
            ((PanelControlProgressItem)controlItems[enPanelControlItem.btnSaveOf]).Increment(value);
        }

        public void SetExpectedSaveCount(int expected)
        {
            ((PanelControlProgressItem)(controlItems[enPanelControlItem.btnSaveOf])).SetExpected(expected);
        }

        public void SetAnalysisProgress(int value)
        {
           ((PanelControlProgressItem)(controlItems[enPanelControlItem.btnAnalyzeOf])).SetProgress(value);
        }

        public void IncrementAnalysisCount(int value)
        {
            ((PanelControlProgressItem)(controlItems[enPanelControlItem.btnAnalyzeOf])).Increment(value);
        }

        public void SetExpectedAnalysisCount(int expected)
        {
            ((PanelControlProgressItem)(controlItems[enPanelControlItem.btnAnalyzeOf])).SetExpected(expected);
        }

        #endregion Access

        #region Task State

        /// <summary>
        /// Active adds the task once, and any other state removes it. For example, Analyze going
        /// Active and then Idle leaves runningTasks without Analyze.
        /// </summary>
        private void UpdateRunningTasks(UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            if (state == UIStateHandler.enTaskState.Active)
            {
                if (!runningTasks.Contains(task))
                {
                    runningTasks.Add(task);
                }
            }
            else
            {
                if (runningTasks.Contains(task))
                {
                    runningTasks.Remove(task);
                }
            }
        }

        /// <summary>
        /// Idle and Active both enable the task, and any other state disables it. Going Active and
        /// then Idle keeps Analyze enabled but no longer running, so its button then gets
        /// SetState(true, false).
        /// </summary>
        private void UpdateEnabledTasks(UIStateHandler.enTask task, UIStateHandler.enTaskState state)
        {
            if (state == UIStateHandler.enTaskState.Idle || state == UIStateHandler.enTaskState.Active)
            {
                if (!enabledTasks.Contains(task))
                {
                    enabledTasks.Add(task);
                }
            }
            else
            {
                if (enabledTasks.Contains(task))
                {
                    enabledTasks.Remove(task);
                }
            }
        }

        /// <summary>
        /// Each button gets two flags for its own task, enabled and running, recomputed from the
        /// lists on every call.
        /// </summary>
        private void UpdateControlItemStates()
        {
            controlItems[enPanelControlItem.btnImportOf].SetState(enabledTasks.Contains(UIStateHandler.enTask.Import), runningTasks.Contains(UIStateHandler.enTask.Import));
            controlItems[enPanelControlItem.btnClearOf].SetState(enabledTasks.Contains(UIStateHandler.enTask.Clear), runningTasks.Contains(UIStateHandler.enTask.Clear));
            controlItems[enPanelControlItem.btnAnalyzeOf].SetState(enabledTasks.Contains(UIStateHandler.enTask.Analyze), runningTasks.Contains(UIStateHandler.enTask.Analyze));
            controlItems[enPanelControlItem.btnSaveOf].SetState(enabledTasks.Contains(UIStateHandler.enTask.Save), runningTasks.Contains(UIStateHandler.enTask.Save));
        }

        #endregion Task State

        /// <summary>
        /// Command says which button was clicked. Cancelled is true when IsRunning found that
        /// button running at the click.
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

        /// <summary>
        /// Matches SetTaskState's signature so that BeginInvoke can call it back with the same task
        /// and state.
        /// </summary>
        private delegate void DelegateSetTaskState(UIStateHandler.enTask task, UIStateHandler.enTaskState state);
    }
}
