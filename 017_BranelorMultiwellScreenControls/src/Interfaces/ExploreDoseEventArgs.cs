/*
 * Event data carrying one dose string, passed in at construction and read-only to handlers
 * afterwards.
 */
using System;

namespace Branelor.Multiwell.ScreenControls.Interfaces
{

    public class ExploreDoseEventArgs : EventArgs
    {
        public ExploreDoseEventArgs(string exploreDose)
        {
            ExploreDose = exploreDose;
        }

        public string ExploreDose { get; private set; }
    }
}
