/*
 * Supplies the eight SVG graphics used to draw well plates and well states, loading them from
 * embedded resources on first use. Each getter checks only its own field, but Initialize loads all
 * eight at once. The first access of any property therefore fills them all, and later accesses
 * return the same shared SvgGraphic instances. A color change made through one getter's result is
 * seen by all later callers of that property.
 */
using System.IO;

namespace Branelor.Multiwell.GUI.Utils
{
    public class SvgWellPanels
    {
        private SvgGraphic wellPanel24;
        private SvgGraphic wellPanel96;

        private SvgGraphic wellActive;
        private SvgGraphic wellDeactivated;
        private SvgGraphic wellDisabled;
        private SvgGraphic wellFocusSelected;
        private SvgGraphic wellMouseDown;
        private SvgGraphic wellMouseOver;

        public SvgGraphic WellPanel24
        {
            get
            {
                // Runs Initialize again whenever this field is still null, which also replaces the
                // other seven instances with freshly loaded ones.
                if (wellPanel24 == null)
                    this.Initialize();
                return wellPanel24;
            }
        }

        public SvgGraphic WellPanel96
        {
            get
            {
                if (wellPanel96 == null)
                    this.Initialize();
                return wellPanel96;
            }
        }

        public SvgGraphic WellActive
        {
            get
            {
                if (wellActive == null)
                    this.Initialize();
                return wellActive;
            }
        }

        public SvgGraphic WellDeactivated
        {
            get
            {
                if (wellDeactivated == null)
                    this.Initialize();
                return wellDeactivated;
            }
        }

        public SvgGraphic WellDisabled
        {
            get
            {
                if (wellDisabled == null)
                    this.Initialize();
                return wellDisabled;
            }
        }

        public SvgGraphic WellFocusSelected
        {
            get
            {
                if (wellFocusSelected == null)
                    this.Initialize();
                return wellFocusSelected;
            }
        }

        public SvgGraphic WellMouseDown
        {
            get
            {
                if (wellMouseDown == null)
                    this.Initialize();
                return wellMouseDown;
            }
        }

        public SvgGraphic WellMouseOver
        {
            get
            {
                if (wellMouseOver == null)
                    this.Initialize();
                return wellMouseOver;
            }
        }

        private void Initialize()
        {
            // If one resource fails to parse and throws, the fields assigned before it stay set
            // and the later ones stay null, so the next getter for a null field retries the whole
            // load.
            wellActive = new SvgGraphic(new MemoryStream(Properties.Resources.well_active));
            wellDeactivated = new SvgGraphic(new MemoryStream(Properties.Resources.well_deactivated));
            wellDisabled = new SvgGraphic(new MemoryStream(Properties.Resources.well_disabled));
            wellFocusSelected = new SvgGraphic(new MemoryStream(Properties.Resources.well_focus_selected));
            wellMouseDown = new SvgGraphic(new MemoryStream(Properties.Resources.well_mousedown));
            wellMouseOver = new SvgGraphic(new MemoryStream(Properties.Resources.well_mouseover));
            wellPanel24 = new SvgGraphic(new MemoryStream(Properties.Resources.Multiwell_24well_plate_no_wells));
            wellPanel96 = new SvgGraphic(new MemoryStream(Properties.Resources.Multiwell_96well_plate_no_wells));
        }
    }
}
