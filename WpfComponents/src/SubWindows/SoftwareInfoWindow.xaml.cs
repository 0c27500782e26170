/*
 * A Metro window that reports user activity and closes itself when an outside event fires. Key-up
 * and mouse-move handlers each raise Event, so subscribers see any such input as activity.
 * AutoLogoutListener subscribes the window to a source's Event, and the handler closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Torratra.Common;
using Torratra.Helpers;

#nullable enable
namespace WpfComponents.SubWindows;

/// <summary>
///     Interaction logic for SoftwareInfoWindow.xaml
/// </summary>
public partial class SoftwareInfoWindow : MetroWindow
{
    public EventSource Event;

    public SoftwareInfoWindow()
    {
        InitializeComponent();
        Event = new EventSource();
    }

    private void EventViewerWindow_OnKeyUp(object sender, KeyEventArgs e)
    {
        Event?.Raise();
    }

    private void EventViewerWindow_OnMouseMove(object sender, MouseEventArgs e)
    {
        Event?.Raise();
    }

    public void AutoLogoutListener(ThreadedEvent<EventArgs> source)
    {
        // The subscription is weak, so the source does not keep a closed window alive.
        WeakEventManager<ThreadedEvent<EventArgs>, EventArgs>.AddHandler(source, nameof(source.Event), AutoLogoutHandler);
    }

    private void AutoLogoutHandler(object sender, EventArgs e)
    {
        Close();
    }
}
