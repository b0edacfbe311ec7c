using System;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Tells the wizard whether a page now lets the user move on (<see cref="IPipetWizardPage.EvtCanContinue"/>).
    /// </summary>
    public class WizardCanContinueEventArgs : EventArgs
    {
        public bool CanContinue { get; }

        public WizardCanContinueEventArgs(bool canContinue)
        {
            CanContinue = canContinue;
        }
    }
}
