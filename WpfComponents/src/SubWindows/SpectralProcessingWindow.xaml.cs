/*
 * Code-behind for the spectral-processing Metro window. Its constructor only loads the XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using Torratra.Helpers;

#nullable enable
namespace WpfComponents.SubWindows;

/// <summary>
///     Interaction logic for SpectralProcessingWindow.xaml
/// </summary>
public partial class SpectralProcessingWindow : MahApps.Metro.Controls.MetroWindow
{
    public SpectralProcessingWindow()
    {
        InitializeComponent();
    }
}
