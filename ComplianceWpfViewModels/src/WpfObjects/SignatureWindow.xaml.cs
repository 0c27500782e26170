using System.Windows;
using MahApps.Metro.Controls;
using ComplianceWpf.ViewModels;
using Torratra.DataTypes;

namespace ComplianceWpf.WpfObjects
{
    /// <summary>
    /// Interaction logic for SignatureWindow.xaml: asks for the credentials, reason and comment of
    /// a signature at the given level, or of withdrawing the signatures (level None).
    /// </summary>
    public partial class SignatureWindow : MetroWindow
    {
        public SignatureWindow(int level)
        {
            InitializeComponent();
            Title = level == ESignatureLevel.None ? "Withdraw Signatures" : "Signature Level " + level;
            DataContext = new SignatureViewModel();
        }

        /// <summary>
        /// Shows the window until it closes; true when the user chose OK.
        /// </summary>
        public bool ShowSignatureWindow()
        {
            return ShowDialog() == true;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
