/*
 * Builds the text decorators a software-information view binds to: fixed captions plus the
 * connected device's model, serial number, library version and firmware versions. The constructor
 * calls InitUi once. InitUi creates every decorator, copies in the values from its arguments, then
 * hides or renames rows based on the library version and on the spectrometer type derived from the
 * model string. Each property setter raises PropertyChanged with its own name, so bindings refresh
 * when a whole decorator is replaced.
 */
using System.Windows;
using Torratra.DataTypes;
using Torratra.Helpers;
using WpfComponents.BaseWpfControls;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.WpfStrings;

namespace WpfComponents.UserControls.SoftwareInfo
{
    public class SoftwareViewModel : ViewModelBase
    {
        /// <summary>
        /// firmwareInfo must not be null, because InitUi reads its version fields directly.
        /// </summary>
        public SoftwareViewModel(VersionData firmwareInfo, string model, string serial, string stjLibraryVersion)
        {
            InitUi(firmwareInfo, model, serial, stjLibraryVersion);
        }

        #region Properties
        /// <summary>
        /// Every property below follows one pattern: the setter stores the decorator and raises
        /// PropertyChanged with a string that must match the property name exactly, or bound
        /// elements will not refresh.
        /// </summary>
        WpfTextDecorator _connectedDeviceLabel;
        public WpfTextDecorator ConnectedDeviceLabel
        {
            get { return _connectedDeviceLabel; }
            set
            {
                _connectedDeviceLabel = value;
                OnPropertyChanged("ConnectedDeviceLabel");
            }
        }
        
        WpfTextDecorator _deviceModelLabel;
        public WpfTextDecorator DeviceModelLabel
        {
            get { return _deviceModelLabel; }
            set
            {
                _deviceModelLabel = value;
                OnPropertyChanged("DeviceModelLabel");
            }
        }

        /// <summary>
        /// Collapsed together with its caption when the library version passed in is "0".
        /// </summary>
        WpfTextDecorator _libraryVersion;
        public WpfTextDecorator LibraryVersion
        {
            get { return _libraryVersion; }
            set
            {
                _libraryVersion = value;
                OnPropertyChanged("LibraryVersion");
            }
        }
        
        WpfTextDecorator _libraryVersionLabel;
        public WpfTextDecorator LibraryVersionLabel
        {
            get { return _libraryVersionLabel; }
            set
            {
                _libraryVersionLabel = value;
                OnPropertyChanged("LibraryVersionLabel");
            }
        }

        WpfTextDecorator _kernelVersionLabel;
        public WpfTextDecorator KernelVersionLabel
        {
            get
            {
                return _kernelVersionLabel;
            }
            set
            {
                _kernelVersionLabel = value;
                OnPropertyChanged("KernelVersionLabel");
            }
        }
        
        /// <summary>
        /// Receives its text only in InitUi's switch, chosen by spectrometer type; for types
        /// outside the switch it stays without text.
        /// </summary>
        WpfTextDecorator _mqxFoxCreekVersionLabel;
        public WpfTextDecorator MqxFoxCreekVersionLabel
        {                                          
            get
            {
                return _mqxFoxCreekVersionLabel;
            }
            set
            {
                _mqxFoxCreekVersionLabel = value;
                OnPropertyChanged("MqxFoxCreekVersionLabel");
            }
        }
        
        WpfTextDecorator _vcommNorthForkLabel;
        public WpfTextDecorator VcommNorthForkLabel
        {
            get
            {
                return _vcommNorthForkLabel;
            }
            set
            {
                _vcommNorthForkLabel = value;
                OnPropertyChanged("VcommNorthForkLabel");
            }
        }
  
        
        /// <summary>
        /// Hidden for the Mx types; for the other listed types it is shown only when the firmware
        /// reports a WagonHound version.
        /// </summary>
        WpfTextDecorator _wagonHoundVersionLabel;
        public WpfTextDecorator WagonHoundVersionLabel
        {
            get
            {
                return _wagonHoundVersionLabel;
            }
            set
            {
                _wagonHoundVersionLabel = value;
                OnPropertyChanged("WagonHoundVersionLabel");
            }
        }

        WpfTextDecorator _model;
        public WpfTextDecorator Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }

        WpfTextDecorator _serialNumber;
        public WpfTextDecorator SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        WpfTextDecorator _kernelVersion;
        public WpfTextDecorator KernelVersion
        {
            get
            {
                return _kernelVersion;
            }
            set
            {
                _kernelVersion = value;
                OnPropertyChanged("KernelVersion");
            }
        }
        
        WpfTextDecorator _mqxVersion;
        public WpfTextDecorator MqxVersion
        {
            get
            {
                return _mqxVersion;
            }
            set
            {
                _mqxVersion = value;
                OnPropertyChanged("MqxVersion");
            }
        }
        
        WpfTextDecorator _vcommVersion;
        public WpfTextDecorator VcommVersion
        {
            get
            {
                return _vcommVersion;
            }
            set
            {
                _vcommVersion = value;
                OnPropertyChanged("VcommVersion");
            }
        }
        
        /// <summary>
        /// Holds the WagonHound firmware version; InitUi's switch reads its Text to decide whether
        /// this row is shown.
        /// </summary>
        WpfTextDecorator _wagonHound;
        public WpfTextDecorator WagonHound
        {
            get
            {
                return _wagonHound;
            }
            set
            {
                _wagonHound = value;
                OnPropertyChanged("WagonHound");
            }
        }
        #endregion

        /// <summary>
        /// Order matters here: every decorator is created before any Text or Visibility is set, and
        /// WagonHound.Text is filled before the switch reads it.
        /// </summary>
        private void InitUi(VersionData firmwareInfo, string model, string serial, string stjLibraryVersion)
        {
            // Captions get normal weight and fixed strings; the three firmware captions get their
            // text only in the switch below.
            ConnectedDeviceLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal,
                Text = WpfInformationStrings.ConnectedDevice
            };
            DeviceModelLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal,
                Text = WpfInformationStrings.DeviceModel
            };
            LibraryVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal,
                Text = WpfInformationStrings.LibraryVersion
            };
            KernelVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal,
                Text = WpfInformationStrings.KernelVersion
            };
            MqxFoxCreekVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal
            };
            VcommNorthForkLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal
            };
            WagonHoundVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.Normal
            };

            // Value decorators are created without an explicit font weight.
            Model = new WpfTextDecorator();
            SerialNumber = new WpfTextDecorator();
            MqxVersion = new WpfTextDecorator();
            VcommVersion = new WpfTextDecorator();
            WagonHound = new WpfTextDecorator();
            LibraryVersion = new WpfTextDecorator();
            KernelVersion = new WpfTextDecorator();

            // Firmware values are copied as they are, so a null or empty version yields an empty
            // row.
            MqxVersion.Text = firmwareInfo.MqxFoxCreekVersion;
            VcommVersion.Text = firmwareInfo.VcommNorthForkVersion;
            WagonHound.Text = firmwareInfo.WagonHoundVersion;

            Model.Text = model;
            SerialNumber.Text = serial;
            // For example, "0" gives empty text and collapses both the value and its caption,
            // while any other string, including an empty one or null, is shown as given.
            if (stjLibraryVersion == "0")
            {
                LibraryVersion.Text = string.Empty;
                LibraryVersion.Visibility = Visibility.Collapsed;
                LibraryVersionLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                LibraryVersion.Text = stjLibraryVersion;
            }
            KernelVersion.Text = firmwareInfo.KernelVersion;
            // The model string is mapped to a spectrometer type; types not listed leave the three
            // firmware captions without text and do not change WagonHound visibility.
            switch (model.GetSpectrometerType())
            {
                // Mx types name the firmware rows MQX and VCOMM and always hide the WagonHound
                // row, whatever version the firmware reports.
                case SpectrometerType.MxOrf60:
                case SpectrometerType.MxVis60:
                case SpectrometerType.MxIm60:
                    MqxFoxCreekVersionLabel.Text = WpfInformationStrings.MQXVersion;
                    VcommNorthForkLabel.Text = WpfInformationStrings.VCOMMVersion;
                    WagonHoundVersionLabel.Visibility = Visibility.Collapsed;
                    WagonHound.Visibility = Visibility.Collapsed;
                    break;
                // These types name the same two rows FoxCreek and NorthFork and may also show a
                // WagonHound row.
                case SpectrometerType.QtAscend:
                case SpectrometerType.QtVista:
                case SpectrometerType.IxvedexQt: // fox creek
                case SpectrometerType.IxvedexRx: // fox creek
                case SpectrometerType.SoliqtV: // fox creek
                    MqxFoxCreekVersionLabel.Text = WpfInformationStrings.FoxCreekVersion;
                    VcommNorthForkLabel.Text = WpfInformationStrings.NorthForkVersion;
                    WagonHoundVersionLabel.Text = WpfInformationStrings.WagonHoundVersion;

                    // For example, a null or empty WagonHound version collapses both the value and
                    // its caption, while any non-empty version makes both visible.
                    if (string.IsNullOrEmpty(WagonHound.Text))
                    {
                        WagonHound.Visibility = Visibility.Collapsed;
                        WagonHoundVersionLabel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        WagonHound.Visibility = Visibility.Visible;
                        WagonHoundVersionLabel.Visibility = Visibility.Visible;
                    }

                    break;
            }
        }
    }
}
