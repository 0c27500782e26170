/*
 * Shows one content panel at a time inside the main area. Every call to ConfigureMainArea first
 * collapses all thirteen panels and then makes visible the one matching the given index. The
 * constructor collapses everything right after the XAML is loaded, so nothing shows until
 * ConfigureMainArea is called.
 */
#region using

using System.Windows;
using System.Windows.Controls;

#endregion

namespace WpfComponents.ApplicationWindows
{
    /// <summary>
    ///     Interaction logic for ComplianceMainArea.xaml
    /// </summary>
    public partial class ComplianceMainArea
    {
        /// <summary>
        /// InitializeComponent must run first because it creates the named panel elements that
        /// HideAll touches.
        /// </summary>
        public ComplianceMainArea()
        {
            InitializeComponent();
            HideAll();
        }

        /// <summary>
        /// Indexes map to panels in switch order, so 2 shows MainLibManagerContent and 11 shows
        /// MainLibSamplesContent. Any value outside 0 to 12, including a negative one, matches no
        /// case and leaves the whole area blank.
        /// </summary>
        public void ConfigureMainArea(int buttonIndex)
        {
            // Collapsing first keeps at most one panel visible; without it the previously shown
            // panel would stay on screen alongside the new one.
            HideAll();
            switch (buttonIndex)
            {
                case 0:
                    MainLoginContent.Visibility = Visibility.Visible;
                    break;
                case 1:
                    MainSamplesContent.Visibility = Visibility.Visible;
                    break;
                case 2:
                    MainLibManagerContent.Visibility = Visibility.Visible;
                    break;
                case 3:
                    MainLibViewerContent.Visibility = Visibility.Visible;
                    break;
                case 4:
                    MainTrainingSetManagerContent.Visibility = Visibility.Visible;
                    break;
                case 5:
                    MainTrainingSetViewerContent.Visibility = Visibility.Visible;
                    break;
                case 6:
                    MainOpManagerContent.Visibility = Visibility.Visible;
                    break;
                case 7:
                    MainOpViewerContent.Visibility = Visibility.Visible;
                    break;
                case 8:
                    MainServicePortalContent.Visibility = Visibility.Visible;
                    break;
                case 9:
                    MainSyncSummaryContent.Visibility = Visibility.Visible;
                    break;
                case 10:
                    MainAuditTrailContent.Visibility = Visibility.Visible;
                    break;
                case 11:
                    MainLibSamplesContent.Visibility = Visibility.Visible;
                    break;
                case 12:
                    MainTrainingSetSamplesContent.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Uses Collapsed rather than Hidden, so the unselected panels take no layout space. A
        /// panel added to the XAML has to be listed here as well as in the switch, or it can stay
        /// visible next to another one.
        /// </summary>
        private void HideAll()
        {
            MainLoginContent.Visibility = Visibility.Collapsed;
            MainSamplesContent.Visibility = Visibility.Collapsed;
            MainLibManagerContent.Visibility = Visibility.Collapsed;
            MainLibViewerContent.Visibility = Visibility.Collapsed;
            MainLibSamplesContent.Visibility = Visibility.Collapsed;
            MainTrainingSetManagerContent.Visibility = Visibility.Collapsed;
            MainTrainingSetViewerContent.Visibility = Visibility.Collapsed;
            MainTrainingSetSamplesContent.Visibility = Visibility.Collapsed;
            MainOpManagerContent.Visibility = Visibility.Collapsed;
            MainOpViewerContent.Visibility = Visibility.Collapsed;
            MainServicePortalContent.Visibility = Visibility.Collapsed;
            MainSyncSummaryContent.Visibility = Visibility.Collapsed;
            MainAuditTrailContent.Visibility = Visibility.Collapsed;
        }
    }
}
