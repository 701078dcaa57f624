// Stand-in for Telerik UI for WinForms (RadWizard), which is not served: a header with the page
// title, the selected page's content area, and Back / Next / Finish / Cancel buttons.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls.UI
{
    /// <summary>
    /// Lays out a Panel with a title header on top, the command buttons at the bottom and each
    /// page's ContentArea filling the middle. Next raises a cancelable Next event before it moves;
    /// Back moves without one. Setting SelectedPage shows one content area and resets the buttons.
    /// </summary>
    public class WizardPage
    {
        public Panel ContentArea { get; set; }
        /// <summary>
        /// Header and HeaderVisibility are only stored here, whereas Telerik's wizard shows a
        /// page's Header text in its top area.
        /// </summary>
        public string Header { get; set; }
        public ElementVisibility HeaderVisibility { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public ElementVisibility Visibility { get; set; }
    }

    public class WizardWelcomePage : WizardPage
    {
        public bool CustomizePageHeader { get; set; }
        public Image Icon { get; set; }
        public ElementVisibility TitleVisibility { get; set; }
    }

    public class WizardCompletionPage : WizardPage
    {
    }

    public class WizardPageCollection : IEnumerable<WizardPage>
    {
        internal readonly List<WizardPage> List = new List<WizardPage>();

        public int Count { get { return List.Count; } }

        public WizardPage this[int index] { get { return List[index]; } }

        public void AddRange(WizardPage[] pages)
        {
            List.AddRange(pages);
        }

        public IEnumerator<WizardPage> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return List.GetEnumerator(); }
    }

    public class WizardCancelEventArgs : CancelEventArgs
    {
    }

    public delegate void WizardCancelEventHandler(object sender, WizardCancelEventArgs e);

    public class SelectedPageChangedEventArgs : EventArgs
    {
        public SelectedPageChangedEventArgs(WizardPage previousPage, WizardPage selectedPage)
        {
            PreviousPage = previousPage;
            SelectedPage = selectedPage;
        }

        public WizardPage PreviousPage { get; private set; }
        public WizardPage SelectedPage { get; private set; }
    }

    public delegate void SelectedPageChangedEventHandler(object sender, SelectedPageChangedEventArgs e);

    public class RadWizard : Panel, ISupportInitialize
    {
        private readonly Panel header = new Panel();
        private readonly Label titleLabel = new Label();
        private readonly PictureBox headerIcon = new PictureBox();
        private readonly FlowLayoutPanel commands = new FlowLayoutPanel();
        private readonly Button backButton = new Button();
        private readonly Button finishButton = new Button();
        private readonly Button cancelButton = new Button();
        private WizardPage selectedPage;

        public RadWizard()
        {
            Pages = new WizardPageCollection();
            NextButton = new Button();

            titleLabel.Dock = DockStyle.Fill;
            titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            titleLabel.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);
            headerIcon.Dock = DockStyle.Right;
            headerIcon.SizeMode = PictureBoxSizeMode.Zoom;
            header.Dock = DockStyle.Top;
            header.Height = 56;
            header.Padding = new Padding(16, 0, 16, 0);
            header.Controls.Add(titleLabel);
            header.Controls.Add(headerIcon);

            commands.Dock = DockStyle.Bottom;
            commands.AutoSize = true;
            commands.FlowDirection = FlowDirection.RightToLeft;
            commands.Padding = new Padding(8);
            AddCommand(cancelButton, "Cancel", (s, e) => { if (Cancel != null) Cancel(this, EventArgs.Empty); });
            AddCommand(finishButton, "Finish", (s, e) => { if (Finish != null) Finish(this, EventArgs.Empty); });
            AddCommand(NextButton, "Next >", (s, e) => MoveNext());
            AddCommand(backButton, "< Back", (s, e) => Move(-1));

            Controls.Add(header);
            Controls.Add(commands);
        }

        public RootRadElement RootElement { get; } = new RootRadElement();
        public WizardPageCollection Pages { get; private set; }
        public WizardWelcomePage WelcomePage { get; set; }
        public WizardCompletionPage CompletionPage { get; set; }
        public Button NextButton { get; private set; }

        public Image PageHeaderIcon
        {
            get { return headerIcon.Image; }
            set { headerIcon.Image = value; }
        }

        public event WizardCancelEventHandler Next;
        public event EventHandler Finish;
        public event EventHandler Cancel;
        public event SelectedPageChangedEventHandler SelectedPageChanged;

        /// <summary>
        /// Showing a page enables Next; the SelectedPageChanged handlers may turn it off again.
        /// </summary>
        public WizardPage SelectedPage
        {
            get { return selectedPage; }
            set
            {
                WizardPage previous = selectedPage;
                selectedPage = value;
                foreach (WizardPage page in Pages)
                    if (page.ContentArea != null)
                        page.ContentArea.Visible = page == value;
                titleLabel.Text = value == null ? "" : value.Title;
                int index = Pages.List.IndexOf(value);
                backButton.Enabled = index > 0 && value != CompletionPage;
                NextButton.Visible = value != CompletionPage;
                NextButton.Enabled = true;
                finishButton.Visible = value == CompletionPage;
                if (SelectedPageChanged != null)
                    SelectedPageChanged(this, new SelectedPageChangedEventArgs(previous, value));
            }
        }

        private void AddCommand(Button button, string text, EventHandler click)
        {
            button.Text = text;
            button.AutoSize = true;
            button.MinimumSize = new Size(90, 0);
            button.Click += click;
            commands.Controls.Add(button);
        }

        private void MoveNext()
        {
            WizardCancelEventArgs args = new WizardCancelEventArgs();
            if (Next != null)
                Next(this, args);
            if (!args.Cancel)
                Move(1);
        }

        private void Move(int step)
        {
            int index = Pages.List.IndexOf(selectedPage) + step;
            if (index >= 0 && index < Pages.Count)
                SelectedPage = Pages[index];
        }

        /// <summary>
        /// The pages' content areas fill the room between the header and the buttons.
        /// </summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control != header && e.Control != commands)
            {
                e.Control.Dock = DockStyle.Fill;
                Controls.SetChildIndex(e.Control, 0);
            }
        }

        void ISupportInitialize.BeginInit() { }

        void ISupportInitialize.EndInit()
        {
            SelectedPage = WelcomePage ?? (Pages.Count > 0 ? Pages[0] : null);
        }
    }
}
