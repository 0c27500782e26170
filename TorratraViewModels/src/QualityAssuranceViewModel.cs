/*
 * Drives the quality-assurance screen, where a function list shows one of three panels:
 * calibration, report and data collection. Calibration runs in a fixed order: the
 * toluene/acetonitrile routine must pass before the calibration-standard routine is enabled. That
 * second routine's pass, together with the peaks it found, then enables the report. Both routines
 * run the spectrometer's calibration calls in sequence, strip the returned chi-squared text and
 * set pass flags that the CanExecute methods read. Data collection steps through a fixed list of
 * nine samples, writing each sample's integration time to the shared spectrometer view model
 * before starting an acquisition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Torratra.DataTypes;
using Torratra.Helpers;
using Torratra.Instruments;
using Torratra.Processing;
using Torratra.Records;
using WpfComponents;
// ReSharper disable ExplicitCallerInfoArgument

namespace Torratra.ViewModels
{
    public class QualityAssuranceViewModel : ViewModelBase
    {
        #region Members

        private readonly SpectrometerViewModel _spectrometerVm;
        private List<string> _functionList;
        private bool _calibrationVisibility;
        private bool _reportVisibility;
        private bool _dataCollectionVisibility;
        private DateTime _calibrationDateTime;
        private string _taRoutineMessage;
        private string _calStdRoutineMessage;
        private int _calibrationFlipViewSelectedIndex;
        private string _taChiSquared;
        private string _calStdChiSquare;
        private string _operator;
        private string _sampleToInsert;
        /// <summary>
        /// Position in both sample lists; it is reset to 0 when data collection is selected and
        /// advanced only by SkipSample.
        /// </summary>
        private int _currentSampleIndex;
        /// <summary>
        /// Set at the end of the calibration routines and read by the CanExecute methods: _taPass
        /// enables the calibration-standard routine and _calStdPass enables the report.
        /// </summary>
        private bool _taPass;
        private bool _calStdPass;
        /// <summary>
        /// Parallel to _integrationTimes, so one index picks a sample name and its integration
        /// time, e.g. index 1 gives "Calibration_Standard" at 1.5. Both lists hold nine entries,
        /// which is why every index check wraps once it passes 8.
        /// </summary>
        private readonly List<string> _sampleList = new List<string> { "Toluene/Acetonitrile", "Calibration_Standard", "Cyclohexane", "Toluene",
                                                                        "Citric_Acid", "Baking_Soda", "Urea", "Acetonitrile", "Ethanol" };
        private readonly List<double> _integrationTimes = new List<double> {0.5, 1.5, 1, 0.2, 2.5, 2.5, 2.5, 0.2, 0.5};

        #endregion

        public QualityAssuranceViewModel(SpectrometerViewModel spectrometerVm, MessageWindows messageWindows)
        {
            //Services
            _spectrometerVm = spectrometerVm;
            DataCollectionVm = new SpectrumViewModel(false);

            // Function List
            FunctionList = new List<string> { "Calibration", "Report", "Data Collection" };

            
            #region Commands

            // Function Selection
            FunctionListItemChangedCommand = new RelayCommand<object>(FunctionListItemChanged); 
            
            // Calibration
            TaRoutineCommand = new RelayCommand<object>(TaRoutine, CanTaRoutine); 
            CalStdRoutineCommand = new RelayCommand<object>(CalStdRoutine, CanCalStdRoutine);
            
            // Generate Report
            GenerateCalibrationReportCommand = new RelayCommand<object>(GenerateCalibrationReport, CanGenerateCalibrationReport);
            
            // Collect Data
            AcquireCalibratedDataCommand = new RelayCommand<object>(AcquireCalibratedData, CanTaRoutine);
            // Like the calibrated acquisition above, this reuses CanTaRoutine, so both
            // acquisitions are available whenever the device is connected and idle, regardless of
            // any calibration result.
            AcquirePixelDataCommand = new RelayCommand<object>(AcquirePixelData, CanTaRoutine);
            SkipSampleCommand = new RelayCommand<object>(SkipSample);
            SaveCollectedDataCommand = new RelayCommand<object>(SaveCollectedData);

            #endregion
        }

        #region Properties

        // VMs
        public SpectrumViewModel DataCollectionVm { get; set; }

        public string SampleToInsert
        {
            get { return _sampleToInsert; }
            set { _sampleToInsert = value; OnPropertyChanged("SampleToInsert"); }
        }

        // Screen Properties
        public List<string> FunctionList
        {
            get { return _functionList; }
            set { _functionList = value; OnPropertyChanged("FunctionList"); }
        }

        public bool CalibrationVisibility
        {
            get { return _calibrationVisibility; }
            set { _calibrationVisibility = value; OnPropertyChanged("CalibrationVisibility"); }
        }

        public bool ReportVisibility
        {
            get { return _reportVisibility; }
            set { _reportVisibility = value; OnPropertyChanged("ReportVisibility"); }
        }

        public bool DataCollectionVisibility
        {
            get { return _dataCollectionVisibility; }
            set { _dataCollectionVisibility = value; OnPropertyChanged("DataCollectionVisibility"); }
        }

        // Calibration Routine
        public DateTime CalibrationDateTime
        {
            get { return _calibrationDateTime; }
            set { _calibrationDateTime = value; OnPropertyChanged("CalibrationDateTime"); }
        }

        public string TaRoutineMessage
        {
            get { return _taRoutineMessage; }
            set { _taRoutineMessage = value; OnPropertyChanged("TaRoutineMessage"); }
        }

        public string CalStdRoutineMessage
        {
            get { return _calStdRoutineMessage; }
            set { _calStdRoutineMessage = value; OnPropertyChanged("CalStdRoutineMessage"); }
        }
        
        // Report
        public string TaChiSquared
        {
            get { return _taChiSquared; }
            set { _taChiSquared = value; OnPropertyChanged("TaChiSquared"); }
        }

        public string CalStdChiSquare
        {
            get { return _calStdChiSquare; }
            set { _calStdChiSquare = value; OnPropertyChanged("CalStdChiSquare"); }
        }
        public string Operator
        {
            get { return _operator; }
            set { _operator = value; OnPropertyChanged("Operator"); }
        }

        /// <summary>
        /// Null until a calibration-standard run gets a stored acquisition; the report prints these
        /// values.
        /// </summary>
        private List<double> CalStdFoundPeaks { get; set; }
        public int CalibrationFlipViewSelectedIndex
        {
            get { return _calibrationFlipViewSelectedIndex; }
            set { _calibrationFlipViewSelectedIndex = value; OnPropertyChanged("CalibrationFlipViewSelectedIndex"); }
        }
        #endregion

        #region Command Handlers

        // Function Selection
        private void FunctionListItemChanged(object param)
        {
            // Every panel is hidden and both routine messages are cleared first, so only the
            // chosen panel shows; a selection other than the three names leaves all panels hidden.
            CalibrationVisibility = false;
            ReportVisibility = false;
            DataCollectionVisibility = false;
            TaRoutineMessage = string.Empty;
            CalStdRoutineMessage = string.Empty;

            string funcSelection = param as string;
            switch (funcSelection)
            {
                case "Calibration":
                    CalibrationVisibility = true;
                    break;
                
                case "Report":
                    ReportVisibility = true;
                    break;

                case "Data Collection":
                    // Entering data collection always restarts at the first sample.
                    _currentSampleIndex = 0;
                    SampleToInsert = _sampleList[0];
                    DataCollectionVisibility = true;
                    break;
            }
        }

        // Calibration Routines
        private async void TaRoutine(object param)
        {
            ERR errTemp = new ERR(false);
            TaChiSquared = string.Empty;
            TaRoutineMessage = string.Empty;

            // The same ERR is passed into and returned from each calibration step in turn, and
            // only its final state decides the message and the pass flag.
            TaRoutineMessage = "Calibrating...";
            errTemp = await _spectrometerVm.Spectrometer.CalTypeTolueneAcetonitrile(errTemp);
            errTemp = await _spectrometerVm.Spectrometer.CalStart(errTemp); // Do it
            errTemp = await _spectrometerVm.Spectrometer.CalValidate(errTemp);
            // The chi-squared text is read even when a step failed, so it can still show up in the
            // report.
            TaChiSquared = _spectrometerVm.Spectrometer.ChiSquared;
            if (!String.IsNullOrEmpty(TaChiSquared))
            {
                // Removing each of these strings leaves a compact value, e.g. a reply of "1.02
                // \r\n" becomes "1.02".
                var q = new[] { "\\", " ", "\t", "\n", "\r" };    // Useless additional characters occationally embedded in reply that will cause JSImporter error
                for (int i = 0; i < q.Count(); i++)    
                    TaChiSquared = TaChiSquared.Replace(q[i], "");
            }
            TaRoutineMessage = errTemp.IsAnError ? "<<< Calibration Failed >>>" : "Calibration Successful: " + TaChiSquared;

            // A pass here enables the calibration-standard command, and this time stamp is the one
            // the report prints.
            _taPass = !errTemp.IsAnError;
            CalibrationDateTime = DateTime.Now;
            // The flags change after an await, outside any WPF input event, so the command manager
            // is asked to re-run CanExecute now; otherwise the buttons could keep their old
            // enabled state.
            CommandManager.InvalidateRequerySuggested();
        }

        private async void CalStdRoutine(object param)
        {
            ERR errTemp = new ERR(false);
            CalStdRoutineMessage = String.Empty;
            CalStdChiSquare = String.Empty;

            CalStdRoutineMessage = "Acquiring Spectrum...";
            // Acquires a spectrum of the calibration standard and reads it back from
            // LastStoredAcquisition; a null there skips the analysis and marks the run as failed.
            errTemp = await _spectrometerVm.Spectrometer.InitiateAcquisition(errTemp, 1, "On", true, true, true, true, 3, 0, 0.2, 5, false);
            errTemp = await _spectrometerVm.Spectrometer.StartAcquisition(errTemp, false);
            if (_spectrometerVm.Spectrometer.LastStoredAcquisition != null)
            {
                CalStdRoutineMessage = "Analyzing Data...";  
                List<double> foundPeaks = null;
                List<double> foundWavenumbers = null;
                // foundPeaks and foundWavenumbers are filled through out. The report is enabled
                // once CanGenerateCalibrationReport finds CalStdFoundPeaks set.
                SpectralConvert.PeakFind(_spectrometerVm.Spectrometer.LastStoredAcquisition.Intensities, out foundWavenumbers, 400, 500, 10);
                // The peaks found are matched against six reference positions, and the result is
                // both kept for the report and sent to the device as calibration peaks.
                SpectralConvert.RegionalPeakFind(new List<double> { 448.6, 810, 1001, 1449, 1729, 2240 }, foundWavenumbers, out foundPeaks, 10);
                CalStdFoundPeaks = foundPeaks;

                // Switches the device to this calibration type and loads the matched peaks, then
                // runs the same start and validate steps as the toluene/acetonitrile routine.
                errTemp = await _spectrometerVm.Spectrometer.CalTypeAbs(errTemp);
                errTemp = await _spectrometerVm.Spectrometer.SetCalPeaks(errTemp, foundPeaks);
                CalStdRoutineMessage = "Calibrating...";
                errTemp = await _spectrometerVm.Spectrometer.CalStart(errTemp); // Do it
                errTemp = await _spectrometerVm.Spectrometer.CalValidate(errTemp);
                foundPeaks = null; // Garbage                
            }
            else
                errTemp.SetError(ErrorCodeEnum.NULL_POINTER_PASSED, "");

            // Runs whether or not calibration succeeded, with a fresh ERR so its outcome never
            // changes the reported result.
            await _spectrometerVm.Spectrometer.InitiateAcquisition(new ERR(false), 0, "Off", true, true, true, true, 1, 0, 0.2, 5, false);
            CalStdChiSquare = _spectrometerVm.Spectrometer.ChiSquared;
            if (!String.IsNullOrEmpty(CalStdChiSquare))
            {
                var q = new[] { "\\", " ", "\t", "\n", "\r" };    // Useless additional characters occationally embedded in reply that will cause JSImporter error
                for (int i = 0; i < q.Count(); i++)               
                    CalStdChiSquare = CalStdChiSquare.Replace(q[i], "");
            }
            CalStdRoutineMessage = errTemp.IsAnError ? "<<< Calibration Failed >>>" : "Calibration Successful: " + CalStdChiSquare;

            _calStdPass = !errTemp.IsAnError;
            // Every calibration-standard run clears the toluene/acetonitrile pass, so that routine
            // must run again before this one is enabled again.
            _taPass = false; // Result changed 
            CommandManager.InvalidateRequerySuggested();
        }

        // Report line
        private void GenerateCalibrationReport(object param)
        {
            // Builds plain text with \n line breaks; each peak is followed by " , ", so peaks
            // 448.5 and 810.2 print as "448.5 , 810.2 , ".
            var sb = new StringBuilder();
            sb.Append("CALIBRATION REPORT");
            sb.Append("\n------------------");
            sb.Append("\nCalibration Date: " + CalibrationDateTime);
            sb.Append("\nOperator: " + Operator);
            sb.Append("\nDevice: " + _spectrometerVm.SerialNumber);
            // The two version strings are joined with no separator.
            sb.Append("\nFirmware: " + _spectrometerVm.Spectrometer.MqxVersion + _spectrometerVm.Spectrometer.VcommVersion);
            sb.Append("\nCalStd Peaks Found: ");
            foreach (double d in CalStdFoundPeaks)
                sb.Append(d + " , ");

            sb.Append("\nTA Chi^2: " + TaChiSquared);
            sb.Append("\nCalStd Chi^2: " + CalStdChiSquare);

            // The save call reads the static RecordHandler.LastSaveFilePath, so it has to come
            // after the dialog.
            RecordHandler rh = new RecordHandler();
            ERR errTemp = new ERR(false);
            rh.TextFileDialog(errTemp, "CalibrationReport");	// Opens save file dialog
            rh.TextFileSave(RecordHandler.LastSaveFilePath, sb.ToString()); 	// Actually save file
        }

        // Data Collection

        private void AcquireCalibratedData(object param)
        {
            // Wraps an out-of-range index back to the first sample before either list is indexed.
            if (_currentSampleIndex > 8)
                _currentSampleIndex = 0;

            // Setting Calibrated to true is the only difference from AcquirePixelData; every other
            // setting is written to the shared spectrometer view model before the acquisition
            // starts into DataCollectionVm.
            _spectrometerVm.IntegrationTime = _integrationTimes[_currentSampleIndex];
            _spectrometerVm.Baselined = false;
            _spectrometerVm.Referencing = true;
            _spectrometerVm.CurrentMatching = true;
            _spectrometerVm.Averages = 1;
            _spectrometerVm.LaserPower = 1;
            _spectrometerVm.Calibrated = true;
            _spectrometerVm.AddToRecentAcquisitions = true;
            
            _spectrometerVm.AcquisitionInjectedName = _sampleList[_currentSampleIndex];
            _spectrometerVm.StartAcquisition(DataCollectionVm);
            
            // The index is not advanced here, so repeated acquisitions record the same sample
            // until SkipSample moves on.
            SampleToInsert = _sampleList[_currentSampleIndex];
        }

        private void AcquirePixelData(object param)
        {
            if (_currentSampleIndex > 8)
                _currentSampleIndex = 0;

            _spectrometerVm.IntegrationTime = _integrationTimes[_currentSampleIndex];
            _spectrometerVm.Baselined = false;
            _spectrometerVm.Referencing = true;
            _spectrometerVm.CurrentMatching = true;
            _spectrometerVm.Averages = 1;
            _spectrometerVm.LaserPower = 1;
            // Calibrated false is the only difference from AcquireCalibratedData.
            _spectrometerVm.Calibrated = false;
            _spectrometerVm.AddToRecentAcquisitions = true;

            _spectrometerVm.AcquisitionInjectedName = _sampleList[_currentSampleIndex];
            _spectrometerVm.StartAcquisition(DataCollectionVm);

            SampleToInsert = _sampleList[_currentSampleIndex];
        }

        private void SkipSample(object param)
        {
            // Example: at index 8 ("Ethanol") the step gives 9, which wraps to 0,
            // "Toluene/Acetonitrile".
            _currentSampleIndex++;
            if (_currentSampleIndex > 8)
                _currentSampleIndex = 0;

            SampleToInsert = _sampleList[_currentSampleIndex];
        }

        private void SaveCollectedData(object param)
        {
            RecordHandler rh = new RecordHandler();
            ERR errTemp = new ERR(false);
            // Only the dialog is opened here, with a suggested name; this view model passes it no
            // data.
            rh.SaveFileDialog(errTemp, "QualityControlCollectedData");	// Opens save file dialog
        }

        #endregion

        #region Commands

        // Function List
        public RelayCommand<object> FunctionListItemChangedCommand { get; set; }

        // Calibration
        public RelayCommand<object> TaRoutineCommand { get;set; }
        /// <summary>
        /// Gates the toluene/acetonitrile routine and both acquisition commands: a spectrometer
        /// must exist and be connected, and neither it nor the view model may report busy.
        /// </summary>
        private bool CanTaRoutine(object o)
        {
            if (_spectrometerVm.Spectrometer == null)
                return false;
            if (!_spectrometerVm.Spectrometer.IsConnected)
                return false;
            if (_spectrometerVm.Spectrometer.IsBusy || _spectrometerVm.IsDeviceBusy)
                return false;

            return true;
        }

        public RelayCommand<object> CalStdRoutineCommand { get; set; }
        private bool CanCalStdRoutine(object o)
        {
            if (_spectrometerVm.Spectrometer == null)
                return false;
            if (!_spectrometerVm.Spectrometer.IsConnected)
                return false;
            if (_spectrometerVm.Spectrometer.IsBusy || _spectrometerVm.IsDeviceBusy)
                return false;
            // Adds the ordering rule: the calibration standard runs only after a passing
            // toluene/acetonitrile run.
            if (!_taPass)
                return false;

            return true;
        }

        // Report
        public RelayCommand<object> GenerateCalibrationReportCommand { get; set; }
        /// <summary>
        /// Enabled only after a passing calibration-standard run that found peaks, and only with a
        /// known serial number for the report header.
        /// </summary>
        private bool CanGenerateCalibrationReport(object o)
        {
            if (_spectrometerVm.Spectrometer == null)
                return false;
            if (string.IsNullOrEmpty(_spectrometerVm.SerialNumber))
                return false;
            if (CalStdFoundPeaks is null)
                return false;
            if (_spectrometerVm == null)
                return false;
            return _calStdPass;
        }

        // Data Collection

        public RelayCommand<object> AcquireCalibratedDataCommand { get; set; }
        public RelayCommand<object> AcquirePixelDataCommand { get; set; }
        public RelayCommand<object> SkipSampleCommand { get; set; }
        public RelayCommand<object> SaveCollectedDataCommand { get; set; }

        #endregion

        #region NotifyPropertyChange

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
