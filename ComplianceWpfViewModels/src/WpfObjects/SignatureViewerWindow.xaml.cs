/*
 * Shows the given signatures in a grid, in a window owned by the main window, with a
 * SignatureViewerViewModel as its data context.
 */
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;
using ComplianceWpf.ViewModels;
using Torratra.DataTypes;

namespace ComplianceWpf.WpfObjects
{
    /// <summary>
    /// Interaction logic for SignatureViewerWindow.xaml: lists the given signatures.
    /// </summary>
    public partial class SignatureViewerWindow : MetroWindow
    {
        public SignatureViewerWindow(IEnumerable<SignatureAdapter> signatures)
        {
            InitializeComponent();
            // An owned window stays above the main window and closes with it.
            Owner = Application.Current.MainWindow;
            DataContext = new SignatureViewerViewModel(this);
            // The grid exists only after InitializeComponent, so it is filled here.
            SignatureViewerWindow_Grid.DataSource = signatures;
        }
    }
}
