using System.Collections.ObjectModel;
using Torratra.Helpers;
using WpfComponents.UserControls.ServicePortal;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The service portal terminal: the device's last reply and the commands sent.
    /// </summary>
    public class ServicePortalViewModel : ViewModelBase, IServicePortal
    {
        private string _deviceResponseString;
        private ServiceViewModel _serviceVm;

        public ServicePortalViewModel(SpectrometerViewModel spectrometerVm)
        {
            LastCommands = new ObservableCollection<string>();
            DeviceResponseString = string.Empty;
            spectrometerVm.ServicePortalInterface = this;
        }

        public ObservableCollection<string> LastCommands { get; set; }

        public string DeviceResponseString
        {
            get { return _deviceResponseString; }
            set
            {
                _deviceResponseString = value;
                OnPropertyChanged(nameof(DeviceResponseString));
            }
        }

        /// <summary>
        /// The service commands shown beside the terminal, built each time the service portal
        /// opens.
        /// </summary>
        public ServiceViewModel ServiceVm
        {
            get { return _serviceVm; }
            set
            {
                _serviceVm = value;
                OnPropertyChanged(nameof(ServiceVm));
            }
        }

        public int LastCommandIndex { get; set; }

        public int SaveIndex { get; set; }

        /// <summary>
        /// Shows the device's reply to the command just sent.
        /// </summary>
        public void TerminalSendSuccessful(string response)
        {
            DeviceResponseString = response;
        }
    }
}
