/*
 * Gives the utilities screen one command that lets the user pick a log file and decrypts its bytes
 * to text with StringTools.AesDecryptString. The text is written to a timestamped file in the temp
 * data folder, which is then opened in Notepad.
 */
using System.IO;
using System.Diagnostics;
using Torratra.Helpers;
using Torratra.Records;
using Torratra.Common;
using WpfComponents;

namespace Torratra.ViewModels
{
    public class UtilitiesViewModel : ViewModelBase
    {
        private RecordHandler _recordHandler;

        public UtilitiesViewModel(MessageWindows messageWindows)
        {
            Initialize();

            ViewLogFileCommand = new RelayCommand<object>(ViewLogFile);
        }

        public void Initialize()
        {
            _recordHandler = new RecordHandler();
        }

        private void ViewLogFile(object param)
        {
            var logs = _recordHandler.OpenAnyFileDialog(true, "");

            // Only a single selected file is handled; picking none or several does nothing.
            if (logs.Count == 1)
            {
                var packagePath = Path.Combine(DataLocations.Load().Temp, string.Format("Log{0}",
                    System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss")));

                File.WriteAllText(packagePath,
                    StringTools.AesDecryptString(File.ReadAllBytes(logs[0])));

                Process.Start("notepad.exe", packagePath);
            }
        }

        public RelayCommand<object> ViewLogFileCommand { get; set; }
    }
}
