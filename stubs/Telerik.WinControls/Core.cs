// Stand-in for Telerik UI for WinForms (Telerik.WinControls), which is not served: only the types
// and members the configuration app (011) uses, built on plain WinForms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }

    public enum RadAutoSizeMode { WrapAroundChildren, FitToAvailableSize, Auto }

    /// <summary>
    /// The element tree behind a control. Here it only keeps the values the designer files set.
    /// </summary>
    public class RootRadElement
    {
        public string AccessibleDescription { get; set; }
        public string AccessibleName { get; set; }
        public Rectangle ControlBounds { get; set; }
        public bool StretchVertically { get; set; }
        public bool StretchHorizontally { get; set; }
        public Size MinSize { get; set; }
        public bool Enabled { get; set; } = true;
        public bool ApplyShapeToControl { get; set; }
    }

    internal static class FillLayout
    {
        /// <summary>
        /// Mono does not lay the Fill-docked children of an AutoSize form out again when the form
        /// is resized; a docked Telerik container follows its parent's size itself.
        /// </summary>
        internal static void Follow(Control control)
        {
            Control parent = control.Parent;
            if (parent == null)
                return;
            parent.Resize += (s, e) =>
            {
                if (control.Parent == parent && control.Dock == DockStyle.Fill && parent.AutoSize)
                    control.Bounds = parent.DisplayRectangle;
            };
        }
    }

    /// <summary>
    /// An item of a RadMenu.
    /// </summary>
    public class RadItem : ToolStripButton
    {
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On, Indeterminate }

    public enum WaitingBarStyles { Indeterminate, Throbber, Dash, FadingCells }
}

namespace Telerik.WinControls.Primitives
{
    internal class PrimitivesNamespace
    {
    }
}

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(int position)
        {
            Position = position;
        }

        public int Position { get; private set; }
    }

    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}

namespace Telerik.WinControls.UI
{
    using Telerik.WinControls.Enumerations;

    public class StateChangingEventArgs : CancelEventArgs
    {
        public StateChangingEventArgs(ToggleState oldValue, ToggleState newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public ToggleState OldValue { get; private set; }
        public ToggleState NewValue { get; private set; }
    }

    public delegate void StateChangingEventHandler(object sender, StateChangingEventArgs args);

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(ToggleState state)
        {
            ToggleState = state;
        }

        public ToggleState ToggleState { get; private set; }
    }

    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);
}
