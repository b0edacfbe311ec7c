/*
 * A user control whose six direction buttons and step-size radio buttons drive an
 * InteractiveLabwareJog. Each direction is passed as a boolean command parameter, true for the
 * positive axis. Initialize must be called with the jog object before anything moves. Until then,
 * and while CurrentDoorState is Open, the button table is disabled and Jog does nothing. The owner
 * forwards key presses to HandleKeyDown, which uses the same Jog path as the buttons. The chosen
 * radio button writes its step in millimetres into the jog object, and Initialize syncs the radio
 * buttons from the jog object's current step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Commands;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Arrow buttons that jog the pipette over the labware through an <see cref="InteractiveLabwareJog"/>.
    /// Arrow keys move in X and Y, Page Up and Page Down in Z. Jogging is blocked while the door is open.
    /// </summary>
    public class PipetteJogControl : UserControl
    {
        /// <summary>
        /// Lets UpdateEnabled post itself to the UI thread.
        /// </summary>
        private delegate void DelegateUpdateEnabled();

        private InteractiveLabwareJog jog;
        /// <summary>
        /// May be set from a background thread; UpdateEnabled marshals the resulting UI change.
        /// </summary>
        private enDoorState currentDoorState;
        private readonly TableLayoutPanel table;
        /// <summary>
        /// Each radio button's Tag holds its step in millimetres as a double, which Initialize
        /// matches against jog.Step.
        /// </summary>
        private readonly RadioButton[] stepButtons;

        public enDoorState CurrentDoorState
        {
            get { return currentDoorState; }
            set
            {
                // Stored before UpdateEnabled, so the check, even when posted to the UI thread,
                // reads the new state.
                currentDoorState = value;
                UpdateEnabled();
            }
        }

        public PipetteJogControl()
        {
            // A 5 by 4 grid of equal cells: X and Y arrows in columns 0 to 2 of rows 0 to 2, Z in
            // column 4, and the step choice on row 3 across all columns.
            table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 5, RowCount = 4 };
            for (int i = 0; i < 5; i++)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            }
            for (int i = 0; i < 4; i++)
            {
                table.RowStyles.Add(new RowStyle(SizeType.Percent, 25F));
            }
            // Commands are passed as lambdas because jog is still null here; they are resolved at
            // click time.
            AddJogButton("Back (Y+)", 1, 0, () => jog.CmdJogY, true);
            AddJogButton("Left (X-)", 0, 1, () => jog.CmdJogX, false);
            AddJogButton("Right (X+)", 2, 1, () => jog.CmdJogX, true);
            AddJogButton("Front (Y-)", 1, 2, () => jog.CmdJogY, false);
            AddJogButton("Up (Z+)", 4, 0, () => jog.CmdJogZ, true);
            AddJogButton("Down (Z-)", 4, 2, () => jog.CmdJogZ, false);

            var stepPanel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            stepPanel.Controls.Add(new Label { Text = "Step:", AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
            // Formatted with "0.#", these appear as "0.1 mm", "1 mm" and "10 mm"; 1 mm starts
            // checked.
            double[] steps = { 0.1, 1.0, 10.0 };
            stepButtons = new RadioButton[steps.Length];
            for (int i = 0; i < steps.Length; i++)
            {
                // A local copy for each iteration, so each handler captures its own step rather
                // than the shared loop index.
                double step = steps[i];
                var radio = new RadioButton { Text = step.ToString("0.#") + " mm", AutoSize = true, Tag = step, Checked = step == 1.0 };
                radio.CheckedChanged += (s, e) =>
                {
                    // Changes before Initialize are ignored. The handler fires on both the newly
                    // checked and the unchecked radio button, and only the checked one writes.
                    if (radio.Checked && jog != null)
                    {
                        jog.Step = step;
                    }
                };
                stepButtons[i] = radio;
                stepPanel.Controls.Add(radio);
            }
            table.Controls.Add(stepPanel, 0, 3);
            table.SetColumnSpan(stepPanel, 5);

            Controls.Add(table);
            Size = new Size(340, 200);
            // Disables the table, because jog is still null.
            UpdateEnabled();
        }

        private void AddJogButton(string text, int column, int row, Func<System.Windows.Input.ICommand> command, bool direction)
        {
            var button = new Button { Text = text, Dock = DockStyle.Fill };
            button.Click += (s, e) => Jog(command, direction);
            table.Controls.Add(button, column, row);
        }

        public void Initialize(InteractiveLabwareJog jogStep)
        {
            jog = jogStep;
            foreach (var radio in stepButtons)
            {
                // Exact double comparison: if jog.Step equals none of 0.1, 1 and 10, no radio
                // button stays checked. Checking one fires CheckedChanged, which writes the same
                // step back.
                radio.Checked = (double)radio.Tag == jog.Step;
            }
            UpdateEnabled();
        }

        private void Jog(Func<System.Windows.Input.ICommand> command, bool direction)
        {
            // The door check is repeated here because key presses bypass the disabled table.
            // command() is called twice, each time resolving the current jog's command.
            if (jog != null && currentDoorState != enDoorState.Open && command().CanExecute(direction))
            {
                command().Execute(direction);
            }
        }

        /// <summary>
        /// Jogs for the arrow keys and Page Up/Down; returns false for any other key.
        /// </summary>
        public bool HandleKeyDown(Keys keys)
        {
            switch (keys)
            {
                case Keys.Left: Jog(() => jog.CmdJogX, false); return true;
                case Keys.Right: Jog(() => jog.CmdJogX, true); return true;
                case Keys.Up: Jog(() => jog.CmdJogY, true); return true;
                case Keys.Down: Jog(() => jog.CmdJogY, false); return true;
                case Keys.PageUp: Jog(() => jog.CmdJogZ, true); return true;
                case Keys.PageDown: Jog(() => jog.CmdJogZ, false); return true;
                default: return false;
            }
        }

        private void UpdateEnabled()
        {
            if (InvokeRequired)
            {
                // Posted rather than run directly, so the table's state may change after this call
                // returns.
                BeginInvoke(new DelegateUpdateEnabled(UpdateEnabled));
                return;
            }
            // The table is enabled only when a jog object is set and the door is not open.
            table.Enabled = jog != null && currentDoorState != enDoorState.Open;
        }
    }
}
