// Stands in for MetroWindow of the MahApps.Metro library (not served here): a plain WPF window
// with the two title-bar switches the program sets.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// The program's window base class.
    /// </summary>
    public class MetroWindow : Window
    {
        /// <summary>
        /// Whether the title bar's close button may be used (the program only ever sets it true;
        /// this window's close button always works).
        /// </summary>
        public bool IsCloseButtonEnabled { get; set; } = true;

        /// <summary>
        /// Whether the window may be minimized; when false a minimize is undone.
        /// </summary>
        public bool IsMinButtonEnabled { get; set; } = true;

        /// <inheritdoc />
        protected override void OnStateChanged(System.EventArgs e)
        {
            if (!IsMinButtonEnabled && WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            base.OnStateChanged(e);
        }
    }
}
