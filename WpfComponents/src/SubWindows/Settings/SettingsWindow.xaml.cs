/*
 * Code-behind for the settings Metro window. Its constructor only loads the XAML layout and adds
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Torratra.Helpers;

#nullable enable
namespace WpfComponents.SubWindows.Settings;

/// <summary>
///     Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : MetroWindow
{
    public SettingsWindow()
    {
        InitializeComponent();
    }
}
