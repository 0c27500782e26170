using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ComplianceWpf.Resources;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.Compliance.Resources;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.Helpers;
using WpfComponents.BaseWpfDecorators;
using WpfComponents.UserControls.Info;
using static Torratra.Common.GlobalParams;

namespace ComplianceWpf.ViewModels
{
    /// <summary>
    ///     Created On: 10/18/2019
    ///     Provide the UserControl and properties for the
    ///     SampleAcquisitionUc.
    /// </summary>
    public class SampleAcquisitionViewModel : ViewModelBase
    {
        
        /// <summary>
        ///     Constructor that requires a SampleAdapter to work with
        /// </summary>
        public SampleAcquisitionViewModel(SampleAdapter sampleAdapter)
        {
            // The adapter is stored before Init and Update run because Update reads it. Passing
            // null makes the constructor throw at the first non-null-conditional access in Update.
            _sampleAdapter = sampleAdapter;
            Init();
            Update();
        }

        #region Accessors

        

        #region normal labels and values

        /// <summary>
        ///     Label decorator for the reference header
        /// </summary>
        public WpfTextDecorator ReferenceLabelDecorator
        {
            get { return _referenceLabelDecorator; }
            set
            {
                _referenceLabelDecorator = value;
                OnPropertyChanged(nameof(ReferenceLabelDecorator));
            }
        }

        

        /// <summary>
        ///     UserControl containing headers and info in a grid format
        /// </summary>
        public UserControl UserControl
        {
            get => _userControl;
            set
            {
                _userControl = value;
                OnPropertyChanged(nameof(UserControl));
            }
        }

        #region op details

        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Acccessor for setting and updating the header for the operating procedure
        ///     name and version. 
        /// </summary>
        public WpfTextDecorator OperatingProcedureLabel
        {
            get => _operatingProcedureLabel;
            set
            {
                _operatingProcedureLabel = value;
                OnPropertyChanged(nameof(OperatingProcedureLabel));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for setting and updating the text block containing name of the
        ///     Operating Procedure that things are acquired with. 
        /// </summary>
        public WpfTextDecorator OperatingProcedureName
        {
            get => _operatingProcedureName;
            set
            {
                _operatingProcedureName = value;
                OnPropertyChanged(nameof(OperatingProcedureName));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for setting and updating the header for OperatingProcedureVersion text block.
        ///     This is the version of the operating procedure that was used to acquire things with. 
        /// </summary>
        public WpfTextDecorator OperatingProcedureVersionLabel
        {
            get => _operatingProcedureVersionLabel;
            set
            {
                _operatingProcedureVersionLabel = value;
                OnPropertyChanged(nameof(OperatingProcedureVersionLabel));
            }
        }


        /// <summary>
        ///     Accessor for setting and updating the text block containing the version of
        ///     the operating procedure for this sample.
        /// </summary>
        public WpfTextDecorator OperatingProcedureVersion
        {
            get => _operatingProcedureVersionNum;
            set
            {
                _operatingProcedureVersionNum = value;
                OnPropertyChanged(nameof(OperatingProcedureVersion));
            }
        }
        #endregion

        #region smart tip  

        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for the title of the Smart tip serial number.
        /// </summary>
        public WpfTextDecorator SmartSerialNumberLabel
        {
            get => _smartSerialNumberLabel;
            set
            {
                _smartSerialNumberLabel = value;
                OnPropertyChanged(nameof(SmartSerialNumberLabel));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for setting the smart tip serial number. 
        /// </summary>
        public WpfTextDecorator SmartSerialNumber
        {
            get => _smartSerialNumber;
            set
            {
                _smartSerialNumber = value;
                OnPropertyChanged(nameof(SmartSerialNumber));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for the title of the smart tip type label. 
        /// </summary>
        public WpfTextDecorator SmartTypeLabel
        {
            get => _smartTypeLabel;
            set
            {
                _smartTypeLabel = value;
                OnPropertyChanged(nameof(SmartTypeLabel));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for setting the smart tip type. 
        /// </summary>
        public WpfTextDecorator SmartType
        {
            get => _smartType;
            set
            {
                _smartType = value;
                OnPropertyChanged(nameof(SmartType));
            }
        }
        #endregion

        #region instrument

        /// <summary>
        ///     Accessor for setting and updating the header for the instrument section.
        /// </summary>
        public WpfTextDecorator InstrumentLabel
        {
            get => _instrumentLabel;
            set
            {
                _instrumentLabel = value;
                OnPropertyChanged(nameof(InstrumentLabel));
            }
        }


        /// <summary>
        ///     Accessor for setting and updating the header for the Model header.
        ///     Bound to Model
        /// </summary>
        public WpfTextDecorator ModelLabel
        {
            get => _modelLabel;
            set
            {
                _modelLabel = value;
                OnPropertyChanged(nameof(ModelLabel));
            }
        }


        /// <summary>
        ///     Accessor for setting and updating the Model textblock.
        /// </summary>
        public WpfTextDecorator Model
        {
            get => _model;
            set
            {
                _model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        ///     Accessor for the label for serial number.
        /// </summary>
        public WpfTextDecorator SerialNumberLabel
        {
            get => _serialNumberLabel;
            set
            {
                _serialNumberLabel = value;
                OnPropertyChanged(nameof(SerialNumberLabel));
            }
        }


        

        /// <summary>
        ///     Accessor for setting the serial number.
        /// </summary>
        public WpfTextDecorator SerialNumber
        {
            get => _serialNumber;
            set
            {
                _serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        ///     Accessor for the label for last calibration.
        /// </summary>
        public WpfTextDecorator LastCalibrationLabel
        {
            get => _lastCalibrationLabel;
            set
            {
                _lastCalibrationLabel = value;
                OnPropertyChanged(nameof(LastCalibrationLabel));
            }
        }


        

        /// <summary>
        ///     Accessor for setting the local date and time of the the last calibration.
        /// </summary>
        public WpfTextDecorator LastCalibration
        {
            get => _lastCalibration;
            set
            {
                _lastCalibration = value;
                OnPropertyChanged(nameof(LastCalibration));
            }
        }

        /// <summary>
        ///     Accessor for the header for FoxCreekVersionBox.
        /// </summary>
        public WpfTextDecorator FoxCreekVersionLabel
        {
            get => _foxCreekFirmwareVersionsLabel;
            set
            {
                _foxCreekFirmwareVersionsLabel = value;
                OnPropertyChanged(nameof(FoxCreekVersionLabel));
            }
        }

        /// <summary>
        ///     Accessor for setting the FoxCreekVersionBox.
        /// </summary>
        public WpfTextDecorator FoxCreekVersionBox
        {
            get => _foxCreekFirmwareVersion;
            set
            {
                _foxCreekFirmwareVersion = value;
                OnPropertyChanged(nameof(FoxCreekVersionBox));
            }
        }

        /// <summary>
        ///     Accessor for the header for KernelVersionBox.
        /// </summary>
        public WpfTextDecorator KernelVersionLabel
        {
            get => _kernelVersionLabel;
            set
            {
                _kernelVersionLabel = value;
                OnPropertyChanged(nameof(KernelVersionLabel));
            }
        }

        /// <summary>
        ///     Accessor for setting the KernelVersionBox.
        /// </summary>
        public WpfTextDecorator KernelVersionBox
        {
            get => _kernelVersionBox;
            set
            {
                _kernelVersionBox = value;
                OnPropertyChanged(nameof(KernelVersionBox));
            }
        }

        /// <summary>
        ///     Accessor for setting and getting the wagon Version textblock.
        /// </summary>
        public WpfTextDecorator WagonHoundVersionBox
        {
            get => _wagonHoundVersionBox;
            set
            {
                _wagonHoundVersionBox = value;
                OnPropertyChanged(nameof(WagonHoundVersionBox));
            }
        }

        /// <summary>
        ///     Accesor for the header for _wagonHoundVersionBox
        /// </summary>
        public WpfTextDecorator WagonHoundVersionLabel
        {
            get => _wagonHoundVersionsLabel;
            set
            {
                _wagonHoundVersionsLabel = value;
                OnPropertyChanged(nameof(WagonHoundVersionLabel));
            }
        }

        /// <summary>
        ///     Accessor for setting and getting the NorthFork Version textblock.
        /// </summary>
        public WpfTextDecorator NorthForkVersionBox
        {
            get => _northForkVersionBox;
            set
            {
                _northForkVersionBox = value;
                OnPropertyChanged(nameof(NorthForkVersionBox));
            }
        }


        /// <summary>
        ///     Accesor for northFork's Version Label
        /// </summary>
        public WpfTextDecorator NorthForkVersionLabel
        {
            get => _northForkVersionsLabel;
            set
            {
                _northForkVersionsLabel = value;
                OnPropertyChanged(nameof(NorthForkVersionLabel));
            }
        }

        /// <summary>
        ///     Accessor for the measurement parameters header
        /// </summary>
        public WpfTextDecorator MeasurementParametersLabel
        {
            get => _measurementParametersLabel;
            set
            {
                _measurementParametersLabel = value;
                OnPropertyChanged(nameof(MeasurementParametersLabel));
            }
        }


        /// <summary>
        ///     Accesor for laser power header
        /// </summary>
        public WpfTextDecorator LaserPowerLabel
        {
            get => _laserPowerLabel;
            set
            {
                _laserPowerLabel = value;
                OnPropertyChanged(nameof(LaserPowerLabel));
            }
        }


        /// <summary>
        ///     Accesor for laser power text block
        /// </summary>
        public WpfTextDecorator LaserPower
        {
            get => _laserPower;
            set
            {
                _laserPower = value;
                OnPropertyChanged(nameof(LaserPower));
            }
        }

        /// <summary>
        ///     Accesor for the header for integraiton time text block
        /// </summary>
        public WpfTextDecorator IntegrationTimeLabel
        {
            get => _integrationTimeLabel;
            set
            {
                _integrationTimeLabel = value;
                OnPropertyChanged(nameof(IntegrationTimeLabel));
            }
        }


        /// <summary>
        ///     Accesor for integration time
        /// </summary>
        public WpfTextDecorator IntegrationTime
        {
            get => _integrationTime;
            set
            {
                _integrationTime = value;
                OnPropertyChanged(nameof(IntegrationTime));
            }
        }

        /// <summary>
        ///     Accesor for the header for whether the measurement was calibrated
        /// </summary>
        public WpfTextDecorator CalibratedLabel
        {
            get => _calibratedLabel;
            set
            {
                _calibratedLabel = value;
                OnPropertyChanged(nameof(CalibratedLabel));
            }
        }


        /// <summary>
        ///     Accesor for the header for whether the measurement was referenced
        /// </summary>
        public WpfTextDecorator ReferencedLabel
        {
            get => _referencedLabel;
            set
            {
                _referencedLabel = value;
                OnPropertyChanged(nameof(ReferencedLabel));
            }
        }


        /// <summary>
        ///     Accesor for the header for whether the measurement was baselined
        /// </summary>
        public WpfTextDecorator BaselinedLabel
        {
            get => _baselinedLabel;
            set
            {
                _baselinedLabel = value;
                OnPropertyChanged(nameof(BaselinedLabel));
            }
        }

        /// <summary>
        ///     Accesor for whether the measurement is calibrated
        /// </summary>
        public WpfTextDecorator Calibrated
        {
            get => _calibrated;
            set
            {
                _calibrated = value;
                OnPropertyChanged(nameof(Calibrated));
            }
        }


        /// <summary>
        ///     Accesor for whether the measurement is referenced
        /// </summary>
        public WpfTextDecorator Referenced
        {
            get => _referenced;
            set
            {
                _referenced = value;
                OnPropertyChanged(nameof(Referenced));
            }
        }


        /// <summary>
        ///     Accesor for whether the measurement is baselined
        /// </summary>
        public WpfTextDecorator Baselined
        {
            get => _baselined;
            set
            {
                _baselined = value;
                OnPropertyChanged(nameof(Baselined));
            }
        }

        /// <summary>
        ///     Accessor for the header for the number of averages used
        /// </summary>
        public WpfTextDecorator AveragesLabel
        {
            get => _averagesLabel;
            set
            {
                _averagesLabel = value;
                OnPropertyChanged(nameof(AveragesLabel));
            }
        }


        /// <summary>
        ///     Accesor for the number of averages used
        /// </summary>
        public WpfTextDecorator Averages
        {
            get => _averages;
            set
            {
                _averages = value;
                OnPropertyChanged(nameof(Averages));
            }
        }

        /// <summary>
        ///     Accesor for the header for laser temperature
        /// </summary>
        public WpfTextDecorator LaserTemperatureLabel
        {
            get => _laserTemperatureLabel;
            set
            {
                _laserTemperatureLabel = value;
                OnPropertyChanged(nameof(LaserTemperatureLabel));
            }
        }


        /// <summary>
        ///     Accesor for the laser temperature
        /// </summary>
        public WpfTextDecorator LaserTemperature
        {
            get => _laserTemperature;
            set
            {
                _laserTemperature = value;
                OnPropertyChanged(nameof(LaserTemperature));
            }
        }

        /// <summary>
        ///     Accesor for the imager temperature
        /// </summary>
        public WpfTextDecorator ImagerTemperature
        {
            get => _imagerTemperature;
            set
            {
                _imagerTemperature = value;
                OnPropertyChanged(nameof(ImagerTemperature));
            }
        }


        /// <summary>
        ///     Accesor for the header for imager temperature
        /// </summary>
        public WpfTextDecorator ImagerTemperatureLabel
        {
            get => _imagerTemperatureLabel;
            set
            {
                _imagerTemperatureLabel = value;
                OnPropertyChanged(nameof(ImagerTemperatureLabel));
            }
        }


        /// <summary>
        ///     Accesor for the header for pcb Temperature
        /// </summary>
        public WpfTextDecorator PcbTemperatureLabel
        {
            get => _pcbTemperatureLabel;
            set
            {
                _pcbTemperatureLabel = value;
                OnPropertyChanged(nameof(PcbTemperatureLabel));
            }
        }


        /// <summary>
        ///     Accesor for the pcb Temperature
        /// </summary>
        public WpfTextDecorator PcbTemperature
        {
            get => _pcbTemperature;
            set
            {
                _pcbTemperature = value;
                OnPropertyChanged(nameof(PcbTemperature));
            }
        }
        #endregion
        #endregion

        #region converted for display back into textblock

        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for the Global string of "Instrument" to be properly translated and used as a
        ///     a header. 
        /// </summary>
        public string InstrumentText
        {
            get => _instrumentText;
            set
            {
                _instrumentText = value;
                OnPropertyChanged(nameof(InstrumentText));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for "Operating Procedure" translated string, used for header. 
        /// </summary>
        public string OpText
        {
            get => _opText;
            set
            {
                _opText = value;
                OnPropertyChanged(nameof(OpText));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor for translated string "Measurement Parameters"
        /// </summary>
        public string MeasurementParamText
        {
            get => _measurementParamText;
            set
            {
                _measurementParamText = value;
                OnPropertyChanged(nameof(MeasurementParamText));
            }
        }


        /// <summary>
        ///     Created On: 9/28/2019
        /// 
        ///     Accessor to set the text for the Smart Tip Label textblock.
        ///     This is a translated string.
        /// </summary>
        public string SmartTipText
        {
            get => _smartTipText;
            set
            {
                _smartTipText = value;
                OnPropertyChanged(nameof(SmartTipText));
            }
        }
        #endregion

        #endregion

        #region Rendering
        #region stored values

        /// <summary>
        ///     Reference to sample adapter
        /// </summary>
        private SampleAdapter _sampleAdapter;


        /// <summary>
        ///     User control holding header and elements
        /// </summary>
        private UserControl _userControl;


        /// <summary>
        ///     Holds the TextBlockDecorator for serial number
        /// </summary>
        private WpfTextDecorator _serialNumberLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for serial number
        /// </summary>
        private WpfTextDecorator _serialNumber;


        /// <summary>
        ///     Holds the TextBlockDecorator for last calibration
        /// </summary>
        private WpfTextDecorator _lastCalibrationLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for last calibration
        /// </summary>
        private WpfTextDecorator _lastCalibration;


        /// <summary>
        ///     Holds the TextBlockDecorator for WagonHound version
        /// </summary>
        private WpfTextDecorator _wagonHoundVersionBox;

        /// <summary>
        ///     Holds the TextBlockDecorator for Wagon version version header
        /// </summary>
        private WpfTextDecorator _wagonHoundVersionsLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for NorthFork version
        /// </summary>
        private WpfTextDecorator _northForkVersionBox;


        /// <summary>
        ///     Holds the TextBlockDecorator for NorthFork version header
        /// </summary>
        private WpfTextDecorator _northForkVersionsLabel;


        /// <summary>
        ///     Holds the foxcreek firmware versions
        /// </summary>
        private WpfTextDecorator _foxCreekFirmwareVersionsLabel;


        /// <summary>
        ///     Holds the foxcreek firmware versions textblock
        /// </summary>
        private WpfTextDecorator _foxCreekFirmwareVersion;


        /// <summary>
        ///     Created On: 8/26/2021
        /// 
        ///     Holds the header for the kernel version
        /// </summary>
        private WpfTextDecorator _kernelVersionLabel;


        /// <summary>
        ///     Created On: 8/26/2021
        /// 
        ///     Holds the kernel version textblock
        /// </summary>
        private WpfTextDecorator _kernelVersionBox;


        /// <summary>
        ///     Holds the TextBlockDecorator for operating procedure header
        /// </summary>
        private WpfTextDecorator _operatingProcedureLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for operating procedure name
        /// </summary>
        private WpfTextDecorator _operatingProcedureName;


        /// <summary>
        ///     Holds the TextBlockDecorator for version of the operating procedure
        ///     as it was at acquisition
        /// </summary>
        private WpfTextDecorator _operatingProcedureVersionLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for version number of the operating procedure
        ///     as it was at acquisition
        /// </summary>
        private WpfTextDecorator _operatingProcedureVersionNum;


        /// <summary>
        ///     Holds the TextBlockDecorator for the integration time
        /// </summary>
        private WpfTextDecorator _integrationTimeLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for the integrationtime
        /// </summary>
        private WpfTextDecorator _integrationTime;


        /// <summary>
        ///     Holds the TextBlockDecorator for the number of averages
        /// </summary>
        private WpfTextDecorator _averagesLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for the number of averages
        /// </summary>
        private WpfTextDecorator _averages;


        /// <summary>
        ///     Holds the TextBlockDecorator for the laser power header
        /// </summary>
        private WpfTextDecorator _laserPowerLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for the laser power
        /// </summary>
        private WpfTextDecorator _laserPower;


        /// <summary>
        ///     Holds the TextBlockDecorator for the Smart Tip Serial Number header
        /// </summary>
        private WpfTextDecorator _smartSerialNumberLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for the Smart Tip Serial Number
        /// </summary>
        private WpfTextDecorator _smartSerialNumber;


        /// <summary>
        ///     Holds the TextBlockDecorator for the Smart Tip Type header
        /// </summary>
        private WpfTextDecorator _smartTypeLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for the Smart Tip Type
        /// </summary>
        private WpfTextDecorator _smartType;


        /// <summary>
        ///     Holds translated string for "Instrument"
        /// </summary>
        private string _instrumentText;


        /// <summary>
        ///     Holds translated string for "Operating Procedure"
        /// </summary>
        private string _opText;


        /// <summary>
        ///     Holds translated string for "Measurement Parameters"
        /// </summary>
        private string _measurementParamText;


        /// <summary>
        ///     Holds translated string for "SmartTip"
        /// </summary>
        private string _smartTipText;


        /// <summary>
        ///     Holds value  for label for the Instrument
        /// </summary>
        private WpfTextDecorator _instrumentLabel;


        /// <summary>
        ///     Holds value  for label for the Model
        /// </summary>
        private WpfTextDecorator _modelLabel;


        /// <summary>
        ///     Holds the TextBlockDecorator for the Model
        /// </summary>
        private WpfTextDecorator _model;


        /// <summary>
        ///     Holds the TextBlockDecorator for the Measuremen parameters label
        /// </summary>
        private WpfTextDecorator _measurementParametersLabel;


        /// <summary>
        ///     Holds textdeocator for the calibrated lable
        /// </summary>
        private WpfTextDecorator _calibratedLabel;


        /// <summary>
        ///     Holds textdeocator for the Referenced lable
        /// </summary>
        private WpfTextDecorator _referencedLabel;


        /// <summary>
        ///     Holds textdeocator for the Baselined lable
        /// </summary>
        private WpfTextDecorator _baselinedLabel;


        /// <summary>
        ///     Holds textdeocator for the calibrated
        /// </summary>
        private WpfTextDecorator _calibrated;


        /// <summary>
        ///     Holds textdeocator for the Referenced
        /// </summary>
        private WpfTextDecorator _referenced;


        /// <summary>
        ///     Holds textdeocator for the Baselined
        /// </summary>
        private WpfTextDecorator _baselined;

        // references

        /// <summary>
        ///     Label decorator for the reference header
        /// </summary>
        private WpfTextDecorator _referenceLabelDecorator;


        // temperatures section

        /// <summary>
        ///     Holds the header TextBlock value  for the laser temperature
        /// </summary>
        private WpfTextDecorator _laserTemperatureLabel;


        /// <summary>
        ///     Holds the TextBlock value  for the laser temperature
        /// </summary>
        private WpfTextDecorator _laserTemperature;


        /// <summary>
        ///     Holds the TextBlock value  for imager temperature
        /// </summary>
        private WpfTextDecorator _imagerTemperature;


        /// <summary>
        ///     Holds the header TextBlock value  for imager temperature
        /// </summary>
        private WpfTextDecorator _imagerTemperatureLabel;


        /// <summary>
        ///     Holds the header TextBlock value  for pcb temperature
        /// </summary>
        private WpfTextDecorator _pcbTemperatureLabel;


        /// <summary>
        ///     Holds the TextBlock value  for pcb temperature
        /// </summary>
        private WpfTextDecorator _pcbTemperature;
        #endregion

        #endregion

        #region Functions

        /// <summary>
        ///     This function creates basic rendering for the Compliance Acquisition UserContorl.
        /// 
        ///     Create On: 9/28/2019
        /// </summary>
        private void Init()
        {
            // Init only creates the decorators and fixes their static text, style and edition
            // visibility. Per-sample text and the visibility that depends on emptiness are set by
            // Update, so Init must run first; otherwise the property reads in Update would be
            // null.
            ReferenceLabelDecorator = new WpfTextDecorator
            {
                Text = SampleInfoStrings.Reference,
                FontWeight = FontWeights.SemiBold
            };

            // The UserControl uses this view model as its DataContext, and it is created before
            // the decorators below are assigned. Those assignments still reach the bindings
            // because each property setter raises OnPropertyChanged.
            UserControl = new SampleAcquisitionUc
            {
                DataContext = this
            };

            // pass in translated strings
            InstrumentText = ComplianceWpfStrings.Instrument;
            // These translated strings are set once at construction, so a culture change afterward
            // does not refresh them.
            OpText = ComplianceWpfStrings.OperatingProcedure;
            MeasurementParamText = ComplianceWpfStrings.MeasurementParameters;
            SmartTipText = ComplianceWpfStrings.SmartTip;

            // prepare bindable properties.
            OperatingProcedureLabel = new WpfTextDecorator
            {
                Text = ComplianceWpfStrings.OPName,
                FontWeight = FontWeights.SemiBold
            };

            OperatingProcedureName = new WpfTextDecorator
            {
                
            };

            OperatingProcedureVersionLabel = new WpfTextDecorator
            {
                Text = ComplianceWpfStrings.OpVersion,
                FontWeight = FontWeights.SemiBold
            };

            OperatingProcedureVersion = new WpfTextDecorator
            {
                
            };

            SmartSerialNumberLabel = new WpfTextDecorator
            {
                Text = ComplianceWpfStrings.SmartTipSerial,
                FontWeight = FontWeights.SemiBold
            };

            SmartSerialNumber = new WpfTextDecorator
            {
                
            };

            SmartTypeLabel = new WpfTextDecorator
            {
                Text = ComplianceWpfStrings.SmartTipType,
                FontWeight = FontWeights.SemiBold
            };

            SmartType = new WpfTextDecorator
            {
                
            };

            // The section headers for instrument and measurement parameters use dark gray to set
            // them apart from the semi-bold field labels.
            InstrumentLabel = new WpfTextDecorator
            {
                Text = ComplianceWpfStrings.Instrument,
                FontWeight = FontWeights.SemiBold,
                Foreground = Brushes.DarkGray
            };

            ModelLabel = new WpfTextDecorator
            {
                Text = ComplianceWpfStrings.Model,
                FontWeight = FontWeights.SemiBold
            };

            Model = new WpfTextDecorator
            {
                
            };

            SerialNumberLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.SerialNumber
            };

            SerialNumber = new WpfTextDecorator
            {
                
            };

            LastCalibrationLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.LastCalibration
            };

            LastCalibration = new WpfTextDecorator
            {
                
            };

            FoxCreekVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.FoxCreekFirmwareVersion
            };

            FoxCreekVersionBox = new WpfTextDecorator
            {
                
            };

            NorthForkVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.NorthForkFirmwareVersion
            };

            NorthForkVersionBox = new WpfTextDecorator
            {
                
            };

            WagonHoundVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.WagonHoundFirmwareVersion
            };

            WagonHoundVersionBox = new WpfTextDecorator
            {
                
            };

            KernelVersionLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.Kernel
            };

            KernelVersionBox = new WpfTextDecorator
            {
                
            };

            LaserPowerLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.LaserPower
            };

            LaserPower = new WpfTextDecorator
            {
                
            };

            MeasurementParametersLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.MeasurementParameters,
                Foreground = Brushes.DarkGray
            };

            IntegrationTimeLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.IntegrationTime
            };

            IntegrationTime = new WpfTextDecorator
            {
                
            };

            // The calibrated, referenced and baselined rows are hidden for the Velvivel edition at
            // construction time only. A change to GlobalParams.IsVelvivel after construction has
            // no effect on an existing instance.
            CalibratedLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.Calibrated,
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            Calibrated = new WpfTextDecorator
            {
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            ReferencedLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.Referenced,
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            Referenced = new WpfTextDecorator
            {
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            BaselinedLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.Baselined,
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            Baselined = new WpfTextDecorator
            {
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            // The averages row starts out visible, but Update overrides that immediately from the
            // sample data, unlike the edition-based rows.
            AveragesLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.Averages,
                Visibility = Visibility.Visible
            };

            Averages = new WpfTextDecorator
            {
                Visibility = Visibility.Visible
            };

            LaserTemperatureLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.LaserTemp,
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            LaserTemperature = new WpfTextDecorator
            {
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            ImagerTemperatureLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.ImagerTemp,
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            ImagerTemperature = new WpfTextDecorator
            {
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            PcbTemperatureLabel = new WpfTextDecorator
            {
                FontWeight = FontWeights.SemiBold,
                Text = ComplianceWpfStrings.PcbTemp,
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };

            PcbTemperature = new WpfTextDecorator
            {
                Visibility = GlobalParams.IsVelvivel ? Visibility.Collapsed : Visibility.Visible
            };
        }


        /// <summary>
        ///     This function updates the sample adapter and the sample
        ///     information contained in this ViewModel. 
        /// 
        ///     Created On: 9/28/2019
        /// </summary>
        public void Update(SampleAdapter sampleAdapter)
        {
            // Swapping the adapter and re-running Update lets one view model and its UserControl
            // be reused for another sample, without rebuilding the decorators.
            _sampleAdapter = sampleAdapter;
            Update();
        }


        /// <summary>
        ///     This function updates the equipment displayed in the ui for the
        ///     user control UI.
        /// </summary>
        private void Update()
        {
            // Update can run again on the same decorators, through Update(SampleAdapter), so every
            // row must be reassigned here. A row that was skipped would keep showing data from the
            // previous sample.
            OperatingProcedureName.Text = _sampleAdapter?.Sample?.OperatingProcedure?.Name;
            // Version is converted with ToString() only when the chain up to OperatingProcedure is
            // non-null; otherwise the text is null.
            OperatingProcedureVersion.Text = _sampleAdapter?.Sample?.OperatingProcedure?.Version.ToString();
            SmartSerialNumber.Text = _sampleAdapter?.Sample?.SmartTip?.SerialNumber;
            SmartType.Text = _sampleAdapter?.Sample?.SmartTip?.Title;
            Model.Text = _sampleAdapter?.Sample?.SampleSpectrometerData?.Model;
            // If Model.Text is null here, calling IsNullOrEmpty on it only works if IsNullOrEmpty
            // is an extension method that accepts a null receiver; an instance call would throw on
            // null. A null or empty model collapses both the label and the value, so no header
            // appears without a value under it.
            if (Model.Text.IsNullOrEmpty())
            {
                ModelLabel.Visibility = Visibility.Collapsed;
                Model.Visibility = Visibility.Collapsed;
            }
            else
            {
                ModelLabel.Visibility = Visibility.Visible;
                Model.Visibility = Visibility.Visible;
            }
            SerialNumber.Text = _sampleAdapter?.Sample?.SampleSpectrometerData?.SerialNumber;
            // When the adapter, Sample or SampleSpectrometerData is missing, the last calibration
            // text is set to null.
            var spectrometerData = _sampleAdapter?.Sample?.SampleSpectrometerData;
            LastCalibration.Text = spectrometerData == null ? null : new GlobalDateTime(spectrometerData.LastCalibrationDateTime).ToString();
            // A missing SampleVersionData leaves this text null, which hides the row. The version
            // rows that follow behave the same way.
            FoxCreekVersionBox.Text = _sampleAdapter?.Sample?.SampleVersionData?.MqxFoxCreekVersion;
            // Each firmware and kernel version hides its label together with its value, so samples
            // from instruments that do not report that version show no empty row.
            if (FoxCreekVersionBox.Text.IsNullOrEmpty())
            {
                FoxCreekVersionBox.Visibility = Visibility.Collapsed;
                FoxCreekVersionLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                FoxCreekVersionBox.Visibility = Visibility.Visible;
                FoxCreekVersionLabel.Visibility = Visibility.Visible;
            }
            NorthForkVersionBox.Text = _sampleAdapter?.Sample?.SampleVersionData?.VcommNorthForkVersion;
            if (NorthForkVersionBox.Text.IsNullOrEmpty())
            {
                NorthForkVersionBox.Visibility = Visibility.Collapsed;
                NorthForkVersionLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                NorthForkVersionBox.Visibility = Visibility.Visible;
                NorthForkVersionLabel.Visibility = Visibility.Visible;
            }
            WagonHoundVersionBox.Text = _sampleAdapter?.Sample?.SampleVersionData?.WagonHoundVersion;
            if (WagonHoundVersionBox.Text.IsNullOrEmpty())
            {
                WagonHoundVersionBox.Visibility = Visibility.Collapsed;
                WagonHoundVersionLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                WagonHoundVersionBox.Visibility = Visibility.Visible;
                WagonHoundVersionLabel.Visibility = Visibility.Visible;
            }
            KernelVersionBox.Text = _sampleAdapter?.Sample?.SampleVersionData?.KernelVersion;
            if (KernelVersionBox.Text.IsNullOrEmpty())
            {
                KernelVersionBox.Visibility = Visibility.Collapsed;
                KernelVersionLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                KernelVersionBox.Visibility = Visibility.Visible;
                KernelVersionLabel.Visibility = Visibility.Visible;
            }

            // The "?." chain returns null when any link is missing, and the text then becomes
            // empty, which hides the averages row. When AcquisitionMethod is present,
            // InternalAverages.ToString() always produces text, so the row shows even for a value
            // of 0.
            Averages.Text = _sampleAdapter?.Sample?.OperatingProcedure?.AcquisitionMethod?.InternalAverages.ToString();
            // This is the only acquisition setting whose row collapses when it has no value. Laser
            // power, integration time and the flags below keep their rows visible and just show
            // empty text.
            if (Averages.Text.IsNullOrEmpty())
            {
                Averages.Visibility = Visibility.Collapsed;
                AveragesLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                Averages.Visibility = Visibility.Visible;
                AveragesLabel.Visibility = Visibility.Visible;
            }

            LaserPower.Text = _sampleAdapter?.Sample?.OperatingProcedure?.AcquisitionMethod?.LaserPower.ToString();
            // "n2" is number format with two decimals and group separators in the current culture;
            // for example 1234.5 is shown as "1,234.50" under en-US.
            IntegrationTime.Text = _sampleAdapter?.Sample?.OperatingProcedure?.AcquisitionMethod?.IntegrationTime.ToString("n2");
            // Starts with "_sampleAdapter." rather than "_sampleAdapter?.", so a null adapter
            // would throw here.
            Calibrated.Text = _sampleAdapter.Sample?.OperatingProcedure?.AcquisitionMethod?.Calibrated.ToString();
            Referenced.Text = _sampleAdapter.Sample?.OperatingProcedure?.AcquisitionMethod?.Reference.ToString();
            // The baseline flag comes from PostProcessing, not AcquisitionMethod, so a procedure
            // that has an acquisition method but no post-processing leaves this text null.
            Baselined.Text = _sampleAdapter.Sample?.OperatingProcedure?.PostProcessing?.Baseline.ToString();
            // The temperatures always stay collapsed in the Velvivel edition, because Init hides
            // them and this method never changes their Visibility; only their text is refreshed
            // here.
            LaserTemperature.Text = _sampleAdapter?.Sample?.SampleSpectrometerData?.LaserTemperature.ToString();
            ImagerTemperature.Text = _sampleAdapter?.Sample?.SampleSpectrometerData?.ImagerTemperature.ToString();
            PcbTemperature.Text = _sampleAdapter?.Sample?.SampleSpectrometerData?.PcbTemperature.ToString();
        }
        #endregion
    }
}
