/*
 * Runs two diagnostic actions against the spectrometer held by a shared SpectrometerViewModel: a
 * confirmed device calibration and a stability check on an acquired spectrum group. Calibration
 * reports its progress through that view model's IsDeviceBusy, SafetyInterlock and error
 * properties, and its CanExecute test reads the same busy flags, so the busy flag must be cleared
 * afterwards for the command to enable again. The stability check finds the strongest point of the
 * first spectrum and passes three indices around it, with three fixed reference values, to
 * SpectralConvert.DeviceQc.
 */
namespace Torratra.ViewModels
{
    #region NAMESPACE

    using DataTypes;
    using Helpers;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using Processing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;

    #endregion NAMESPACE

    public class DiagnosticsViewModel : ViewModelBase
    {
        #region VARIABLE DECLARATIONS

        private readonly SpectrometerViewModel _spectrometerVm;

        #endregion VARIABLE DECLARATIONS

        #region CONSTRUCTOR

        public DiagnosticsViewModel(SpectrometerViewModel spectrometerVm)
        {
            _spectrometerVm = spectrometerVm;
            CalibrateDeviceCommand = new RelayCommand<object>(CalibrateDevice, CanCalibrateDevice);
            StabilityAnalysisCommand = new RelayCommand<object>(StabilityAnalysis, CanStabilityAnalysis);
        }

        #endregion CONSTRUCTOR

        #region COMMANDS

        /// <summary>
        ///     Calibrates the device after the user confirms.
        /// </summary>
        private async void CalibrateDevice(object param)
        {
            var err = new ERR(false);
            // Returns before the try when DeviceProcessor equals 4, so no dialog is shown and no
            // flag changes.
            if (_spectrometerVm.Spectrometer.DeviceProcessor == 4) return;
            try
            {
                // The interlock and error indicators are cleared at the start of each attempt so
                // that state from a previous run does not stay on screen.
                _spectrometerVm.SafetyInterlock = false;
                _spectrometerVm.SpectrometerErrorVisibility = Visibility.Collapsed;
                var msds = new MetroDialogSettings { AnimateShow = true, AffirmativeButtonText = "Yes" };
                var result = await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Calibrate Device", "Are you sure you want to calibrate the device?", MessageDialogStyle.AffirmativeAndNegative, msds);
                if (result == MessageDialogResult.Negative) return;

                // Busy is set only after the user confirms; the finally block still runs on the
                // cancel return above and on every later exit, and clears it.
                _spectrometerVm.IsDeviceBusy = true;
                err = await _spectrometerVm.Spectrometer.InterlockStatus(err);
                // An open interlock switch stops the run before Calibrate is sent; each device
                // call takes the current ERR and returns the one used next.
                if (err.ErrorCode == ErrorCodeEnum.DEVICE_INTERLOCK_SAFETY_SWITCH_OPEN)
                {
                    _spectrometerVm.SafetyInterlock = true;
                    return;
                }

                err = await _spectrometerVm.Spectrometer.Calibrate(err, 90000);
                if (err.IsAnError)
                {
                    _spectrometerVm.SpectrometerErrorMessage = err.ErrorCode.ToString();
                    _spectrometerVm.SpectrometerErrorVisibility = Visibility.Visible;
                    return;
                }

                var response = _spectrometerVm.Spectrometer.CalibrationResponse;
                var sb = new StringBuilder();
                foreach (var s in response) sb.Append(s.Trim()).Append("\r\n");

                string resultStr;
                // Success means the joined, trimmed response lines contain no '-' and at least one
                // '1': lines "1" and "1" pass, while "1" and "-1" fail.
                if (!sb.ToString().Contains("-") && sb.ToString().Contains("1")) resultStr = "Calibration was Successful.";
                else resultStr = "Calibration Failed.\n\nPlease make sure calibration standard is inserted.";

                msds = new MetroDialogSettings { AnimateShow = true };
                await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Calibration Result", resultStr, MessageDialogStyle.Affirmative, msds);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; this async void handler has no caller
                // that could receive them.
                err.LogException(ex);
            }
            finally
            {
                _spectrometerVm.IsDeviceBusy = false;
                // Asks WPF's CommandManager to re-query CanExecute so the calibrate button
                // re-enables once the busy flag is cleared.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        ///     Checks that device is in a stable state.
        /// </summary>
        /// <param name="param">The spectrum to check if stable</param>
        private void StabilityAnalysis(object param)
        {
            var benzophenoneValues = new List<double>{ 521.7, 1003.6, 2253.7 };
            var rasTraceIndices = new List<double>(3);

            if (param is SpectrumGroup)
            {
                var grp = param as SpectrumGroup;
                var intensities = grp.Spectra[0].Intensities;
                if (!intensities.Any())
                {
                    return;
                }
                // Takes the index of the largest intensity; on ties the later element wins,
                // because a is kept only when strictly greater, so [1, 5, 5] gives index 2.
                var peak = intensities.Select((value, index) => new { Value = value, Index = index })
                    // Get max spectral intensities
                    .Aggregate((a, b) => (a.Value > b.Value) ? a : b)
                    // Get the index of max intensities
                    .Index;

                // The three indices are in the same order as benzophenoneValues; a peak at index
                // 600 gives 468, 600 and 1055.
                rasTraceIndices.Add(peak - 132);
                rasTraceIndices.Add(peak);
                rasTraceIndices.Add(peak + 455);

                SpectralConvert.DeviceQc(grp, rasTraceIndices, benzophenoneValues);
            }
        }

        #endregion COMMANDS

        #region COMMAND BINDING

        public RelayCommand<object> CalibrateDeviceCommand { get; set; }

        /// <summary>
        ///     Determines if a device can be calibrated.
        /// </summary>
        private bool CanCalibrateDevice(object o)
        {
            if (_spectrometerVm.Spectrometer == null) return false;
            if (!_spectrometerVm.Spectrometer.IsConnected) return false;
            // Calibration needs a connected spectrometer that neither the device nor the shared
            // view model reports as busy.
            return !_spectrometerVm.Spectrometer.IsBusy && !_spectrometerVm.IsDeviceBusy;
        }

        public RelayCommand<object> StabilityAnalysisCommand { get; private set; }

        private bool CanStabilityAnalysis(object o)
        {
            var specGrp = o as SpectrumGroup;
            if (specGrp == null) return false;
            // Requires a SpectrumGroup with more than one entry whose first spectrum exists and
            // carries a non-empty serial number.
            if (specGrp.Count <= 1) return false;
            if (specGrp.Spectra[0] == null) return false;
            if (string.IsNullOrEmpty(specGrp.Spectra[0].SerialNum)) return false;
            return true;
        }

        #endregion COMMAND BINDING
    }
}
