// Stand-in for Syncfusion.Tools.Windows (commercial, not served): DockingManager, which docks controls with a caption
// into a host, side by side or as tabs, with splitters to resize them, and saves/loads their sides and shares of the host. No dragging, floating or auto-hide.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Syncfusion.Drawing;
using Syncfusion.Runtime.Serialization;

namespace Syncfusion.Windows.Forms.Tools
{
    public class DockingManager : Component
    {
        private class DockInfo
        {
            public string Label;
            public bool CloseButton = true;
            public DockingStyle Style;
            public Panel Window;
            public Label Caption;
            public Splitter Splitter;
            public double Share;
        }

        private readonly Dictionary<Control, DockInfo> docked = new Dictionary<Control, DockInfo>();

        public DockingManager()
        {
        }

        public DockingManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public Control HostControl { get; set; }

        public VisualStyle VisualStyle { get; set; }
        public BrushInfo ActiveCaptionBackground { get; set; } = new BrushInfo(SystemColors.ActiveCaption);
        public Font ActiveCaptionFont { get; set; } = Control.DefaultFont;
        public Color ActiveCaptionForeGround { get; set; } = SystemColors.ActiveCaptionText;
        public BrushInfo InActiveCaptionBackground { get; set; } = new BrushInfo(SystemColors.InactiveCaption);
        public Font InActiveCaptionFont { get; set; } = Control.DefaultFont;
        public Color InActiveCaptionForeGround { get; set; } = SystemColors.InactiveCaptionText;
        public bool PersistState { get; set; }

        /// <summary>The controls that the manager holds, in the order they were enabled.</summary>
        public Control[] ControlsArray => docked.Keys.ToArray();

        /// <summary>Enabling takes a control into the manager; disabling takes it out of its docking window.</summary>
        public void SetEnableDocking(Control control, bool enable)
        {
            if (enable)
            {
                if (!docked.ContainsKey(control))
                    docked.Add(control, new DockInfo { Label = control.Name });
                return;
            }
            if (docked.TryGetValue(control, out var info))
            {
                docked.Remove(control);
                control.Parent?.Controls.Remove(control);
                if (info.Window != null && !docked.Values.Any(x => x.Window == info.Window))
                {
                    info.Splitter?.Parent?.Controls.Remove(info.Splitter);
                    info.Window.Parent?.Controls.Remove(info.Window);
                }
            }
        }

        public void SetDockLabel(Control control, string label)
        {
            SetEnableDocking(control, true);
            docked[control].Label = label;
            if (docked[control].Caption != null)
                docked[control].Caption.Text = label;
            if (control.Parent is TabPage page)
                page.Text = label;
        }

        public void SetCloseButtonVisibility(Control control, bool visible)
        {
            SetEnableDocking(control, true);
            docked[control].CloseButton = visible;
        }

        /// <summary>
        /// Docks control at the given side of parent (the host or any control) in a captioned window of the
        /// given width (left/right) or height (top/bottom); a later window takes the outer edge. Tabbed puts it
        /// in a tab beside parent, which must be docked already.
        /// </summary>
        public bool DockControl(Control control, Control parent, DockingStyle style, int size)
        {
            SetEnableDocking(control, true);
            var info = docked[control];
            info.Style = style;

            if (style == DockingStyle.Tabbed)
            {
                if (!docked.TryGetValue(parent, out var target) || target.Window == null)
                    return false;
                var tabs = target.Window.Controls.OfType<TabControl>().FirstOrDefault();
                if (tabs == null)
                {
                    tabs = new TabControl { Dock = DockStyle.Fill };
                    target.Window.Controls.Remove(parent);
                    AddPage(tabs, parent, target.Label);
                    target.Window.Controls.Add(tabs);
                    tabs.BringToFront();
                    tabs.SelectedIndexChanged += (s, e) => target.Caption.Text = tabs.SelectedTab?.Text;
                }
                AddPage(tabs, control, info.Label);
                info.Window = target.Window;
                info.Caption = target.Caption;
                return true;
            }

            var window = new Panel { Dock = ToDockStyle(style) };
            var caption = new Label
            {
                Dock = DockStyle.Top,
                Height = 20,
                Text = info.Label,
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = InActiveCaptionBackground.BackColor,
                ForeColor = InActiveCaptionForeGround,
                Font = InActiveCaptionFont
            };
            if (info.CloseButton)
            {
                var close = new Label { Dock = DockStyle.Right, Width = 20, Text = "×", TextAlign = ContentAlignment.MiddleCenter };
                close.Click += (s, e) => window.Visible = false;
                caption.Controls.Add(close);
            }
            window.Enter += (s, e) => SetCaptionColors(caption, true);
            window.Leave += (s, e) => SetCaptionColors(caption, false);

            control.Dock = DockStyle.Fill;
            window.Controls.Add(control);
            window.Controls.Add(caption);
            info.Window = window;
            info.Caption = caption;
            SetSize(window, style, size);

            var host = docked.TryGetValue(parent, out var parentInfo) && parentInfo.Window != null ? parentInfo.Window : parent;
            // A splitter on the window's inner edge lets the user resize it.
            if (style != DockingStyle.Fill)
            {
                info.Splitter = new Splitter { Dock = window.Dock };
                host.Controls.Add(info.Splitter);
                info.Splitter.SendToBack();
            }
            host.Controls.Add(window);
            // Docking lays out from the back of the z-order, so the window sent back takes the outer edge.
            window.SendToBack();
            // The window keeps its share of the host (its size against the host's size now) as the host
            // is resized, until the user moves its splitter.
            info.Share = size / (double)Math.Max(1, Extent(host, style));
            host.Resize += (s, e) => SetSize(window, info.Style, (int)(info.Share * Extent(host, info.Style)));
            if (info.Splitter != null)
                info.Splitter.SplitterMoved += (s, e) => info.Share = Extent(window, info.Style) / (double)Math.Max(1, Extent(host, info.Style));
            return true;
        }

        private void AddPage(TabControl tabs, Control control, string label)
        {
            var page = new TabPage(label);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            tabs.TabPages.Add(page);
        }

        private void SetCaptionColors(Label caption, bool active)
        {
            caption.BackColor = (active ? ActiveCaptionBackground : InActiveCaptionBackground).BackColor;
            caption.ForeColor = active ? ActiveCaptionForeGround : InActiveCaptionForeGround;
            caption.Font = active ? ActiveCaptionFont : InActiveCaptionFont;
        }

        private static DockStyle ToDockStyle(DockingStyle style)
        {
            switch (style)
            {
                case DockingStyle.Top: return DockStyle.Top;
                case DockingStyle.Bottom: return DockStyle.Bottom;
                case DockingStyle.Left: return DockStyle.Left;
                case DockingStyle.Right: return DockStyle.Right;
                default: return DockStyle.Fill;
            }
        }

        private static int Extent(Control control, DockingStyle style)
        {
            return style == DockingStyle.Left || style == DockingStyle.Right ? control.Width : control.Height;
        }

        private static void SetSize(Control window, DockingStyle style, int size)
        {
            if (style == DockingStyle.Left || style == DockingStyle.Right)
                window.Width = size;
            else if (style == DockingStyle.Top || style == DockingStyle.Bottom)
                window.Height = size;
        }

        /// <summary>Brings the control to the front: its tab is selected and it takes the focus.</summary>
        public void ActivateControl(Control control)
        {
            if (control.Parent is TabPage page && page.Parent is TabControl tabs)
                tabs.SelectedTab = page;
            control.Focus();
        }

        public void LockHostFormUpdate()
        {
            HostControl?.SuspendLayout();
        }

        public void UnlockHostFormUpdate()
        {
            HostControl?.ResumeLayout();
        }

        public void LockDockPanelsUpdate()
        {
            foreach (var window in docked.Values.Select(x => x.Window).Where(x => x != null).Distinct())
                window.SuspendLayout();
        }

        public void UnlockDockPanelsUpdate()
        {
            foreach (var window in docked.Values.Select(x => x.Window).Where(x => x != null).Distinct())
                window.ResumeLayout();
        }

        /// <summary>Keeps side and share of the host of each docked window under its label.</summary>
        public void SaveDockState(AppStateSerializer serializer)
        {
            foreach (var info in docked.Values.Where(x => x.Window != null && x.Style != DockingStyle.Tabbed))
            {
                serializer.SerializeObject("DockState." + info.Label, info.Style + ";" + info.Share.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>Gives each docked window the side and share of the host saved under its label; false when nothing was saved.</summary>
        public bool LoadDockState(AppStateSerializer serializer)
        {
            var loaded = false;
            foreach (var info in docked.Values.Where(x => x.Window != null && x.Style != DockingStyle.Tabbed))
            {
                if (!(serializer.DeserializeObject("DockState." + info.Label) is string value))
                    continue;
                var parts = value.Split(';');
                if (parts.Length == 2 && System.Enum.TryParse(parts[0], out DockingStyle style) && style != DockingStyle.Tabbed && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var share))
                {
                    info.Style = style;
                    info.Window.Dock = ToDockStyle(style);
                    if (info.Splitter != null)
                        info.Splitter.Dock = info.Window.Dock;
                    info.Share = share;
                    SetSize(info.Window, style, (int)(share * Extent(info.Window.Parent, style)));
                    loaded = true;
                }
            }
            return loaded;
        }
    }
}
