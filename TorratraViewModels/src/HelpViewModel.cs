/*
 * Backs the help menu. One command gathers diagnostic files into a support zip and reports the
 * outcome in a MahApps message dialog; the other opens a fixed web address. The static
 * SupportController does the file work inside the configured errors folder. It checks for local
 * error logs, deletes and re-fetches a device log and a QC report from a connected Linux-based
 * spectrometer, and zips the whole folder into the user's Personal folder. InitiateSupportRequest
 * runs these steps in order, runs the two device steps one after another on the thread pool, and
 * zips only if at least one source was found.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Helpers;
using Torratra.Instruments.Controller;
using Torratra.Instruments.Devices;

namespace Torratra.ViewModels
{
    public class HelpViewModel
    {
        #region Private Vars

        private Visibility _supportRequestVisibility;
        private Visibility _aboutVisibility;
        private SpectrometerViewModel _spectrometerVm;

        #endregion

        #region Constructor

        /// <summary>
        /// The spectrometer view model is kept for the support request, which reads its connection
        /// state and device and toggles IsDeviceBusy.
        /// </summary>
        public HelpViewModel(SpectrometerViewModel spectrometerViewModel)
        {
            // Bind to the relevant command
            SupportRequest = new RelayCommand<object>(InitiateSupportRequest);
            LinkToZalvodexWebsiteCommand = new RelayCommand<object>(LinkToZalvodexWebsite);

            SupportRequestVisibility = Visibility.Visible;
            AboutVisibility = Visibility.Visible;
            _spectrometerVm = spectrometerViewModel;
        }

        #endregion

        #region Public properties

        public Visibility SupportRequestVisibility
        {
            get { return _supportRequestVisibility; }
            set
            {
                _supportRequestVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility AboutVisibility
        {
            get { return _aboutVisibility; }
            set
            {
                _aboutVisibility = value;
                OnPropertyChanged();
            }
        }

        public RelayCommand<object> SupportRequest { get; set; }
        public RelayCommand<object> LinkToZalvodexWebsiteCommand { get; set; }

        /// <summary>
        /// Collects the local error logs, device log and QC report into a support file
        /// </summary>
        /// <param name="param"></param>
        private async void InitiateSupportRequest(object param)
        {
            bool saved = false;
            bool local = SupportController.CheckForLocalErrorLogs();
            bool vCommLog = false;
            await Task.Run(() =>
            {
                vCommLog = SupportController.DownloadDeviceLogs(_spectrometerVm);
            });

            bool qcLog = false;
            await Task.Run(() =>
            {
                qcLog = SupportController.LoadQcInformation(_spectrometerVm);
            });

            // Zipping runs only when at least one source reported true. If none did, saved stays
            // false and the failure message is shown.
            if (local || vCommLog || qcLog)
            {
                saved = SupportController.SaveAndViewSupportFile();
            }

            string requestResultTitle;
            string requestResultMessage;
            requestResultTitle = "Request Successful";
            requestResultMessage = "Please send 'SupportFile.zip' to a Support Specialist.";

            // Example: local log present, device log false and QC true, with the zip written, give
            // the success message followed by only the Device Log Not Loaded note.
            if (saved)
            {
                if (!vCommLog)
                {
                    requestResultMessage += "\n\n--Device Log Not Loaded--";
                }
                if (!qcLog)
                {
                    requestResultMessage += $"\n\n--QC Log Not Loaded--";
                }
            }
            else
            {
                requestResultTitle = "Request Failed";
                requestResultMessage = "Data Files Not Detected. Contact Support Specialist.";
            }


            var options = new MetroDialogSettings { AnimateShow = true };
            // The dialog is shown on the application's main window, which must be a MetroWindow
            // for the cast to succeed. The returned result is not used.
            var resultMessage = await DialogManager.ShowMessageAsync((MahApps.Metro.Controls.MetroWindow)Application.Current.MainWindow, requestResultTitle, requestResultMessage, MessageDialogStyle.Affirmative, options);

        }

        /// <summary>
        /// Any exception from Process.Start is logged through ERR and not rethrown.
        /// </summary>
        private void LinkToZalvodexWebsite(object param)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.zalvodex.example");
            }
            catch (Exception ex)
            {
                ERR err = new ERR(false);
                err.SetError(ErrorCodeEnum.GeneralException, "");
                err.LogException(ex);
            }

        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    internal static class SupportController
    {

        /// <summary>
        /// Resolved once from DataLocations before the class is first used. Every method below
        /// reads and writes inside this folder.
        /// </summary>
        private static readonly string ErrorsFolder = DataLocations.Load().ErrorsFolder;

        public static bool CheckForLocalErrorLogs()
        {
            bool logFile = false;
            if (Directory.Exists(ErrorsFolder))
            {
                string errorLog = Path.Combine(ErrorsFolder, "LogError.txt");
                string linuxErrorLog = Path.Combine(ErrorsFolder, "error.log");

                // Either log file name counts as a local log; a missing folder gives false.
                logFile = File.Exists(errorLog) || File.Exists(linuxErrorLog);
            }

            return logFile;
        }

        public static bool DownloadDeviceLogs(SpectrometerViewModel spectrometerViewModel)
        {
            bool vtLog = false;

            // Deleting the file here to prevent undetected file holdover from past sessions.
            string vCommLogFile = Path.Combine(ErrorsFolder, "VCOMM_Log_File.txt");
            if (File.Exists(vCommLogFile))
            {
                File.Delete(vCommLogFile);
            }

            // Parsing UI vm to see if device connected
            if (spectrometerViewModel.IsConnected)
            {
                // Check if device is Linux
                if (spectrometerViewModel.Spectrometer.DeviceProcessor == DeviceProcessors.Linux)
                {
                    // IsDeviceBusy brackets the download so that other code sees the device as in
                    // use. .Result blocks only the worker thread, since the caller runs this
                    // inside Task.Run.
                    spectrometerViewModel.IsDeviceBusy = true;
                    vtLog = !spectrometerViewModel.Spectrometer.DownloadLogFiles(vCommLogFile).Result;
                    spectrometerViewModel.IsDeviceBusy = false;
                }
            }

            // Returns false when no device is connected or the device is not Linux-based.
            return vtLog;
        }

        public static bool LoadQcInformation(SpectrometerViewModel spectrometerViewModel)
        {
            bool qcLog = false;

            // Deleting the file here to prevent undetected file holdover from past sessions.
            string qcLogFile = Path.Combine(ErrorsFolder, "qcReport.txt");
            if (File.Exists(qcLogFile))
            {
                File.Delete(qcLogFile);
            }

            // Parsing UI vm to see if device connected
            if (spectrometerViewModel.IsConnected)
            {
                // Check if device is Linux
                if (spectrometerViewModel.Spectrometer._iAcquisition is Linux device)
                {
                    spectrometerViewModel.IsDeviceBusy = true;
                    // Builds the QC report through a new SpectrometerController on the matched
                    // device and writes it to the path cleared above.
                    string qcInfo = new SpectrometerController(device).BuildQCReport();

                    File.WriteAllText(qcLogFile, qcInfo);


                    // Success is judged by the file existing after the write.
                    qcLog = File.Exists(qcLogFile);
                    spectrometerViewModel.IsDeviceBusy = false;
                }
            }

            return qcLog;
        }

        public static bool SaveAndViewSupportFile()
        {
            // The zip goes into the user's Personal folder as SupportFile.zip, the name the
            // success message tells the user to send.
            string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SupportFile.zip");
            ZippingTools.FastZipDirectory(ErrorsFolder, savePath, true);

            return File.Exists(savePath);

        }

    }
}
