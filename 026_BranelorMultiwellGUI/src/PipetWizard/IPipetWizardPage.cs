using System;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Commands;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Contract for one page of the pipetting wizard. The wizard reads CanContinue and IsBusy to
    /// decide whether the user may move on, and it uses HasSuccessfullyFinished to skip pages when
    /// going back. A page that has nothing interactive should report CanContinue as true so it
    /// never blocks the wizard. State changes are reported through EvtCanContinue and EvtIsBusy
    /// rather than by polling.
    /// </summary>
    internal interface IPipetWizardPage
    {
        /// <summary>
        /// The user control for the page (MEA-296).
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// Returns true if this page is in an accepting state.
        /// Only makes sense for interactive wizard pages that
        /// prevent the user from passing until a valid value is set.
        /// Non-interactive wizard pages will always return true
        /// thus never preventing the user from continuing.
        /// </summary>
        bool CanContinue { get; }

        /// <summary>
        /// Returns true if this page is performing some non-interactive
        /// task (like copying something to the clipboard) or not.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// The current state of the door.
        /// </summary>
        enDoorState CurrentDoorState { get; set; }

        /// <summary>
        /// If true, this wizard page has already finished
        /// successfully and can be skipped when going back..
        /// Is irrelevant when going forward since the wizard
        /// prevents passing a page that hasn't finished successfully.
        /// </summary>
        bool HasSuccessfullyFinished { get; set; }

        /// <summary>
        /// When called, pages evaluate their ability to continue and raise either
        /// <see cref="EvtCanContinue"/> or <see cref="EvtIsBusy"/>.
        /// 
        /// Those events can be raised in response to external events as well.
        /// </summary>
        void EvaluateCanContinue();

        /// <summary>
        /// Raised when a page can continue (or not).
        /// </summary>
        event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;

        /// <summary>
        /// Raised when a page is busy (or not).
        /// </summary>
        event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;
    }
}
