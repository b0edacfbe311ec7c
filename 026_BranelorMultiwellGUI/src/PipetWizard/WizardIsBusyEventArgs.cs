using System;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Tells the wizard whether a page is busy with a task of its own (<see cref="IPipetWizardPage.EvtIsBusy"/>).
    /// </summary>
    public class WizardIsBusyEventArgs : EventArgs
    {
        public bool IsBusy { get; }

        public WizardIsBusyEventArgs(bool isBusy)
        {
            IsBusy = isBusy;
        }
    }
}
