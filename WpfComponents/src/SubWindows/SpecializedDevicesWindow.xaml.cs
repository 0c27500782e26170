/*
 * Code-behind for a Metro window whose constructor only loads its XAML layout.
 */
using System.Windows;

#nullable enable
namespace WpfComponents.SubWindows;

/// <summary>
///     Interaction logic for SpecializedDevicesWindow.xaml
/// </summary>
public partial class SpecializedDevicesWindow : MahApps.Metro.Controls.MetroWindow
{
    public SpecializedDevicesWindow()
    {
        InitializeComponent();
    }
}
