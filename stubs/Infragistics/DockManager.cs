// Stands in for the dock manager and the numeric editor of the Infragistics WPF controls (not
// served here): the panes are laid out one above the other in the order given, the content panes
// of a split pane side by side; panes cannot be moved, so there is no options menu to open.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DockManager", "Infragistics.Windows.DockManager")]
[assembly: XmlnsDefinition("http://infragistics.com/Editors", "Infragistics.Windows.Editors")]

namespace Infragistics.Windows.DockManager
{
    /// <summary>Where a pane starts out.</summary>
    public enum InitialPaneLocation { DockedLeft, DockedTop, DockedRight, DockedBottom, DockableFloating, FloatingOnly }

    /// <summary>
    /// Holds the split panes.
    /// </summary>
    public class XamDockManager : UniformGrid
    {
        /// <summary>Where a pane starts out (kept; panes are placed in the order given).</summary>
        public static readonly DependencyProperty InitialLocationProperty = DependencyProperty.RegisterAttached(
            "InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager), new PropertyMetadata(InitialPaneLocation.DockedLeft));

        /// <summary>
        /// Creates an empty dock manager.
        /// </summary>
        public XamDockManager()
        {
            Columns = 1;
            Panes.CollectionChanged += (s, e) =>
            {
                Children.Clear();
                foreach (SplitPane pane in Panes)
                {
                    Children.Add(pane);
                }
            };
        }

        /// <summary>The panes.</summary>
        public ObservableCollection<SplitPane> Panes { get; } = new ObservableCollection<SplitPane>();

        public static InitialPaneLocation GetInitialLocation(DependencyObject element)
        {
            return (InitialPaneLocation)element.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject element, InitialPaneLocation value)
        {
            element.SetValue(InitialLocationProperty, value);
        }
    }

    /// <summary>
    /// Content panes side by side; the last one takes the remaining width.
    /// </summary>
    public class SplitPane : DockPanel
    {
    }

    /// <summary>
    /// A pane holding any content.
    /// </summary>
    public class ContentPane : ContentControl
    {
        /// <summary>Raised before the pane's options menu opens.</summary>
        public event EventHandler<Events.PaneOptionsMenuOpeningEventArgs> OptionsMenuOpening;
    }
}

namespace Infragistics.Windows.DockManager.Events
{
    /// <summary>
    /// Data of <see cref="ContentPane.OptionsMenuOpening"/>.
    /// </summary>
    public class PaneOptionsMenuOpeningEventArgs : EventArgs
    {
        /// <summary>The menu's items.</summary>
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
    }
}

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// A box for a number.
    /// </summary>
    public class XamNumericEditor : TextBox
    {
    }
}
