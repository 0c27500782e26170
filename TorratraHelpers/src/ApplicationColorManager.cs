using System.Windows;
using System.Windows.Media;

namespace Torratra.Helpers
{
    /// <summary>
    /// Sets the application-wide colour resources of a theme.
    /// </summary>
    public class ApplicationColorManager
    {
        /// <summary>
        /// Puts the Velvivel colours into the application resources (charts draw their series in
        /// "PrimaryButtonEnabled" when it is there).
        /// </summary>
        public void UpdateToVelvivelTheme()
        {
            Application.Current.Resources["PrimaryButtonEnabled"] = new SolidColorBrush(Color.FromRgb(0x1F, 0x5F, 0x8B));
        }
    }
}
