/*
 * Holds four visibility flags for the navigation panel, all starting as true. Any flag change
 * raises the one EvtReset event while the inherited Notify flag is set. Copy turns Notify off,
 * takes all four flags from the source, and then raises EvtReset once, so listeners redraw a
 * single time.
 */
using System;
using Branelor.InstrumentBase;

namespace Branelor.Multiwell.Settings.Displays
{
   public class NavPanelSettings : Branelor.InstrumentBase.Settings
   {
      public event EventHandler EvtReset;

      bool timestampsVisible;
      bool stimulationVisible;
      bool burstsVisible;
      bool networkBurstsVisible;

      public bool TimestampsVisible
      {
         get
         {
            return timestampsVisible;
         }
         set
         {
            timestampsVisible = value;
            if (Notify)
            {
               EvtReset?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public bool StimulationVisible
      {
         get
         {
            return stimulationVisible;
         }
         set
         {
            stimulationVisible = value;
            if (Notify)
            {
               EvtReset?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public bool BurstsVisible
      {
         get
         {
            return burstsVisible;
         }
         set
         {
            burstsVisible = value;
            if (Notify)
            {
               EvtReset?.Invoke(this, EventArgs.Empty);
            }
         }
      }
      public bool NetworkBurstsVisible
      {
         get
         {
            return networkBurstsVisible;
         }
         set
         {
            networkBurstsVisible = value;
            if (Notify)
            {
               EvtReset?.Invoke(this, EventArgs.Empty);
            }
         }
      }

      /// <summary>
      /// Goes through the setters, so EvtReset is raised when Notify is set. Nothing can be
      /// subscribed yet, so no handler runs.
      /// </summary>
      public NavPanelSettings()
      {
         TimestampsVisible = true;
         StimulationVisible = true;
         BurstsVisible = true;
         NetworkBurstsVisible = true;
      }

      /// <summary>
      /// Without clearing Notify, each of the four assignments would raise EvtReset separately.
      /// </summary>
      public void Copy(NavPanelSettings source)
      {
         Notify = false;
         TimestampsVisible = source.TimestampsVisible;
         StimulationVisible = source.StimulationVisible;
         BurstsVisible = source.BurstsVisible;
         NetworkBurstsVisible = source.NetworkBurstsVisible;
         
         Notify = true;
         EvtReset?.Invoke(this, EventArgs.Empty);
      }
   }
}
