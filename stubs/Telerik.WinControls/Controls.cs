// Stand-in for Telerik UI for WinForms (Telerik.WinControls.UI), which is not served: the simple
// controls the configuration app (011) uses, each on the plain WinForms control closest to it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Maps each Telerik control onto its closest WinForms base control and adds the Telerik
    /// members that designer code sets. The toggle, radio and drop-down classes add their own
    /// change events and selection rules, and RadSplitContainer lays out its children itself.
    /// </summary>
    public class RadForm : Form, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        /// <summary>
        /// The theme name is stored but never applied, so controls draw as their plain WinForms
        /// base, whereas Telerik styles a control by its named theme.
        /// </summary>
        public string ThemeName { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadLabel : Label, ISupportInitialize
    {
        public RadLabel()
        {
            AutoSize = true;
        }

        public RootRadElement RootElement { get; } = new RootRadElement();

        public ContentAlignment TextAlignment
        {
            get { return TextAlign; }
            set { TextAlign = value; }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadButton : Button, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public string ThemeName { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// A button that stays pressed. A click first raises ToggleStateChanging, whose handler can
    /// cancel the change.
    /// </summary>
    public class RadToggleButton : CheckBox, ISupportInitialize
    {
        public RadToggleButton()
        {
            Appearance = Appearance.Button;
            AutoCheck = false;
            TextAlign = ContentAlignment.MiddleCenter;
        }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public event StateChangingEventHandler ToggleStateChanging;

        protected override void OnClick(EventArgs e)
        {
            StateChangingEventArgs args = new StateChangingEventArgs(Checked ? ToggleState.On : ToggleState.Off, Checked ? ToggleState.Off : ToggleState.On);
            if (ToggleStateChanging != null)
                ToggleStateChanging(this, args);
            if (!args.Cancel)
                Checked = !Checked;
            base.OnClick(e);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// Checking one radio button unchecks the others of its container first, so their
    /// ToggleStateChanged comes before the checked one's.
    /// </summary>
    public class RadRadioButton : RadioButton, ISupportInitialize
    {
        public RadRadioButton()
        {
            AutoCheck = false;
        }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public event StateChangedEventHandler ToggleStateChanged;

        public bool IsChecked
        {
            get { return Checked; }
            set
            {
                if (value == Checked)
                    return;
                if (value && Parent != null)
                {
                    foreach (Control c in Parent.Controls)
                    {
                        RadRadioButton other = c as RadRadioButton;
                        if (other != null && other != this)
                            other.IsChecked = false;
                    }
                }
                Checked = value;
                if (ToggleStateChanged != null)
                    ToggleStateChanged(this, new StateChangedEventArgs(value ? ToggleState.On : ToggleState.Off));
            }
        }

        /// <summary>
        /// Mono's RadioButton turns a button without AutoCheck over on a click; here a click
        /// only checks it.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            IsChecked = true;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadTextBox : TextBox, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public string ThemeName { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadTextBoxControl : TextBox, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// A panel that shows its Text in the middle.
    /// </summary>
    public class RadPanel : Panel, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public string ThemeName { get; set; }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            FillLayout.Follow(this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// A progress bar that runs a marquee between StartWaiting and StopWaiting.
    /// </summary>
    public class RadWaitingBar : ProgressBar, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        /// <summary>
        /// WaitingStyle is stored but never read: StartWaiting shows a marquee whatever the style,
        /// unlike Telerik, which animates by the chosen style.
        /// </summary>
        public WaitingBarStyles WaitingStyle { get; set; }

        public void StartWaiting()
        {
            Style = ProgressBarStyle.Marquee;
        }

        public void StopWaiting()
        {
            Style = ProgressBarStyle.Blocks;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadListDataItem
    {
        public string Text { get; set; }
        public bool TextWrap { get; set; }
        public bool Enabled { get; set; } = true;

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// An editable drop-down list. Nothing is selected (-1) until an index is set or an item is
    /// chosen; a disabled item cannot be chosen by the user.
    /// </summary>
    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        private bool settingIndex;
        private int lastIndex = -1;

        public RootRadElement RootElement { get; } = new RootRadElement();
        public string ThemeName { get; set; }
        /// <summary>
        /// NullText is stored but never drawn, whereas Telerik shows it in the box while no item is
        /// selected.
        /// </summary>
        public string NullText { get; set; }

        public new event PositionChangedEventHandler SelectedIndexChanged;
        public event CancelEventHandler PopupOpening;

        public override int SelectedIndex
        {
            get { return base.SelectedIndex; }
            set
            {
                settingIndex = true;
                try { base.SelectedIndex = value; }
                finally { settingIndex = false; }
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            RadListDataItem item = SelectedItem as RadListDataItem;
            if (!settingIndex && item != null && !item.Enabled)
            {
                SelectedIndex = lastIndex;
                return;
            }
            lastIndex = SelectedIndex;
            base.OnSelectedIndexChanged(e);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new PositionChangedEventArgs(SelectedIndex));
        }

        protected override void OnDropDown(EventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            if (PopupOpening != null)
                PopupOpening(this, args);
            base.OnDropDown(e);
            if (args.Cancel)
                DroppedDown = false;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// A menu bar docked at the top of its container.
    /// </summary>
    public class RadMenu : MenuStrip, ISupportInitialize
    {
        public class RadMenuRootElement
        {
        }

        public RootRadElement RootElement { get; } = new RootRadElement();

        /// <summary>
        /// As high as its highest item, whatever height the designer gave.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            int height = 0;
            foreach (ToolStripItem item in Items)
                height = Math.Max(height, item.GetPreferredSize(Size.Empty).Height + item.Margin.Vertical);
            return new Size(proposedSize.Width, height + Padding.Vertical);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RadMenuButtonItem : RadItem
    {
        private ElementVisibility visibility;

        public RootRadElement ButtonElement { get; } = new RootRadElement();
        public RadAutoSizeMode AutoSizeMode { get; set; }

        public new ContentAlignment Alignment
        {
            get { return TextAlign; }
            set { TextAlign = value; }
        }

        public ContentAlignment ImageAlignment
        {
            get { return ImageAlign; }
            set { ImageAlign = value; }
        }

        public ElementVisibility Visibility
        {
            get { return visibility; }
            // Hidden and Collapsed both only set Visible to false here, whereas in Telerik a
            // Hidden element keeps its space and only a Collapsed one gives it up.
            set { visibility = value; Visible = value == ElementVisibility.Visible; }
        }
    }

    public class SplitPanelSizeInfo
    {
        public SizeF AutoSizeScale { get; set; }
        public Size SplitterCorrection { get; set; }
    }

    public class SplitPanel : Panel, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public SplitPanelSizeInfo SizeInfo { get; } = new SplitPanelSizeInfo();
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// Lays its split panels out one after another (Horizontal: stacked top to bottom), each
    /// taking an equal share of the room changed by its SizeInfo.AutoSizeScale.
    /// </summary>
    public class RadSplitContainer : Panel, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public Orientation Orientation { get; set; } = Orientation.Vertical;
        public int SplitterWidth { get; set; } = 4;

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int n = Controls.Count;
            if (n == 0)
                return;
            bool stacked = Orientation == Orientation.Horizontal;
            int total = stacked ? ClientSize.Height : ClientSize.Width;
            int room = total - SplitterWidth * (n - 1);
            int pos = 0;
            for (int i = 0; i < n; i++)
            {
                Control c = Controls[i];
                SplitPanel sp = c as SplitPanel;
                float scale = sp == null ? 0 : (stacked ? sp.SizeInfo.AutoSizeScale.Height : sp.SizeInfo.AutoSizeScale.Width);
                // The SplitterWidth gaps between panels are left empty and cannot be dragged,
                // unlike Telerik splitters, which the user drags to resize;
                // SizeInfo.SplitterCorrection is never read.
                int length = i == n - 1 ? total - pos : (int)(room * (1f / n + scale));
                if (stacked)
                    c.SetBounds(0, pos, ClientSize.Width, Math.Max(0, length));
                else
                    c.SetBounds(pos, 0, Math.Max(0, length), ClientSize.Height);
                pos += length + SplitterWidth;
            }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
