/*
 * Event data naming one enPanelControlItem; unlike the other event arguments here, its ControlItem
 * stays publicly settable after construction.
 */
using System;
using static Branelor.Multiwell.GUI.PanelControls;

namespace Branelor.Multiwell.ScreenControls.Interfaces
{
    public class PanelItemActivateEventArgs : EventArgs
    {
        public PanelItemActivateEventArgs(enPanelControlItem controlItem)
        {
            ControlItem = controlItem;
        }

        public enPanelControlItem ControlItem { get; set; }
    }
}
