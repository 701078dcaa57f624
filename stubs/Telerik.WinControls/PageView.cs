// Stand-in for Telerik UI for WinForms (RadPageView), which is not served: a strip of page
// buttons (at the top, or on the left in Backstage mode) and the selected page filling the rest.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Builds the page view on a Panel. Each page, whether it comes through Pages.Add or is added
    /// as a child control, gets a flat button in a FlowLayoutPanel strip. Selecting a page shows
    /// it, hides the others and highlights its button.
    /// </summary>
    public enum PageViewMode { Strip, Stack, Outlook, ExplorerBar, Backstage }

    public class RadPageViewPage : Panel
    {
        private Image image;
        internal Button StripButton;

        public Image Image
        {
            get { return image; }
            set { image = value; if (StripButton != null) StripButton.Image = value; }
        }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; if (StripButton != null) StripButton.Text = value; }
        }
    }

    public class RadPageViewPageCollection : IEnumerable<RadPageViewPage>
    {
        private readonly RadPageView owner;
        internal readonly List<RadPageViewPage> List = new List<RadPageViewPage>();

        internal RadPageViewPageCollection(RadPageView owner)
        {
            this.owner = owner;
        }

        public int Count { get { return List.Count; } }

        public RadPageViewPage this[int index] { get { return List[index]; } }

        public void Add(RadPageViewPage page)
        {
            if (List.Contains(page))
                return;
            List.Add(page);
            owner.AddPage(page);
        }

        public void Clear()
        {
            foreach (RadPageViewPage page in List.ToArray())
                owner.RemovePage(page);
            List.Clear();
            owner.SelectedPage = null;
        }

        public IEnumerator<RadPageViewPage> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }
    }

    public class RadPageView : Panel, ISupportInitialize
    {
        private readonly FlowLayoutPanel strip = new FlowLayoutPanel();
        private PageViewMode viewMode;
        private RadPageViewPage selectedPage;

        public RadPageView()
        {
            Pages = new RadPageViewPageCollection(this);
            strip.AutoSize = true;
            strip.WrapContents = false;
            strip.Dock = DockStyle.Top;
            Controls.Add(strip);
        }

        public RootRadElement RootElement { get; } = new RootRadElement();
        /// <summary>
        /// ThemeName is only stored here, while Telerik applies the named theme.
        /// </summary>
        public string ThemeName { get; set; }
        public RadPageViewPageCollection Pages { get; private set; }

        public PageViewMode ViewMode
        {
            get { return viewMode; }
            set
            {
                viewMode = value;
                bool left = value == PageViewMode.Backstage;
                strip.Dock = left ? DockStyle.Left : DockStyle.Top;
                strip.FlowDirection = left ? FlowDirection.TopDown : FlowDirection.LeftToRight;
                strip.AutoSize = !left;
                strip.Width = 200;
            }
        }

        public RadPageViewPage SelectedPage
        {
            get { return selectedPage; }
            set
            {
                selectedPage = value;
                foreach (RadPageViewPage page in Pages)
                {
                    page.Visible = page == value;
                    page.StripButton.BackColor = page == value ? SystemColors.Highlight : SystemColors.Control;
                    page.StripButton.ForeColor = page == value ? SystemColors.HighlightText : SystemColors.ControlText;
                }
            }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            FillLayout.Follow(this);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            RadPageViewPage page = e.Control as RadPageViewPage;
            if (page != null)
                Pages.Add(page);
        }

        internal void AddPage(RadPageViewPage page)
        {
            Button b = new Button();
            b.Text = page.Text;
            b.Image = page.Image;
            b.TextImageRelation = TextImageRelation.ImageBeforeText;
            b.FlatStyle = FlatStyle.Flat;
            b.AutoSize = true;
            if (viewMode == PageViewMode.Backstage)
            {
                b.AutoSize = false;
                b.Size = new Size(strip.Width - 6, 32);
                b.TextAlign = ContentAlignment.MiddleLeft;
                b.ImageAlign = ContentAlignment.MiddleLeft;
            }
            b.Click += (s, a) => SelectedPage = page;
            page.StripButton = b;
            strip.Controls.Add(b);
            page.Dock = DockStyle.Fill;
            if (page.Parent != this)
                Controls.Add(page);
            // The strip docks before the pages, which fill what is left.
            Controls.SetChildIndex(page, 0);
            if (selectedPage == null)
                SelectedPage = page;
            else
                page.Visible = false;
        }

        internal void RemovePage(RadPageViewPage page)
        {
            strip.Controls.Remove(page.StripButton);
            page.StripButton = null;
            Controls.Remove(page);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
