/*
 * Maps a toolbar button identifier to a ready-built panel button for the multiwell analyzer's
 * control panel. CreateItem is the single public entry point. It passes the identifier to one
 * private builder per button. Each builder fills a PanelControlItemConfiguration with images,
 * captions and a tooltip for the disabled, enabled, mouse-over and running states, then wraps it
 * in a PanelControlProgressItem with the caller's location and text setting. The class keeps no
 * state, so calls can come in any order.
 */
using System;
using System.Drawing;
using Branelor.Multiwell.GUI;
using static Branelor.Multiwell.GUI.PanelControls;

namespace Branelor.MultiwellAnalyzer
{
    internal static class PanelControlItemFactory
    {
        /// <summary>
        /// Each call builds a new item and nothing is cached, so asking twice for the same
        /// identifier gives two separate controls. For example, btnSaveOf goes to CreateSaveResults
        /// and comes back with the "Save Analysis" images and captions.
        /// </summary>
        public static PanelControlItem CreateItem(enPanelControlItem item, Point location, bool showText)
        {
            switch (item)
            {
                case enPanelControlItem.btnImportOf:
                    return CreateImportFile(location, showText);

                case enPanelControlItem.btnClearOf:
                    return CreateClear(location, showText);

                case enPanelControlItem.btnSaveOf:
                    return CreateSaveResults(location, showText);

                case enPanelControlItem.btnAnalyzeOf:
                    return CreateStartStopAnalysis(location, showText);

                // Any identifier without a case above ends here, including an integer cast to the
                // enum type. The exception carries the offending value so the caller can see which
                // one had no builder.
                default:
                    throw new ArgumentOutOfRangeException(nameof(item), item, null);
            }
        }

        private static PanelControlItem CreateImportFile(Point location, bool showText)
        {
            // The running-state images reuse the enabled and mouse-over images, so only the
            // caption changes to "Cancel" while an import is in progress.
            var configuration = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Properties.Resources.Multiwell_open_file_dis,
                ImageEnabled = Properties.Resources.Multiwell_open_file_en,
                ImageEnabledMouseOver = Properties.Resources.Multiwell_open_file_over,
                ImageRunning = Properties.Resources.Multiwell_open_file_en,
                ImageRunningMouseOver = Properties.Resources.Multiwell_open_file_over,
                TextDisabled = "Import Files",
                TextEnabled = "Import Files",
                TextEnabledMouseOver = "Import Files",
                TextRunning = "Cancel",
                TextRunningMouseOver = "Cancel",
                ToolTipText = "Import files for analysis.",
                ToolTipEnabled = true,
                CanRun = true, CanClick = true
            };
            return new PanelControlProgressItem(enPanelControlItem.btnImportOf, location, showText, configuration);
        }

        private static PanelControlItem CreateClear(Point location, bool showText)
        {
            // CanRun is false here, and no running images or captions are set. This button
            // therefore has no running-state look configured, even though it is built as the same
            // progress item type as the others.
            var configuration = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Properties.Resources.Multiwell_close_file_dis_40px,
                ImageEnabled = Properties.Resources.Multiwell_close_file_en_40px,
                ImageEnabledMouseOver = Properties.Resources.Multiwell_close_file_over_40px,
                TextDisabled = "Clear",
                TextEnabled = "Clear",
                TextEnabledMouseOver = "Clear",
                ToolTipText = "Clear all files.",
                ToolTipEnabled = true,
                CanRun = false,
                CanClick = true
            };            
            return new PanelControlProgressItem(enPanelControlItem.btnClearOf, location, showText, configuration);
        }

        private static PanelControlItem CreateSaveResults(Point location, bool showText)
        {
            // This follows the import button's pattern: the running state keeps the enabled images
            // and only switches the caption to "Cancel".
            var configuration = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Properties.Resources.Multiwell_save_and_report_dis,
                ImageEnabled = Properties.Resources.Multiwell_save_and_report_en,
                ImageEnabledMouseOver = Properties.Resources.Multiwell_save_and_report_over,
                ImageRunning = Properties.Resources.Multiwell_save_and_report_en,
                ImageRunningMouseOver = Properties.Resources.Multiwell_save_and_report_over,
                TextDisabled = "Save Analysis",
                TextEnabled = "Save Analysis",
                TextEnabledMouseOver = "Save Analysis",
                TextRunning = "Cancel",
                TextRunningMouseOver = "Cancel",
                ToolTipText = "Save results after analysis.",
                ToolTipEnabled = true,
                CanRun = true, CanClick = true
            };
            return new PanelControlProgressItem(enPanelControlItem.btnSaveOf, location, showText, configuration);
        }

        private static PanelControlItem CreateStartStopAnalysis(Point location, bool showText)
        {
            // This is the only builder whose running images differ from its enabled ones. While
            // running, the button shows the stop icons and the caption "Stop Analysis", so the
            // same control acts as both start and stop.
            var configuration = new PanelControlItem.PanelControlItemConfiguration
            {
                ImageDisabled = Properties.Resources.Multiwell_start_dis,
                ImageEnabled = Properties.Resources.Multiwell_start_en,
                ImageEnabledMouseOver = Properties.Resources.Multiwell_start_over,
                ImageRunning = Properties.Resources.Multiwell_stop_en,
                ImageRunningMouseOver = Properties.Resources.Multiwell_stop_over,
                TextDisabled = "Analyze",
                TextEnabled = "Analyze",
                TextEnabledMouseOver = "Analyze",
                TextRunning = "Stop Analysis",
                TextRunningMouseOver = "Stop Analysis",
                ToolTipText = "Run Analysis.",
                ToolTipEnabled = true,
                CanRun = true, CanClick = true
            };
            return new PanelControlProgressItem(enPanelControlItem.btnAnalyzeOf, location, showText, configuration);
        }
    }
}
