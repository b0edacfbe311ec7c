/*
 * Maps each panel control identifier to a configured panel control item. CreateItem switches on
 * the enum value and hands off to one private builder per identifier. Each builder fills a
 * PanelControlItemConfiguration with disabled, enabled, mouse-over and, where used, running images
 * and captions, plus a tooltip and the CanRun and CanClick flags. It then wraps that configuration
 * in a PanelControlProgressItem that carries the same identifier, location and showText flag. No
 * state is kept between calls, so items can be created in any order and any number of times.
 */
using System;
using System.Drawing;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.PanelControls;
using Branelor.MultiwellAnalyzer.Properties;

namespace Branelor.MultiwellAnalyzer
{
    internal static class PanelControlItemFactory
    {
        /// <summary>
        /// Returns a new item on every call. An identifier without a case here, including any value
        /// added to enPanelControlItem later, falls to the default branch and throws.
        /// </summary>
        public static PanelControlItem CreateItem(enPanelControlItem item, Point location, bool showText)
        {
            switch (item)
           {
                    case enPanelControlItem.ID_ITEM_IMPORT_FILE:
                    return CreateImportFile(location, showText);
                
                case enPanelControlItem.ID_ITEM_CLEAR_RESULTS:
                    return CreateClear(location, showText);
                
                case enPanelControlItem.ID_ITEM_SAVE_RESULTS:
                    return CreateSaveResults(location, showText);
                
                case enPanelControlItem.ID_ITEM_START_STOP_ANALYSIS:
                    return CreateStartStopAnalysis(location, showText);

                default:
                    // The exception carries the parameter name and the rejected value; passing
                    // null as the message lets the framework supply its default text.
                    throw new ArgumentOutOfRangeException(nameof(item), item, null);
            }
        }

        private static PanelControlItem CreateImportFile(Point location, bool showText)
        {
            // While running, the import item swaps its caption to "Cancel" but reuses the enabled
            // and mouse-over images. The icon therefore looks the same and only the text shows
            // that the click now cancels.
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_open_file_dis,
                ImageEnabled = Resources.Multiwell_open_file_en,
                ImageEnabledMouseOver = Resources.Multiwell_open_file_over,
                ImageRunning = Resources.Multiwell_open_file_en,
                ImageRunningMouseOver = Resources.Multiwell_open_file_over,

                TextDisabled = "Import Files",
                TextEnabled = "Import Files",
                TextEnabledMouseOver = "Import Files",
                TextRunning = "Cancel",
                TextRunningMouseOver = "Cancel",

                ToolTipText = "Import files for analysis.",
                ToolTipEnabled = true,

                CanRun = true,
                CanClick = true,
            };

            return new PanelControlProgressItem(enPanelControlItem.ID_ITEM_IMPORT_FILE, location, showText, config);
        }

        /// <summary>
        /// Clear sets no running images or running texts and sets CanRun to false, so it is
        /// configured only as a plain click action.
        /// </summary>
        private static PanelControlItem CreateClear(Point location, bool showText)
        {
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_close_file_dis_40px,
                ImageEnabled = Resources.Multiwell_close_file_en_40px,
                ImageEnabledMouseOver = Resources.Multiwell_close_file_over_40px,
                
                TextDisabled = "Clear",
                TextEnabled = "Clear",
                TextEnabledMouseOver = "Clear",
                ToolTipText = "Clear all files.",
                ToolTipEnabled = true,

                CanRun = false,
                CanClick = true,
            };

            // Clear is still built as a PanelControlProgressItem, like the other three, even
            // though its configuration does not allow the running state.
            return new PanelControlProgressItem(enPanelControlItem.ID_ITEM_CLEAR_RESULTS, location, showText, config);
        }

        private static PanelControlItem CreateSaveResults(Point location, bool showText)
        {
            // Save follows the same pattern as import: it keeps its own images while running and
            // changes its caption to "Cancel".
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_save_and_report_dis,
                ImageEnabled = Resources.Multiwell_save_and_report_en,
                ImageEnabledMouseOver = Resources.Multiwell_save_and_report_over,
                ImageRunning = Resources.Multiwell_save_and_report_en,
                ImageRunningMouseOver = Resources.Multiwell_save_and_report_over,

                TextDisabled = "Save Results",
                TextEnabled = "Save Results",
                TextEnabledMouseOver = "Save Results",
                TextRunning = "Cancel",
                TextRunningMouseOver = "Cancel",

                ToolTipText = "Save results after analysis.",
                ToolTipEnabled = true,

                CanRun = true,
                CanClick = true,
            };

            return new PanelControlProgressItem(enPanelControlItem.ID_ITEM_SAVE_RESULTS, location, showText, config);
        }

        private static PanelControlItem CreateStartStopAnalysis(Point location, bool showText)
        {
            // Start/stop is the only item whose running images differ from its enabled ones. It
            // switches to the stop images and the "Stop Analysis" caption, so one control serves
            // both to start and to stop.
            var config = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Resources.Multiwell_start_dis,
                ImageEnabled = Resources.Multiwell_start_en,
                ImageEnabledMouseOver = Resources.Multiwell_start_over,
                ImageRunning = Resources.Multiwell_stop_en,
                ImageRunningMouseOver = Resources.Multiwell_stop_over,

                TextDisabled = "Analyze",
                TextEnabled = "Analyze",
                TextEnabledMouseOver = "Analyze",
                TextRunning = "Stop Analysis",
                TextRunningMouseOver = "Stop Analysis",

                ToolTipText = "Run Analysis.",
                ToolTipEnabled = true,

                CanRun = true,
                CanClick = true,
            };

            // The identifier passed here matches the case that selected this builder, so callers
            // can tell items apart by it.
            return new PanelControlProgressItem(enPanelControlItem.ID_ITEM_START_STOP_ANALYSIS, location, showText, config);
        }
    }
}
