/*
 * Supplies the connection window with the list of ports to pick from and a command that re-reads
 * that list. ComList is rebuilt on every read, so refreshing the ComboBox binding is what picks up
 * a newly plugged device. The view must assign ComListComboBox before the command can do anything.
 */
namespace Torratra.ViewModels
{
    #region NAMESPACE

    using Torratra.Helpers;
    using Torratra.Instruments.Devices;
    using System.Collections.Generic;
    using System.Windows.Controls;

    #endregion NAMESPACE

    public class ConnectionWindowViewModel
    {
        #region CONSTRUCTOR

        public ConnectionWindowViewModel()
        {
            RefreshComListCommand = new RelayCommand<object>(RefreshComList);
        }

        #endregion CONSTRUCTOR

        #region COMMANDS

        /// <summary>
        ///     Refreshes com list after a usb device is plugged in.
        /// </summary>
        public void RefreshComList(object param)
        {
            // Without a ComboBox assigned by the view, the refresh does nothing.
            if (ComListComboBox == null) return;
            // UpdateTarget makes the binding read ComList again, which rebuilds the list; the
            // first entry is then selected, which is the demo device when no port was found.
            var bindingExpression = ComListComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            if (bindingExpression != null) bindingExpression.UpdateTarget();
            ComListComboBox.SelectedIndex = 0;
        }

        #endregion COMMANDS

        #region CONNECTION PROPERTIES

        /// <summary>
        ///     Property for ComboBox in connection window control: the valid ports, then the demo
        ///     device.
        /// </summary>
        public List<string> ComList
        {
            get
            {
                List<string> comList;
                // The list is queried fresh on each get and the demo port is appended last, so two
                // valid ports give three entries with the demo device at index 2.
                VComSelector.GetValidComList(out comList);
                comList.Add(Spectrometer.DemoPort);
                return comList;
            }
        }

        #endregion CONNECTION PROPERTIES

        #region COMMAND BINDINGS

        public RelayCommand<object> RefreshComListCommand { get; set; }

        #endregion COMMAND BINDINGS

        #region CONNECTION PROPERTIES

        public ComboBox ComListComboBox { get; set; }

        #endregion CONNECTION PROPERTIES
    }
}
