using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;

using System.Windows.Markup;
using Microsoft.Win32;



namespace WpfComponents.UserControls.OperatingProcedures
{
    /// <summary>
    /// Interaction logic for OperatingProcedureManagerUc.xaml
    /// </summary>
    public partial class OperatingProcedureManagerUc : UserControl
    {
        public OperatingProcedureManagerUc()
        {
            this.InitializeComponent();
            // Assigning Resources replaces this control's own dictionary with the application-wide
            // one. It runs after InitializeComponent has loaded the XAML.
            Resources = (ResourceDictionary)Application.Current.Resources;
            OPFieldLayout.Settings.RecordSelectorLocation = RecordSelectorLocation.Default;
        }

        /// <summary>
        /// Right-clicking a row selects it and makes it active, so the grid's context menu opens
        /// with that clicked record current.
        /// </summary>
        private void DataRecordPresenter_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var record = sender as DataRecordPresenter;
            if (record != null)
            {
                record.Record.IsSelected = true;
                record.Record.IsActive = true;
            }
        }

        /// <summary>
        /// A row's Sync box was clicked: the grid's command (its Tag) marks that procedure for
        /// sync with the value just set.
        /// </summary>
        private void DataRecordPresenter_SyncClick(object sender, RoutedEventArgs e)
        {
            var record = (sender as DataRecordPresenter)?.Record as DataRecord;
            var command = OperatingProcedureManagerUc_OpDataGrid.Tag as ICommand;
            if (record != null && command != null)
            {
                command.Execute(record.DataItem);
            }
        }

    }

}
