/*
 * A WinForms panel that shows one image next to an optional text label and switches both between
 * preset looks (disabled, enabled, running, their hover variants and two digital-input looks).
 * InitializeItem builds a dictionary from look to image, text, colour and click permission out of
 * the configuration, and the protected SetState applies one entry to the picture box and label.
 * Mouse handlers on the picture box move between plain and hover looks, while the public
 * SetState(bool, bool, bool) maps host flags to a look. Public setters marshal to the UI thread
 * before touching controls.
 */
namespace Branelor.Multiwell.GUI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public class PanelControlItem : Panel, IPanelControlItem
    {
        /// <summary>
        /// Width applied in SetLayout; overwritten from the configuration in InitializeItem.
        /// </summary>
        private int itemWidth = 300;
        
        protected PictureBox currentImage = new PictureBox();
        protected Label currentText = new Label();

        /// <summary>
        /// Identifier passed back to subscribers in every click event so one handler can serve many
        /// items.
        /// </summary>
        public PanelControls.enPanelControlItem ID { get; }

        public Control Control
        {
            get
            {
                return this;
            }
        }

        public bool ShowText
        {
            get { return currentText.Visible; }
            set { currentText.Visible = value; }
        }
        
        /// <summary>
        /// True between MouseEnter and MouseLeave on the picture box; used by SetState and the
        /// press handlers to decide whether to show or restore a hover look.
        /// </summary>
        private bool mouseOver;
        public enum enGUIItemState
        {
            Disabled,
            Enabled,
            EnabledMouseOver,
            Running,
            RunningMouseOver,
            DigitalIn,
            DigitalInRunning
        }

        /// <summary>
        /// Per-item setup read once by InitializeItem; hover images and texts are used only when
        /// CanClick is set, running ones only when CanRun is set.
        /// </summary>
        public class PanelControlItemConfiguration
        {
            public Bitmap ImageDisabled { get; set; }
            public Bitmap ImageEnabled { get; set; }
            public Bitmap ImageEnabledMouseOver { get; set; }
            public Bitmap ImageRunning { get; set; }
            public Bitmap ImageRunningMouseOver { get; set; }
            public string TextDisabled { get; set; }
            public string TextEnabled { get; set; }
            public string TextEnabledMouseOver { get; set; }
            public string TextRunning { get; set; }
            public string TextRunningMouseOver { get; set; }
            public string ToolTipText { get; set; }
            public bool CanRun { get; set; }
            public bool CanClick { get; set; }
            public bool ToolTipEnabled { get; set; }
            public bool DigitalIn { get; set; }
            public int ItemWidth { get; set; } = 300;
        }

        /// <summary>
        /// One look: what the picture box and label show in a given state and whether clicks are
        /// forwarded in it.
        /// </summary>
        private class Item
        {
            public Bitmap Image { get; set; }
            public string Text { get; set; }
            public Color TextColor { get; set; }
            public bool EnableMouseClick { get; set; }

            public Item(Bitmap img, string txt, Color textClr, bool mouseClick)
            {
                Image = img;
                Text = txt;
                TextColor = textClr;
                EnableMouseClick = mouseClick;
            }
        }
        private enGUIItemState currentGUIItemState;
        /// <summary>
        /// Only the looks registered by InitializeItem are keys here; the protected SetState
        /// ignores any state that is absent.
        /// </summary>
        private System.Collections.Generic.Dictionary<enGUIItemState, Item> states;



        /// <summary>
        /// Controls are configured and the look table built before the children are added, and the
        /// item always starts in the Disabled look.
        /// </summary>
        public PanelControlItem(PanelControls.enPanelControlItem id, Point location, bool showText, PanelControlItemConfiguration config)
        {
            
            Location = location;
            ShowText = showText;
            ID = id;

            this.Dock = DockStyle.None;
            this.BackColor = Color.Transparent;

            states = new System.Collections.Generic.Dictionary<enGUIItemState, Item>();

            currentImage.SizeMode = PictureBoxSizeMode.Zoom;
            currentImage.BackColor = Color.Transparent;
            currentImage.MouseClick += OnMouseClickImage;
            currentImage.MouseEnter += OnMouseEnterImage;
            currentImage.MouseLeave += OnMouseLeaveImage;
            currentImage.MouseDown += OnCurrentImageMouseDown;
            currentImage.MouseUp += OnCurrentImageMouseUp;

            currentText.AutoSize = true;
            currentText.BackColor = Color.Transparent;
            currentText.TextAlign = ContentAlignment.MiddleLeft;
            InitializeItem(config);

            this.Controls.Add(currentImage);
            this.Controls.Add(currentText);
            SetState(enGUIItemState.Disabled);
        }

        /// <summary>
        /// The table is cleared before filling, so states.Add cannot throw for a duplicate key;
        /// each state is added at most once per call.
        /// </summary>
        protected void InitializeItem(PanelControlItemConfiguration config)
        {
            itemWidth = config.ItemWidth;
            toolTipText = config.ToolTipText;
            
            // Runs during construction before a handle exists, so InvokeRequired is false and the
            // tooltip is created or dropped directly.
            EnableToolTip(config.ToolTipEnabled);

            states.Clear();
            // Disabled, DigitalIn and DigitalInRunning are the only looks with clicks turned off;
            // every other look forwards clicks.
            AddItemState(enGUIItemState.Disabled, config.ImageDisabled, config.TextDisabled, Color.Black, false);
            AddItemState(enGUIItemState.Enabled, config.ImageEnabled, config.TextEnabled, Color.Black, true);

            // Without CanClick no hover looks exist, so entering the image leaves the Enabled or
            // Running look unchanged.
            if (config.CanClick)
            {
                AddItemState(enGUIItemState.EnabledMouseOver, config.ImageEnabledMouseOver, config.TextEnabledMouseOver, Color.White, true);
            }

            if (config.CanRun)
            {
                AddItemState(enGUIItemState.Running, config.ImageRunning, config.TextRunning, Color.Black, true);

                if (config.CanClick)
                {
                    AddItemState(enGUIItemState.RunningMouseOver, config.ImageRunningMouseOver, config.TextRunningMouseOver, Color.White, true);
                }
            }

            // Both digital-input looks reuse the enabled image; DigitalIn shows no text and
            // DigitalInRunning shows the running text.
            AddItemState(enGUIItemState.DigitalIn, config.ImageEnabled, string.Empty, Color.Black, false);
            AddItemState(enGUIItemState.DigitalInRunning, config.ImageEnabled, config.TextRunning, Color.Black, false);
        }

        private void AddItemState(enGUIItemState itemState, Bitmap img, string text, Color textColor, bool enableMouseClick)
        {
            states.Add(itemState, new Item(img, text, textColor, enableMouseClick));
        }

        /// <summary>
        /// Copied from the current look in SetState and checked before raising EvtMouseClick.
        /// </summary>
        private bool enableMouseClick;

        public class MouseClickEventArgs : EventArgs
        {
            public PanelControls.enPanelControlItem GuiItemID { get; }
            public MouseEventArgs MouseEventArgs { get; }

            public MouseClickEventArgs(PanelControls.enPanelControlItem guiItemID, MouseEventArgs mouseEventArgs)
            {
                GuiItemID = guiItemID;
                MouseEventArgs = mouseEventArgs;
            }
        }

        public event EventHandler<MouseClickEventArgs> EvtMouseClick;

        /// <summary>
        /// Clicks in a look registered with clicks off are dropped silently.
        /// </summary>
        private void OnMouseClickImage(object sender, MouseEventArgs e)
        {
            if (enableMouseClick)
            {
                EvtMouseClick?.Invoke(this, new MouseClickEventArgs(ID, e));
            }
        }

        /// <summary>
        /// Swaps to the hover look; if that look was never registered, SetState ignores the request
        /// and the plain look stays.
        /// </summary>
        private void OnMouseEnterImage(object sender, EventArgs e)
        {
            mouseOver = true;
            switch (currentGUIItemState)
            {
                case enGUIItemState.Enabled:
                    SetState(enGUIItemState.EnabledMouseOver);
                    break;

                case enGUIItemState.Running:
                    SetState(enGUIItemState.RunningMouseOver);
                    break;
            }
        }

        private void OnMouseLeaveImage(object sender, EventArgs e)
        {
            mouseOver = false;
            switch (currentGUIItemState)
            {
                case enGUIItemState.EnabledMouseOver:
                    SetState(enGUIItemState.Enabled);
                    break;

                case enGUIItemState.RunningMouseOver:
                    SetState(enGUIItemState.Running);
                    break;
            }
        }

        /// <summary>
        /// Dropping to the plain look while the button is held gives pressed feedback; MouseUp
        /// restores the hover look if the pointer is still over the image.
        /// </summary>
        private void OnCurrentImageMouseDown(object sender, MouseEventArgs e)
        {
            if (mouseOver)
            {
                switch (currentGUIItemState)
                {
                    case enGUIItemState.EnabledMouseOver:
                        SetState(enGUIItemState.Enabled);
                        break;

                    case enGUIItemState.RunningMouseOver:
                        SetState(enGUIItemState.Running);
                        break;
                }
            }
        }

        private void OnCurrentImageMouseUp(object sender, MouseEventArgs e)
        {
            if (mouseOver)
            {
                switch (currentGUIItemState)
                {
                    case enGUIItemState.Enabled:
                        SetState(enGUIItemState.EnabledMouseOver);
                        break;

                    case enGUIItemState.Running:
                        SetState(enGUIItemState.RunningMouseOver);
                        break;
                }
            }
        }


        private delegate void DelegateSetLayout(int imageOffset, Size imageSize, int textOffset);
        /// <summary>
        /// Marshals synchronously to the UI thread, so the caller waits until layout is applied.
        /// </summary>
        public virtual void SetLayout(int imageOffset, Size imageSize, int textOffset)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetLayout(SetLayout), imageOffset, imageSize, textOffset);
                return;
            }

            Height = imageSize.Height;
            Width = itemWidth;
            SetImagePosition(imageOffset, 0, imageSize.Width, imageSize.Height);
            // Example: imageOffset 10, image 32x32, textOffset 5 gives text left 10 + 32 + 5 = 47.
            int textLeft = imageOffset + imageSize.Width + textOffset;
            // Centres the label vertically on the image; with a 13-pixel label, top = 0 + (32 -
            // 13) / 2 = 9 by integer division.
            int textTop = currentImage.Top + (currentImage.Height - currentText.Height) / 2;
            SetTextPosition(textLeft, textTop);
        }

        protected void SetImagePosition(int left, int top, int width, int height)
        {
            currentImage.Left = left;
            currentImage.Top = top;
            currentImage.Width = width;
            currentImage.Height = height;
        }

        protected void SetTextPosition(int left, int top)
        {
            currentText.Left = left;
            currentText.Top = top;
        }

        private delegate void DelegateCustomizeItemStateImage(enGUIItemState itemState, Bitmap image);
        /// <summary>
        /// Updates the stored look and, when that look is showing, the visible image at once;
        /// requests for unregistered states do nothing.
        /// </summary>
        public void CustomizeItemStateImage(enGUIItemState itemState, Bitmap image)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateCustomizeItemStateImage(CustomizeItemStateImage), itemState, image);
                return;
            }

            if (states.ContainsKey(itemState))
            {
                states[itemState].Image = image;

                if (currentGUIItemState == itemState)
                {
                    currentImage.Image = image;
                }
            }
        }

        private delegate void DelegateCustomizeItemStateText(enGUIItemState itemState, string itemText, Color textColor);
        /// <summary>
        /// Same pattern as the image variant: store the text and colour, and refresh the label only
        /// if that look is current.
        /// </summary>
        public void CustomizeItemStateText(enGUIItemState itemState, string itemText, Color textColor)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateCustomizeItemStateText(CustomizeItemStateText), itemState, itemText, textColor);
                return;
            }

            if (states.ContainsKey(itemState))
            {
                states[itemState].Text = itemText;
                states[itemState].TextColor = textColor;

                if (currentGUIItemState == itemState)
                {
                    currentText.Text = itemText;
                    currentText.ForeColor = textColor;
                }
            }
        }

        private string toolTipText = "";
        private ToolTip toolTip;

        private delegate void DelegateEnableToolTip(bool enableToolTip);
        /// <summary>
        /// Enabling creates one tooltip bound to the picture box with the current toolTipText; a
        /// second enable while one exists keeps the existing instance.
        /// </summary>
        public void EnableToolTip(bool enableToolTip)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateEnableToolTip(EnableToolTip), enableToolTip);
                return;
            }

            if (enableToolTip)
            {
                if (toolTip == null)
                {
                    toolTip = new ToolTip();
                    toolTip.InitialDelay = 500;
                    toolTip.AutoPopDelay = 2000;
                    toolTip.SetToolTip(currentImage, toolTipText);
                }
            }
            else
            {
                // Disposing the instance removes its SetToolTip binding before the reference is
                // dropped.
                toolTip?.Dispose();
                toolTip = null;
            }
        }

        private delegate void DelegateCustomizeToolTipText(string text);
        /// <summary>
        /// The text is stored even when no tooltip exists, so a later EnableToolTip(true) picks it
        /// up.
        /// </summary>
        public void CustomizeToolTipText(string text)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateCustomizeToolTipText(CustomizeToolTipText), text);
                return;
            }

            toolTipText = text;
            toolTip?.SetToolTip(currentImage, toolTipText);
        }

        private delegate void DelegateSetstate(bool enabled, bool running, bool isdigital = false);
        /// <summary>
        /// Uses BeginInvoke, so off the UI thread this returns before the look changes and GetState
        /// may still report the previous state.
        /// </summary>
        public void SetState(bool enabled, bool running, bool digitalin = false)
        {
           
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetstate(SetState), enabled, running, digitalin);
                return;
            }
            // Defaults to Disabled, which is what applies whenever enabled is false, whatever
            // running or digitalin say.
            enGUIItemState newState = enGUIItemState.Disabled;
            if (enabled)
            {
                if (digitalin)
                {
                    // Digital-input looks deactivate the tooltip.
                    newState = (running) ? enGUIItemState.DigitalInRunning : enGUIItemState.DigitalIn;
                    if (toolTip != null)
                        toolTip.Active = false;
                }
                else
                {
                    if (running)
                    {
                        // Chooses the hover variant only if the pointer is over the image and that
                        // look was registered. If CanRun was false, Running is absent and the call
                        // below leaves the previous look in place.
                        if (mouseOver && states.ContainsKey(enGUIItemState.RunningMouseOver))
                        {
                            newState = enGUIItemState.RunningMouseOver;
                        }
                        else
                        {
                            newState = enGUIItemState.Running;
                        }
                    }
                    else
                    {
                        newState = (mouseOver && states.ContainsKey(enGUIItemState.EnabledMouseOver)) ? enGUIItemState.EnabledMouseOver : enGUIItemState.Enabled;
                    }
                    if (toolTip != null)
                        toolTip.Active = true;
                }
            }
            else
            {
                // In the disabled branch the tooltip stays active unless digitalin is set.
                if (toolTip != null)
                    toolTip.Active = !digitalin;
            }
            SetState(newState);
            // Reapplies the visibility last stored by SetVisible.
            this.Visible = visible;
        }

        /// <summary>
        /// Applies one registered look to the picture box and label and records it as current;
        /// unknown states leave everything untouched.
        /// </summary>
        protected virtual void SetState(enGUIItemState itemState)
        {
            if (states.ContainsKey(itemState))
            {
                currentGUIItemState = itemState;
                currentImage.Image = states[itemState].Image;
                currentText.Text = states[itemState].Text;
                currentText.ForeColor = states[itemState].TextColor;

                // Click permission follows the look, so a click event can fire only while an
                // enabled or running look is shown.
                enableMouseClick = states[itemState].EnableMouseClick;
            }
        }

        public enGUIItemState GetState()
        {
            return currentGUIItemState;
        }

        private delegate void DelegateSetVisible(bool visible);

        private bool visible = true;

        /// <summary>
        /// The flag is stored first so OnHandleCreated can apply it later. Without a handle, the
        /// control is created if this is the owning thread and it is not disposed; otherwise the
        /// call returns and the stored value takes effect once the handle exists.
        /// </summary>
        public void SetVisible(bool visible)
        {
            this.visible = visible;

            if (!IsHandleCreated)
            {
                if (!InvokeRequired && !IsDisposed)
                    CreateControl();
                else
                    return;
            }

            // Asynchronous hand-off, like SetState.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetVisible(SetVisible), visible);
                return;
            }

            this.Visible = this.visible;
        }

        public bool GetVisible()
        {
            return visible;
        }

        /// <summary>
        /// Applies the visibility recorded by SetVisible before the handle existed.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.Visible = visible;
        }

        /// <summary>
        /// Releases the tooltip and both child controls along with the panel when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                toolTip?.Dispose();
                currentText?.Dispose();
                currentImage?.Dispose();
            }

            base.Dispose(disposing);
        }



        /// <summary>
        /// Explicit interface members forward to the inherited Control properties.
        /// </summary>
        Size IPanelControlItem.Size 
        {
            get { return Size; }
            set { Size = value; }
        }

        int IPanelControlItem.Height
        {
            get { return Height; }
        }

        int IPanelControlItem.Width
        {
            get { return Width; }
        }

        Point IPanelControlItem.Location
        {
            get { return Location; }
            set { Location = value; }
        }

        Padding IPanelControlItem.Margin
        {
            get { return Margin; }
            set { Margin = value; }
        }
    }
}
