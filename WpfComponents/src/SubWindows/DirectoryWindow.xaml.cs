/*
 * Code-behind for a Metro window that only loads its XAML layout.
 */
using System.Windows;

#nullable enable
namespace WpfComponents.SubWindows;

public partial class DirectoryWindow : MahApps.Metro.Controls.MetroWindow
{
    public DirectoryWindow()
    {
        InitializeComponent();
    }
}
