/*
 * Picks file paths through dialogs, reads spectra from RMN (JSON), SPC, tab-separated ASCII and
 * raw LIB files, and writes them back in the same formats. The dialogs store what the user picked
 * in instance properties such as OpenFileList, AccessFilePath, FirmwareFilePath,
 * SelectedSaveFormat and the static LastSaveFilePath. Each loader replaces its own Loaded list and
 * appends that list to LoadedGroups. Saving depends on shared state: a dialog or AutoSaveFile sets
 * LastSaveFilePath, SelectedSaveFormat and ObjectToSave, then SaveFile strips the extension and
 * SwitchSave appends one extension per chosen format. Most ERR-returning methods return an
 * incoming error untouched, so calls can be chained, and import and export map extensions to
 * password-protected zips of JSON, plain JSON, or, for samples, the spectral formats.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Newtonsoft.Json;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.Common;
using UserSettings = Torratra.DataTypes.UserSettings;

namespace Torratra.Records
{
    /// <summary>
    /// Holds per-instance dialog results and loaded spectra, so one instance should serve a whole
    /// load or save sequence; only LastSaveFilePath is static and shared across instances.
    /// </summary>
    public class RecordHandler
    {
        /// <summary>
        /// Source name passed to SystemLogger.Exception with the method name, so log entries from
        /// this class can be told apart.
        /// </summary>
        private const string _logger = "Torratra.Records.RecordHandler";

        /// <summary>
        /// Kinds of file this class deals with; nothing in the code shown here switches on it.
        /// </summary>
        public enum FileTypes
        {
            Spectral,
            Firmware,
        }

        /// <summary>
        /// Each Loaded list is replaced by its loader on every load, while the list object itself
        /// is also appended to LoadedGroups, so later loads do not change groups added earlier.
        /// </summary>
        public List<SpectrumItem> LoadedRmn { get; set; }
        public List<SpectrumItem> LoadedSpc { get; set; }
        public List<SpectrumItem> LoadedAscii { get; set; }
        public List<SpectrumItem> LoadedLib { get; set; } 
        /// <summary>
        /// Collects one list per successful load; loaders append to it and never create it, so it
        /// must be set before a loader runs (LoadSpectralFile resets it to an empty list first).
        /// </summary>
        public List<List<SpectrumItem>> LoadedGroups { get; set; }

        /// <summary>
        /// Reused by several dialogs, each of which clears it before filling it, so its contents
        /// describe only the most recent dialog.
        /// </summary>
        public List<string> OpenFileList { get; set; }
        /// <summary>
        /// Set by AccessFileDialog only when a non-empty path is picked; a cancel keeps the
        /// previous value.
        /// </summary>
        public string AccessFilePath { get; set; }
        public string FirmwareFilePath { get; set; }
        public string VcommFilePath { get; set; }

        //Used for individual files
        public object ObjectToSave { get; set; }

        //Save panel, this will allow for save without setting the location of the file
        public static string LastSaveFilePath { get; set; }

        //outputs directory
        private string AutoSaveDirectory { get; set; }

        //1=RMN,2=SPC,3=ASCII,4=LIB
        public int SelectedSaveFormat { get; set; }

        //used to hold the file location of the current mqx file being flashed
        public string MqxFilePath { get; set; }

        #region FILE DIALOGS
        /// <summary>
        /// Returns the folder the user picked, or an empty string when nothing is picked or the
        /// dialog throws, in which case the exception is logged.
        /// </summary>
        public static string ChooseDirectoryDialog()
        {
            string retval = "";
            try
            {
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog's result is not checked; SelectedPath is read whatever button closed
                // it.
                folderDialog.ShowDialog();
                retval = folderDialog.SelectedPath;
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "ChooseDirectoryDialog", e);
            }

            return retval;
        }

        /// <summary>
        /// Shows the spectral save dialog and, on OK, records the path in LastSaveFilePath and the
        /// filter choice in SelectedSaveFormat, which SwitchSave later reads. A cancel sets
        /// USER_CANCELLED on err.
        /// </summary>
        public ERR SaveFileDialog(ERR err, string fileName)
        {
            // An incoming error skips the dialog, so a chain of ERR calls stops at the first
            // failure.
            if (err.IsAnError) return err;

            try
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                // FilterIndex is 1-based, so the filter order gives 1=RMN, 2=SPC, 3=ASCII, 4=LIB,
                // 5=ALL, matching the cases in SwitchSave; in Velvivel mode only the first three
                // are offered.
                saveFile.Filter = GlobalParams.IsVelvivel ? "RMN File (.rmn)|*.rmn|SPC File (.spc)|*.spc|ASCII File (.txt)|*.txt" : "RMN File (.rmn)|*.rmn|SPC File (.spc)|*.spc|ASCII File (.txt)|*.txt|LIB File (.lib)|*.lib|ALL (all)|*all";
                saveFile.Title = "Save File";
                saveFile.FileName = fileName;
                saveFile.OverwritePrompt = true;
                // Microsoft.Win32 dialogs return a nullable bool; both null and false count as a
                // cancel.
                var saveResult = saveFile.ShowDialog();
                if (saveResult == null || (bool)!saveResult)
                {
                    err.SetError(ErrorCodeEnum.USER_CANCELLED);
                    return err;
                }

                LastSaveFilePath = saveFile.FileName;
                // For example, picking "SPC File" sets 2, and SwitchSave then writes a ".spc" file
                // whatever extension the user typed.
                SelectedSaveFormat = saveFile.FilterIndex;
            }
            catch (Exception e)
            {
                // An exception is logged on a separate ERR, so the err returned to the caller
                // keeps whatever state it had.
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Same flow as SaveFileDialog but offers only ASCII, so a confirmed choice always has
        /// FilterIndex 1.
        /// </summary>
        public ERR TextFileDialog(ERR err, string fileName)
        {
            if (err.IsAnError) return err;

            try
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.Filter = "ASCII File (.txt)|*.txt";
                saveFile.Title = "Save File";
                saveFile.FileName = fileName;
                saveFile.OverwritePrompt = true;
                var saveResult = saveFile.ShowDialog();
                if (saveResult == null || (bool)!saveResult)
                {
                    err.SetError(ErrorCodeEnum.USER_CANCELLED);
                    return err;
                }

                LastSaveFilePath = saveFile.FileName;
                SelectedSaveFormat = saveFile.FilterIndex;
            }
            catch (Exception e)
            {
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Same flow as SaveFileDialog for a PDF report; DefaultExt adds ".pdf" when the user types
        /// a name without an extension.
        /// </summary>
        public ERR SaveReportDialog(ERR err, string fileName)
        {
            if (err.IsAnError) return err;

            try
            {
                SaveFileDialog saveReport = new SaveFileDialog();
                saveReport.Filter = "PDF Report File (.pdf)|*.pdf";
                saveReport.Title = "Save Report";
                saveReport.FileName = fileName;
                saveReport.DefaultExt = ".pdf";
                saveReport.OverwritePrompt = true;
                var saveResult = saveReport.ShowDialog();
                if (saveResult == null || (bool)!saveResult)
                {
                    err.SetError(ErrorCodeEnum.USER_CANCELLED);
                    return err;
                }

                LastSaveFilePath = saveReport.FileName;
                SelectedSaveFormat = saveReport.FilterIndex;
            }
            catch (Exception e)
            {
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Fills OpenFileList with the spectral files the user selects; the list is left empty when
        /// the dialog is cancelled.
        /// </summary>
        public ERR OpenFileDialog(ERR err)
        {
            if (err.IsAnError) return err;

            try
            {
                //OpenFileList will be used for file(s) to be opened
                if (OpenFileList == null)
                {
                    OpenFileList = new List<string>();
                }
                // Clearing first means a cancel leaves an empty list, not the previous selection.
                OpenFileList.Clear();

                OpenFileDialog openFile = new OpenFileDialog();
                // Velvivel mode leaves LIB files out of the filter, matching the save dialog.
                openFile.Filter = GlobalParams.IsVelvivel ? "Spectral Files (*.rmn;*.spc;*.txt;)|*.rmn;*.spc;*.txt;" : "Spectral Files (*.rmn;*.spc;*.txt;*.lib;)|*.rmn;*.spc;*.txt;*.lib;";
                openFile.Title = "Load File";
                openFile.Multiselect = true;
                var openResult = openFile.ShowDialog();
                if (openResult != null && (bool)openResult)
                {
                    string[] filePaths = openFile.FileNames;

                    // loop through each file and if it is legible, then add it to the list of files the FileDataMgr will open
                    foreach (var filePath in filePaths)
                    {
                        string extension = Path.GetExtension(filePath);
                        // The extension is compared with ==, so case must match one of the four
                        // record extensions exactly; files that do not match are dropped.
                        if (extension == RecordExtensions.Rmn || extension == RecordExtensions.Spc || extension == RecordExtensions.Txt || extension == RecordExtensions.DotLib)
                        {
                            OpenFileList.Add(filePath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Puts at most one ".zip" path into OpenFileList; the comparison is case-sensitive, so a
        /// name ending in ".ZIP" is not added.
        /// </summary>
        public ERR OpenEncryptedLibraryDialog(ERR err)
        {
            if (err.IsAnError) return err;

            try
            {
                //OpenFileList will be used for file(s) to be opened
                if (OpenFileList == null)
                {
                    OpenFileList = new List<string>();
                }
                OpenFileList.Clear();

                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "Library Files (*.zip;)|*.zip;";
                openFile.Title = "Load Zip";
                openFile.Multiselect = false;
                var openResult = openFile.ShowDialog();
                if (openResult != null && (bool)openResult)
                {
                    string extension = Path.GetExtension(openFile.FileName);
                    if (extension == ".zip")
                    {
                        OpenFileList.Add(openFile.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Returns the chosen firmware package path, or an empty string on cancel or exception;
        /// OpenFileList is cleared but not filled here.
        /// </summary>
        public string OpenFirmwarePackageDialog()
        {
            string retval = string.Empty;
            try
            {
                //OpenFileList will be used for file(s) to be opened
                if (OpenFileList == null)
                {
                    OpenFileList = new List<string>();
                }
                OpenFileList.Clear();

                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "Firmware Files (*.zip;)|*.zip;";
                openFile.Title = "Load Firmware Package";
                openFile.Multiselect = false;
                var openResult = openFile.ShowDialog();
                if (openResult != null && (bool)openResult)
                {
                    retval = openFile.FileName;
                }
            }
            catch (Exception e)
            {
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return retval;
        }

        /// <summary>
        /// Runs the dialog through the application's dispatcher, so the caller may await this from
        /// a background thread.
        /// </summary>
        public async Task<ERR> AccessFileDialog(ERR err)
        {
            if (err.IsAnError) return err;

            try
            {
                // The dialog is shown on the application's dispatcher thread, which is STA.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    //OpenFileList will be used for file(s) to be opened
                    if (OpenFileList == null)
                    {
                        OpenFileList = new List<string>();
                    }
                    OpenFileList.Clear();

                    OpenFileDialog openFile = new OpenFileDialog();
                    openFile.Filter = "Access File (*.acc;)|*.acc";
                    openFile.Title = "Load Access File";
                    openFile.Multiselect = false;
                    var openResult = openFile.ShowDialog();
                    if (openResult != null && (bool)openResult)
                    {
                        if (!string.IsNullOrEmpty(openFile.FileName))
                        {
                            // Set only on a confirmed, non-empty choice, so callers can compare it
                            // with its previous value to tell whether a file was picked.
                            AccessFilePath = openFile.FileName;
                        }
                    }
                });
            }
            catch (Exception e)
            {
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                errE.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Stores the chosen ".bin" path in both FirmwareFilePath and MqxFilePath; on cancel both
        /// keep their previous values.
        /// </summary>
        public void BinFileDialog()
        {
            try
            {
                //OpenFileList will be used for file(s) to be opened
                if (OpenFileList == null)
                {
                    OpenFileList = new List<string>();
                }
                OpenFileList.Clear();

                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "Firmware File (*.bin;)|*.bin";
                openFile.Title = "Load Firmware File";
                openFile.Multiselect = false;
                var openResult = openFile.ShowDialog();
                if (openResult != null && (bool)openResult)
                {
                    if (!string.IsNullOrEmpty(openFile.FileName))
                    {
                        FirmwareFilePath = openFile.FileName;
                        MqxFilePath = openFile.FileName;
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "BinFileDialog",  e);
            }
        }

        /// <summary>
        /// Like BinFileDialog but accepts any file and stores it in FirmwareFilePath and
        /// VcommFilePath; OpenFileList is not touched.
        /// </summary>
        public void VcommFileDialog()
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Filter = "Firmware File (*.*;)|*.*";
                openFile.Title = "Load Vcomm File";
                openFile.Multiselect = false;
                var openResult = openFile.ShowDialog();
                if (openResult != null && (bool)openResult)
                {
                    if (!string.IsNullOrEmpty(openFile.FileName))
                    {
                        FirmwareFilePath = openFile.FileName;
                        VcommFilePath = openFile.FileName;
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "VcommFileDialog", e);
            }
        }

        /// <summary>
        /// Sets LastSaveFilePath but not SelectedSaveFormat, so a later SwitchSave still uses the
        /// format chosen earlier.
        /// </summary>
        public ERR SaveDatabaseDialog(ERR err, string fileName)
        {
            if (err.IsAnError) return err;

            try
            {
                SaveFileDialog saveDatabase = new SaveFileDialog();
                saveDatabase.Filter = "Database File (.db)|*.db";
                saveDatabase.Title = "Backup Database";
                saveDatabase.FileName = fileName;
                saveDatabase.DefaultExt = ".db";
                saveDatabase.OverwritePrompt = true;
                var saveResult = saveDatabase.ShowDialog();
                if (saveResult == null || (bool)!saveResult)
                {
                    err.SetError(ErrorCodeEnum.USER_CANCELLED);
                    return err;
                }

                // LastSaveFilePath is static, so this path also becomes the starting folder of
                // later OpenAnyFileDialog and Export dialogs.
                LastSaveFilePath = saveDatabase.FileName;
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "SaveDatabaseDialog", e);
            }

            return err;
        }

        /// <summary>
        /// The database file the user picks, or an empty string when cancelled.
        /// </summary>
        public string OpenDatabaseDialog()
        {
            // Multiselect is off, so the list holds zero or one path.
            var files = OpenAnyFileDialog(false, "Database File (*.db;)|*.db");
            return files.Count == 1 ? files[0] : string.Empty;
        }

        /// <summary>
        /// The files the user picks; an empty filter offers all files. Empty when cancelled.
        /// </summary>
        public List<string> OpenAnyFileDialog(bool multiselect, string filter)
        {
            var retval = new List<string>();
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                // A filter is pairs of "label|patterns"; ImportFiles parses the same string to
                // decide which extensions are accepted.
                openFile.Filter = string.IsNullOrEmpty(filter) ? "All Files (*.*)|*.*" : filter;
                openFile.Title = "Load File";
                openFile.Multiselect = multiselect;
                // Opens in the folder of the last saved file; the null check covers the case where
                // nothing has been saved yet.
                openFile.InitialDirectory = Path.GetDirectoryName(LastSaveFilePath ?? string.Empty);
                var openResult = openFile.ShowDialog();
                if (openResult != null && (bool)openResult)
                {
                    // FileNames holds every selected path, including a single one when multiselect
                    // is off.
                    retval.AddRange(openFile.FileNames);
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "OpenAnyFileDialog", e);
            }

            return retval;
        }
        #endregion

        #region OPEN
        /// <summary>
        /// Reads a tab-separated text file whose first column is the wavenumber and each further
        /// column is one spectrum. For example, the first line "400\t1.5\t2.0" makes two items,
        /// Spectrum_0 and Spectrum_1, with FirstWavenumber 400 and first intensities 1.5 and 2.0.
        /// SaveTextFile writes this layout.
        /// </summary>
        public async Task<ERR> LoadAsciiXy(ERR err, string filePath)
        {
            // A null or empty path returns err unchanged, without touching LoadedAscii or
            // LoadedGroups.
            if (err.IsAnError || string.IsNullOrEmpty(filePath)) return err;

            try
            {
                await Task.Run(() =>
                {
                    //read all lines
                    using (StreamReader sr = File.OpenText(filePath))
                    {
                        //Read all lines
                        string[] fileLines = File.ReadAllLines(filePath);
                        //should be a list of strings where it is numbers and tabbed

                        //gets the first item of the first line
                        for (int i = 0; i < fileLines.Length; i++)
                        {
                            // The column count is taken from the first line; a later line with
                            // fewer columns throws when indexed, and the exception is logged on
                            // err.
                            string[] splits = fileLines[i].Split('\t');
                            // The first line sizes the list: one SpectrumItem for every column
                            // after the wavenumber.
                            if (i == 0)
                            {
                                //know length of spectrum
                                LoadedAscii = new List<SpectrumItem>(splits.Count() - 1);
                                // With exactly one intensity column the spectrum is named after
                                // the file; with several they are numbered from 0.
                                for (int index = 0; index < splits.Count() - 1; index++)
                                {
                                    var item = new SpectrumItem();

                                    //if only one result!!!
                                    if (splits.Count() == 2)
                                    {
                                        // Path.GetFileName keeps the extension here, unlike the
                                        // SPC and LIB loaders.
                                        item.Name = Path.GetFileName(filePath);
                                    }
                                    else
                                    {
                                        item.Name = "Spectrum_" + index;
                                    }
                                    item.Path = filePath;
                                    LoadedAscii.Add(item);
                                }
                            }

                            //move through the data
                            for (int index = 0; index < splits.Count() - 1; index++)
                            {
                                if (i == 0)
                                {
                                    int firstValue;
                                    // Only the first line's wavenumber is read; later rows are
                                    // assumed to step by one, as AsciiFileSave and SaveTextFile
                                    // write them.
                                    if (!int.TryParse(splits[0], out firstValue))
                                    {
                                        // On a bad number the list is emptied and the lambda
                                        // returns before LoadedGroups.Add, so nothing from this
                                        // file is added to the groups.
                                        LoadedAscii.Clear();
                                        return;
                                    }
                                    LoadedAscii[index].FirstWavenumber = firstValue;
                                    LoadedAscii[index].Intensities = new List<float>(fileLines.Length);
                                }

                                float intensity;
                                // float.TryParse uses the current culture, so the decimal
                                // separator must match the machine's settings.
                                if (!float.TryParse(splits[index + 1], out intensity))
                                {
                                    LoadedAscii.Clear();
                                    return;
                                }
                                LoadedAscii[index].Intensities.Add(intensity);
                            }
                        }

                        foreach(SpectrumItem si in LoadedAscii)
                            si.Intensities = si.Intensities;

                        // Only a fully parsed file reaches here and is added as one group.
                        LoadedGroups.Add(LoadedAscii);
                        sr.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Reads a LIB file as headerless little-endian unsigned 16-bit values, one per wavenumber.
        /// The file carries no start wavenumber, so 400 is assumed; for example, a 3000-byte file
        /// gives 1500 intensities covering 400 to 1899.
        /// </summary>
        public async Task<ERR> LoadDotLib(ERR err, string filePath)
        {
            if (err.IsAnError || string.IsNullOrEmpty(filePath)) return err;

            try
            {
                await Task.Run(() =>
                {
                    LoadedLib = new List<SpectrumItem>();
                    //has no spectrumItem header info, has to be assumed
                    var item = new SpectrumItem();
                    // DotLibFileSave does not write the first wavenumber, so any spectrum written
                    // as LIB reads back starting at 400.
                    item.FirstWavenumber = 400;

                    // Get just the file name (minus the extension and directories)
                    item.Name = Path.GetFileNameWithoutExtension(filePath);
                    item.Path = filePath;

                    //read in bytes
                    List<float> templist = new List<float>();
                    using (var lib = File.Open(filePath, FileMode.Open))
                    {
                        using (var binReader = new BinaryReader(lib))
                        {
                            int ind = 0;
                            // Integer division drops a trailing odd byte, so the read loop never
                            // passes the end of the stream.
                            long length = binReader.BaseStream.Length / 2;

                            while (ind < length)
                            {
                                // Values come back as whole numbers from 0 to 65535 stored as
                                // floats.
                                ushort reading = binReader.ReadUInt16();
                                templist.Add((float)reading);
                                ind++;
                            }
                        }
                    }

                    // The whole file is a single spectrum, so LoadedLib always holds exactly one
                    // item after a successful read.
                    item.Intensities = templist;
                    LoadedLib.Add(item);
                    LoadedGroups.Add(LoadedLib);
                });
            }
            catch (Exception e)
            {
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Reads an SPC file: a header gives the point count, the first wavenumber and the number
        /// of subfiles, then each subfile is a 32-byte header followed by its points. Points are
        /// floats when the fourth byte is 128 and otherwise scaled 32-bit integers, and each
        /// subfile becomes one SpectrumItem named with the file name and its index.
        /// </summary>
        public async Task<ERR> LoadSpc(ERR err, string filePath)
        {
            if (err.IsAnError || string.IsNullOrEmpty(filePath)) return err;

            try
            {
                await Task.Run(() =>
                {
                    LoadedSpc = new List<SpectrumItem>();
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    using (var spc = File.Open(filePath, FileMode.Open))
                    {
                        using (var binReader = new BinaryReader(spc))
                        {
                            // The first byte's low bits choose the integer scale used below for
                            // non-float files.
                            byte fileVersion = binReader.ReadByte();
                            binReader.ReadBytes(2); //Only reading the two LSBs
                            byte extended = binReader.ReadByte();
                            double exponent = Math.Pow(2, extended);// Set the exponent value, 128 means return the original

                            
                            
                            // When neither the 0x1 nor the 0x4 bit is set the divisor is 2^16,
                            // otherwise 2^32; SpcFileSave writes 4 here, which sets the 0x4 bit.
                            double bits = Math.Pow(2, (((fileVersion & 0x1) == 0 && (fileVersion & 0x4) == 0) ? 16 : 32));

                            // These reads follow the order SpcFileSave writes: point count, first
                            // and last wavenumber as doubles, then the subfile count.
                            int pointCount = binReader.ReadInt32();
                            double firstWavenumber = binReader.ReadDouble();
                            double lastWavenumber = binReader.ReadDouble();
                            int numberSubfiles = binReader.ReadInt32();

                            // Skips the unit bytes, the posttime byte, the completion date and the
                            // nine-character resolution field that the writer puts before the
                            // serial number.
                            int ignore = 17;
                            binReader.ReadBytes(ignore);

                            // The result is not used further; the read keeps the stream aligned
                            // with the header.
                            string serialNumber = binReader.ReadChars(9).ToString();

                            // When the nine serial characters take one byte each, this skip brings
                            // the header reads to 512 bytes, matching the fields SpcFileSave
                            // writes after the serial number.
                            binReader.ReadBytes(458);

                            // SpcFileSave writes 128 in the fourth byte, so its files take this
                            // float branch; the lastWavenumber read above is not used, and spacing
                            // is taken as one per point.
                            if (extended == 128)
                            {
                                for (int subfileIndex = 0; subfileIndex < numberSubfiles; subfileIndex++)
                                {
                                    var item = new SpectrumItem();
                                    item.Path = filePath;
                                    List<float> spectrum = new List<float>(pointCount);

                                    // Skips each subfile's 32-byte header, the same size
                                    // SpcFileSave writes before each block of points.
                                    binReader.ReadBytes(32);

                                    for (int i = 0; i < pointCount; i++)
                                    {
                                        // Reads exactly pointCount values per subfile, so a short
                                        // file throws and the exception is logged on err.
                                        float spectralValue = binReader.ReadSingle();
                                        spectrum.Add(spectralValue);
                                    }

                                    item.Intensities = spectrum;
                                    item.FirstWavenumber = (int)firstWavenumber;
                                    item.Name = fileName + "_" + subfileIndex;
                                    LoadedSpc.Add(item);
                                }
                            }
                            else
                            {
                                //right now just for modified
                                for (int currentSubFile = 0; currentSubFile < numberSubfiles; currentSubFile++)
                                {
                                    var item = new SpectrumItem();
                                    item.Path = filePath;
                                    List<float> spectrum = new List<float>(pointCount);

                                    // Same subfile header skip as in the float branch.
                                    binReader.ReadBytes(32);

                                    for (int i = 0; i < pointCount; i++)
                                    {
                                        int spectralValue = binReader.ReadInt32();
                                        // The scaled value is stored as a float, so fractional
                                        // parts are kept; for example, with extended 16 and bits
                                        // 2^32, a raw value of 100000 becomes 100000 / 65536.
                                        float scaledValue = (float)(spectralValue * exponent / bits);
                                        spectrum.Add(scaledValue);
                                    }

                                    item.Intensities = spectrum;
                                    item.FirstWavenumber = (int)firstWavenumber;
                                    item.Name = fileName + "_" + currentSubFile;
                                    LoadedSpc.Add(item);
                                }
                            }
                            
                            
                        }
                        // The stream is closed before the group is added, so a read failure above
                        // leaves LoadedGroups unchanged.
                        spc.Close();
                    }
                    LoadedGroups.Add(LoadedSpc);
                });
                
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Deserializes an RMN file as a JSON list of SpectrumItem and adds it to LoadedGroups.
        /// Deserialization errors are logged and swallowed, leaving LoadedRmn and LoadedGroups as
        /// they were; opening the file sits outside the try, so a missing file throws to the
        /// caller.
        /// </summary>
        public void LoadRmnFile(string filePath)
        {
            using (StreamReader sr = File.OpenText(filePath))
            {
                // setup serializer settings with contract resolver so it knows what to deserialize
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    ContractResolver = new SpectrumItemContractResolver(),
                    Formatting = Formatting.Indented,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Include
                };
                try
                {
                    // The contract resolver and settings here are the same ones SaveJsonFile uses,
                    // so files written by this class read back with the same member set.
                    LoadedRmn = JsonSerializer.Create(settings).Deserialize(sr, typeof(List<SpectrumItem>)) as List<SpectrumItem>;
                    // iterate through loaded items
                    foreach (var spectrumItem in LoadedRmn)
                    {
                        // if display item data is empty then it is from an old version file, so load intensities into it
                        if (!spectrumItem.DisplayIntensities.Any())
                        {
                            // iterate through all intensities (each intensity's index in its loaded collection is equal to the number of wavlength it represents)
                            foreach (var intensity in spectrumItem.Intensities)
                            {
                                // add the value of the intensity to the end of the display intensities collect of its loaded spectrum item
                                spectrumItem.DisplayIntensities.Add(intensity);
                            }
                        }

                        // Path is overwritten with where the file was actually read from, not the
                        // value stored in the JSON.
                        spectrumItem.Path = filePath;
                        //Makes sure that newly loaded groups have a reference to their parents
                        foreach (var cor in spectrumItem.Correlations)
                        {
                            cor.Parent = spectrumItem;
                        }
                    }
                    // Added only after every item has its display data, path and correlation
                    // parents set.
                    LoadedGroups.Add(LoadedRmn);
                }
                catch (Exception e)
                {
                    SystemLogger.Exception(_logger, "LoadRmnFile", e);
                }
            }
        }

        /// <summary>
        /// Runs LoadRmnFile on a worker thread; err is passed through and not set by the load
        /// itself.
        /// </summary>
        public async Task<ERR> LoadRmn(ERR err, string filePath)
        {
            if (err.IsAnError) return err;

            try
            {
                await Task.Run(() => LoadRmnFile(filePath));

                //This means that the file did not load properly or has an empty spectral data
                if (err.ErrorCode == ErrorCodeEnum.FILE_CONTENTS_EMPTY)
                {
                    // The message box needs the main window, which must be a MetroWindow for the
                    // cast to succeed.
                    var settings = new MetroDialogSettings() { AnimateShow = true };
                    await DialogManager.ShowMessageAsync((MetroWindow)Application.Current.MainWindow, "Invalid Data", "Cannot open corrupted file.", MessageDialogStyle.Affirmative, settings);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged on a separate ERR, so err is returned as it came in.
                ERR errE = new ERR(false);
                errE.SetError(ErrorCodeEnum.CAUGHT_EXCEPTION_ERROR, "Load Rmn");
                errE.LogError(e.Message);
            }

            return err;
        }

        #endregion

        #region SAVE
        /// <summary>
        /// Writes one "wavenumber&lt;TAB&gt;value" line per point using the invariant culture,
        /// starting at firstWavenumber and adding one per line; for 400 and values 1.5 and 2 this
        /// gives "400\t1.5" and "401\t2".
        /// </summary>
        public static void AsciiFileSave(string filePath, List<float> spectrum, int firstWavenumber)
        {
            if (filePath == null) return;
            try
            {
                string extension = Path.GetExtension(filePath);
                // A path with another extension gets the Txt extension appended, so "scan.rmn"
                // becomes "scan.rmn" followed by the Txt extension rather than replacing it.
                if (string.IsNullOrEmpty(extension) || extension != RecordExtensions.Txt)
                {
                    filePath += RecordExtensions.Txt;
                }

                // Create then Close empties any existing file before the writer opens it.
                FileStream fs = File.Create(filePath);
                fs.Close();

                if (System.IO.File.Exists(filePath))
                {
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        foreach (var value in spectrum)
                        {
                            sw.WriteLine(firstWavenumber.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t" +
                                         value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            firstWavenumber++;
                        }
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                ERR err = new ERR(false);
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }
        }

        /// <summary>
        /// Writes text as-is to a file with the Txt extension, adding it as AsciiFileSave does; a
        /// null path writes nothing.
        /// </summary>
        public void TextFileSave(string filePath, string text)
        {
            if (filePath == null) return;
            try
            {
                string extension = Path.GetExtension(filePath);
                if (string.IsNullOrEmpty(extension) || extension != RecordExtensions.Txt)
                {
                    filePath += RecordExtensions.Txt;
                }

                FileStream fs = File.Create(filePath);
                fs.Close();

                if (System.IO.File.Exists(filePath))
                {
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        sw.Write(text);
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                ERR err = new ERR(false);
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }
        }

        /// <summary>
        /// Writes each value as a little-endian unsigned 16-bit number with no header;
        /// firstWavenumer is not written, so LoadDotLib assumes 400 when reading it back.
        /// </summary>
        public static void DotLibFileSave(string filePath, List<float> spectrum, int firstWavenumer)
        {
            if (filePath == null) return;

            try
            {
                // Creating and closing first truncates an existing file, because OpenWrite alone
                // would leave old bytes past the new end.
                FileStream fs = File.Create(filePath);
                //Close here so that the while loop doesn't crash
                fs.Close();

                //should be able to write the file now
                if (System.IO.File.Exists(filePath))
                {
                    // Open a read-write type file
                    var strm = File.OpenWrite(filePath);
                    using (BinaryWriter binWriter = new BinaryWriter(strm))
                    {
                        foreach (float value in spectrum)
                        {
                            // The cast drops any fractional part of the value.
                            binWriter.Write((ushort)value);
                        }
                        binWriter.Close();
                    }

                    strm.Close();
                }
            }
            catch (Exception e)
            {
                ERR err = new ERR(false);
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }
        }

        /// <summary>
        /// Writes every spectrum in the group, protected ones included, as subfiles of one SPC
        /// file.
        /// </summary>
        public static void SpcFileSave(string filePath, SpectrumGroup spectrumGroup)
        {
            SpcFileSave(filePath, spectrumGroup.Spectra.ToList());
        }

        public static void SpcFileSave(string filePath, SpectrumItem spectrumItem)
        {
            var list = new List<SpectrumItem>(1);
            list.Add(spectrumItem);
            SpcFileSave(filePath, list);
        }

        /// <summary>
        /// Writes an SPC file whose header and subfile sizes match what LoadSpc reads: a 512-byte
        /// header, then per subfile a 32-byte header and float points. Every subfile gets the first
        /// item's point count, so each item needs at least that many intensities, and an empty list
        /// throws on the first item.
        /// </summary>
        public static void SpcFileSave(string filePath, List<SpectrumItem> spectrumItems)
        {
            int numberSubFiles = spectrumItems.Count;
            const byte newFileTypeFlags = 4;
            const byte newFileVersion = 0x4B;
            const byte newFlags = 7;
            const byte newExperiment = 128;
            // The header's wavenumber range comes from the first item only; for example, first
            // wavenumber 400 with 1500 points gives a last wavenumber of 1899.
            int firstSubFileSize = spectrumItems[0].Intensities.Count;
            double firstFirstWaveNumber = spectrumItems[0].FirstWavenumber;
            double firstLastWaveNumber = firstFirstWaveNumber + firstSubFileSize - 1;
            int numberSubFilesPointer = numberSubFiles;
            byte xunit = 0; //set wavenumber as default, good for Raman and FTIR
            byte yunit = 0; //Raw Data changed to Arbitrary Intensity
            byte zunit = 0; //No special axis units
            byte posttime = 0; //irrelevant
            int completiondate = 0; //irrelevant
            char[] resfile = new char[9];
            char[] serialNumber = new char[9];
            //make sure string is the correct length
            if (spectrumItems[0].SerialNum == null)
            {
                // A missing serial becomes nine dashes and one of nine or more characters keeps
                // its first nine; a shorter one leaves all nine characters as nulls.
                for (int i = 0; i < 9; i++)
                {
                    serialNumber[i] = '-';
                }
            }
            else if (spectrumItems[0].SerialNum.Count() >= 9)
            {
                for (int i = 0; i < 9; i++)
                {
                    serialNumber[i] = spectrumItems[0].SerialNum[i];
                }
            }

            
            byte[] sourceinst = new byte[2];
            float[] peakpoint = new float[8]; //irrelevant
            char[] user = new char[130]; //irrelevant
            char[] otherData = new char[30]; //irrelevant
            int log = 0; //irrelevant
            // These fields keep the header layout fixed; only their sizes matter to LoadSpc, which
            // skips them.
            int modified = 16384; //Notification for Modified or unmodified files
            byte procedureType = 0; //Energy-axis
            byte resLength = 0; //Assumes no resolution
            byte[] fexper = new byte[2]; //Notification for type of experiment spectra was taken from
            float fcalibration = 0; //irrelevant
            char[] fmethod = new char[48];//make first byte null for undefined; only used if extended procedure type enabled
            float fZSpacing = 0; //irrelevant
            int extended = 0; //Extended float not used
            float extendedSpacing = 0; //Extended float not used
            byte glatch = 0; //g-latch type not used
            // Pads the header so the bytes after the serial number add up to 458, the amount
            // LoadSpc skips.
            char[] memoryLocation = new char[187]; //memory space

            // FileMode.Create replaces any existing file.
            using (FileStream fs = File.Open(filePath, FileMode.Create))
            {
                using (BinaryWriter binWriter = new BinaryWriter(fs))
                {
                    // The fourth byte written is 128, which makes LoadSpc read the points as
                    // floats instead of scaled integers.
                    binWriter.Write(newFileTypeFlags);
                    binWriter.Write(newFileVersion);
                    binWriter.Write(newFlags);
                    binWriter.Write(newExperiment);
                    binWriter.Write(firstSubFileSize);
                    binWriter.Write(firstFirstWaveNumber);
                    binWriter.Write(firstLastWaveNumber);
                    binWriter.Write(numberSubFilesPointer);
                    binWriter.Write(xunit);
                    binWriter.Write(yunit);
                    binWriter.Write(zunit);
                    binWriter.Write(posttime);
                    binWriter.Write(completiondate);

                    // Char arrays are written one byte per character here because they hold only
                    // nulls, dashes or the serial's characters.
                    binWriter.Write(resfile);
                    binWriter.Write(serialNumber);

                    binWriter.Write(sourceinst);
                    binWriter.Write(peakpoint[0]);
                    binWriter.Write(peakpoint[1]);
                    binWriter.Write(peakpoint[2]);
                    binWriter.Write(peakpoint[3]);
                    binWriter.Write(peakpoint[4]);
                    binWriter.Write(peakpoint[5]);
                    binWriter.Write(peakpoint[6]);
                    binWriter.Write(peakpoint[7]);

                    binWriter.Write(user);
                    binWriter.Write(otherData);

                    binWriter.Write(log);
                    binWriter.Write(modified); //Notification for modified or unmodified file
                    binWriter.Write(procedureType);
                    binWriter.Write(resLength);
                    binWriter.Write(fexper);
                    binWriter.Write(fcalibration);
                    binWriter.Write(fmethod);
                    binWriter.Write(fZSpacing);
                    binWriter.Write(extended);
                    binWriter.Write(extendedSpacing);
                    binWriter.Write(glatch);
                    binWriter.Write(memoryLocation);

                    // Each subfile header is 32 bytes: two bytes, a short index, three floats, two
                    // ints, a float and four null characters.
                    for (int subFileIndex = 0; subFileIndex < numberSubFiles; subFileIndex++)
                    {
                        byte subFlags = 0;
                        byte subExp = 128; // sub file IR-computed in IGOR
                        short subIndex = (short)subFileIndex;
                        float subTime = 1;
                        float subNextTime = 0;
                        float subNoise = 0;
                        int subPoints = 0;
                        int subScan = 0;
                        float subRes = 0;
                        char[] subMemory = new char[4];

                        binWriter.Write(subFlags);
                        binWriter.Write(subExp);
                        binWriter.Write(subIndex);
                        binWriter.Write(subTime);
                        binWriter.Write(subNextTime);
                        binWriter.Write(subNoise);
                        binWriter.Write(subPoints);
                        binWriter.Write(subScan);
                        binWriter.Write(subRes);
                        binWriter.Write(subMemory);

                        // Reads by index from each item, so an item shorter than the first one
                        // throws and stops the file part way.
                        for (int i = 0; i < firstSubFileSize; i++)
                        {
                            float subFile = spectrumItems[subFileIndex].Intensities[i];
                            binWriter.Write(subFile);
                        }
                    }
                }
                fs.Close();
            }
        }

        /// <summary>
        /// Writes one spectrum as an RMN (JSON) list of one on a worker thread; a failure sets
        /// UNCAUGHT_ERROR on err.
        /// </summary>
        public async Task<ERR> RmnFileSave(ERR err, string filePath, SpectrumItem spectrumItem)
        {
            if (err.IsAnError) return err;

            try
            {
                await Task.Run(() => SaveJsonFile(filePath, new List<SpectrumItem> { spectrumItem }));
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Writes only the group's unprotected spectra; a group whose spectra are all protected
        /// gives an empty JSON list.
        /// </summary>
        public async Task<ERR> RmnFileSave(ERR err, string filePath, SpectrumGroup spectrumGroup)
        {
            if (err.IsAnError) return err;

            try
            {
                await Task.Run(() => SaveJsonFile(filePath, spectrumGroup.Spectra.Where(p => p.Protected != true).ToList()));
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }
           
            return err;
        }
        #endregion

        #region SWITCH SAVE
        /// <summary>
        /// Serializes the list as indented JSON with the same contract resolver LoadRmnFile uses,
        /// overwriting any existing file; a null path writes nothing and errors propagate to the
        /// caller.
        /// </summary>
        public void SaveJsonFile(string filePath, List<SpectrumItem> spectrumItems)
        {
            if (filePath == null) return;
            using (StreamWriter sw = new StreamWriter(filePath, false))
            {
                // setup serializer settings with contract resolver so it knows what to serialize
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new SpectrumItemContractResolver(),
                    Formatting = Formatting.Indented,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Include
                };

                JsonSerializer ser = JsonSerializer.Create(settings);
                ser.Serialize(sw, spectrumItems);
            }
        }

        /// <summary>
        /// Writes several spectra side by side in the ASCII layout LoadAsciiXy reads: each row
        /// starts with a wavenumber and then one tab-separated intensity per spectrum. For example,
        /// two spectra starting at 400 give the row "400\t1.5\t2.0" first.
        /// </summary>
        private ERR SaveTextFile(ERR err, string filePath, List<SpectrumItem> spectrumItems)
        {
            if (err.IsAnError) return err;

            try
            {
                // Paths are updated before the write, so they change even when writing later
                // fails.
                foreach (var item in spectrumItems)
                {
                    item.Path = filePath;
                }

                // The file is created at the path as given, before the extension check below.
                FileStream fs = File.Create(filePath);
                fs.Close();

                string extension = Path.GetExtension(filePath);
                if (string.IsNullOrEmpty(extension) || extension != RecordExtensions.Txt)
                {
                    filePath += RecordExtensions.Txt;
                }

                if (System.IO.File.Exists(filePath))
                {
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        // Row count and wavenumbers come from the first spectrum; a shorter later
                        // spectrum throws when indexed.
                        int wavenumber = spectrumItems[0].FirstWavenumber;
                        for (int indexInFile = 0; indexInFile < spectrumItems[0].IntensitiesCount; indexInFile++)
                        {
                            var sb = new StringBuilder();
                            string fileTrailingData = "";
                            for (int fileIndex = 0; fileIndex < spectrumItems.Count; fileIndex++)
                            {
                                // The wavenumber is written once per row and steps by one, so
                                // FirstWavenumber 400 labels rows 400, 401 and so on.
                                if (fileIndex == 0)
                                {
                                    fileTrailingData = wavenumber.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    wavenumber++;
                                }
                                sb.Append("\t" + spectrumItems[fileIndex].Intensities[indexInFile]);
                            }
                            sw.WriteLine(fileTrailingData + sb);
                        }
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Writes the spectra as JSON, then points each item's Path at the new file; the paths are
        /// updated only when the write succeeds.
        /// </summary>
        public ERR SaveRmnFile(ERR err, string filePath, List<SpectrumItem> spectrumItems)
        {
            if (err.IsAnError) return err;

            try
            {
                // SaveJsonFile returns without writing for a null path, and the items' paths are
                // still set.
                SaveJsonFile(filePath, spectrumItems);

                foreach (var item in spectrumItems)
                {
                    item.Path = filePath;
                }
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Writes all spectra into one SPC file and, after that succeeds, points each item's Path
        /// at it.
        /// </summary>
        private ERR SaveSpcFile(ERR err, string filePath, List<SpectrumItem> spectrumItems)
        {
            if (err.IsAnError) return err;

            try
            {
                SpcFileSave(filePath, spectrumItems);
                foreach (var item in spectrumItems)
                {
                    item.Path = filePath;
                }
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Writes one LIB file per spectrum, because a LIB file holds a single spectrum with no
        /// header.
        /// </summary>
        private ERR SaveLibFile(ERR err, string filePath, List<SpectrumItem> spectrumItems)
        {
            if (err.IsAnError) return err;

            try
            {
                // A single spectrum uses the chosen path unchanged.
                if (spectrumItems.Count == 1)
                {
                    DotLibFileSave(filePath, spectrumItems[0].Intensities, spectrumItems[0].FirstWavenumber);
                    spectrumItems[0].Path = filePath;
                }
                else
                {
                    // Several spectra get the index added to the base name in the same folder; for
                    // example, "x.lib" with three spectra gives x0.lib, x1.lib and x2.lib.
                    for (int i = 0; i < spectrumItems.Count; i++)
                    {
                        //Merge in the path with the original file path, then add in the indexed file name
                        string incrementalFileName = Path.GetFileNameWithoutExtension(filePath) +
                                                     i + ".lib";
                        // Cutting the file name's length off the end leaves the directory with its
                        // trailing separator.
                        string newFilePath = filePath.Substring(0, filePath.Count() - Path.GetFileName(filePath).Count());
                        DotLibFileSave(newFilePath + incrementalFileName, spectrumItems[i].Intensities,
                            spectrumItems[i].FirstWavenumber);
                        spectrumItems[i].Path = filePath + i;
                    }
                }
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }


        /// <summary>
        /// Saves a group of files
        /// </summary>
        /// <param name="err"></param>
        /// <param name="batchSave"></param>
        /// <returns></returns>
        public async Task<ERR> SaveFile(ERR err, bool batchSave = false)
        {
            // Reads LastSaveFilePath, SelectedSaveFormat and ObjectToSave, so a save dialog or
            // AutoSaveFile must set them before this is called.
            if (err.IsAnError) return err;
            try
            {
                // Nothing has been chosen yet, so there is nothing to save and err is returned as
                // is.
                string filePath = LastSaveFilePath;
                if (filePath == null)
                {
                    return err;
                }

                // Removes known extensions repeatedly and case-insensitively, because SwitchSave
                // adds its own; for example, "scan.txt.RMN" becomes "scan".
                var list = new List<string> { ".rmn", ".spc", ".txt", ".lib" };
                while (list.Any(p => filePath.EndsWith(p, true, null)))
                {
                    filePath = filePath.Substring(0, filePath.Count() - 4);
                }

                // In batch mode the stripped file name becomes a subfolder of the chosen
                // directory; no folder is created here.
                string batchFolder = Path.GetFileNameWithoutExtension(filePath);
                string directoryPath = Path.GetDirectoryName(filePath);
                if (directoryPath == null)
                {
                    return err;
                }

                await Task.Run(() =>
                {
                    List<SpectrumItem> spectrumItemsToSave = new List<SpectrumItem>();

                    // ObjectToSave may be a group or a single item; any other type leaves the list
                    // to save empty.
                    var group = ObjectToSave as SpectrumGroup;

                    // A single save skips protected spectra: a protected item saves nothing, and a
                    // group saves only its unprotected members.
                    if (batchSave == false)
                    {
                        if (group != null)
                        {
                            //Will save unprotected spectra into the same object file
                            spectrumItemsToSave = group.Spectra.Where(p => p.Protected != true).ToList();
                        }
                        else if (ObjectToSave is SpectrumItem)
                        {
                            //Protected hides it from save objects
                            if (((SpectrumItem)ObjectToSave).Protected != true)
                            {
                                var list2 = new List<SpectrumItem> { ObjectToSave as SpectrumItem };
                                spectrumItemsToSave = list2;
                            }
                            else
                            {
                                //nothing to save
                                return;
                            }
                        }
                    }
                    else
                    {
                        //ensure we have a group first from the cast
                        if (@group != null)
                        {
                            foreach (var item in group.Spectra)
                            {
                                {
                                    // Each spectrum in the group is written to its own file named
                                    // after the spectrum, protected ones included, and every file
                                    // receives the format extension from SwitchSave.
                                    filePath = Path.Combine(directoryPath, batchFolder, item.Name);
                                    var list2 = new List<SpectrumItem> { item };
                                    spectrumItemsToSave = list2;
                                    // err carries forward, so after the first failure the
                                    // remaining spectra are skipped by the save methods' error
                                    // checks.
                                    err = SwitchSave(err, filePath, spectrumItemsToSave);
                                }
                            }
                        }
                    }

                    

                    //Only executed on a single spectrum save, or a single spectrumItem group
                    if (batchSave == false) 
                    {
                        // All selected spectra go to one path; for SPC, RMN and ASCII that is one
                        // file, while LIB splits them into indexed files.
                        err = SwitchSave(err, filePath, spectrumItemsToSave);
                    }
                });
            }
            catch (Exception e)
            {
                err.SetError(ErrorCodeEnum.UNCAUGHT_ERROR);
                err.LogException(e);
            }

            return err;
        }

        /// <summary>
        /// Returns one more than the largest number found after the prefix in the names of the
        /// files in the save directory. For example, prefix "Scan" with Scan007.rmn and Scan012.spc
        /// gives 13; with no matching files the result is 1.
        /// </summary>
        public async Task<int> GetAutoSaveSingleFileCount(UserSettings.AutoSaveSettings autoSaveSettings)
        {
            int retval = 0;
            await Task.Run(() =>
            {
                // The pattern matches names starting with the prefix, in the directory only, not
                // its subfolders.
                string[] fileNames = Directory.GetFiles(autoSaveSettings.SaveDirectory, autoSaveSettings.Prefix + "*");
                int prefixLength = autoSaveSettings.Prefix.Length;
                foreach (var file in fileNames)
                {
                    string endings = Path.GetFileNameWithoutExtension(file);
                    if (endings != null && endings.Length > prefixLength)
                    {
                        int start = endings.Length;
                        // Takes everything after the prefix in the name without its extension.
                        int length = start - prefixLength;
                        int dummy;
                        // A tail that is not a whole number parses as 0 and so never raises the
                        // maximum.
                        int.TryParse(endings.Substring(prefixLength, length), out dummy);
                        if (dummy > retval)
                        {
                            retval = dummy;
                        }
                    }
                }
                retval++;
            });

            return retval;
        }

        /// <summary>
        /// Sets the save format, output folder, file name and object from the auto-save settings,
        /// then runs a single (non-batch) SaveFile; this is why SaveFile reads shared properties
        /// rather than parameters.
        /// </summary>
        public async Task<ERR> AutoSaveFile(ERR err, object objectToSave, UserSettings.AutoSaveSettings autoSaveSettings, int acquisitionCount, bool createDateTimeFolder, bool singleSave)
        {
            if (err.IsAnError) return err;

            await Task.Run(() =>
            {
                // The text names map to the SwitchSave codes; LIB has no entry, and unknown names
                // fall back to RMN.
                switch (autoSaveSettings.FileType)
                {
                    case "RMN":
                        SelectedSaveFormat = 1;
                        break;
                    case "SPC":
                        SelectedSaveFormat = 2;
                        break;
                    case "ASCII":
                        SelectedSaveFormat = 3;
                        break;
                    case "*ALL":
                        SelectedSaveFormat = 5;
                        break;
                    default:
                        SelectedSaveFormat = 1;
                        break;
                }

                // A date-time subfolder is made under the save directory for this acquisition.
                if (createDateTimeFolder)
                {
                    AutoSaveDirectory = Path.Combine(autoSaveSettings.SaveDirectory, DateTime.Now.ToString("MM-dd-yyyy_@hh-mm-ss"));

                    //save directory should be created at this point, but newly created in case it is not
                    CreateDirectory(AutoSaveDirectory);
                }

                // When both flags are set, singleSave runs second and wins, so files go straight
                // into the save directory; when neither is set, the folder from the previous call
                // is reused.
                if (singleSave)
                {
                    AutoSaveDirectory = autoSaveSettings.SaveDirectory;

                    //save directory should be created at this point, but newly created in case it is not
                    CreateDirectory(AutoSaveDirectory);
                }

                // "D" plus a count gives zero-padded integers; for example, ZerosPadding 4 with
                // Postfix plus acquisitionCount equal to 12 gives "0012" after the prefix.
                string padding = "D" + autoSaveSettings.ZerosPadding;
                // No extension is added here; SaveFile strips any known extension and SwitchSave
                // adds the one for the format.
                LastSaveFilePath = Path.Combine(AutoSaveDirectory, autoSaveSettings.Prefix + (autoSaveSettings.Postfix + acquisitionCount).ToString(padding));

                ObjectToSave = objectToSave;
            });

            // The values above are set before SaveFile reads them, because SaveFile starts only
            // after the task has finished.
            return await SaveFile(err);
        }

        /// <summary>
        /// Adds the extension for SelectedSaveFormat to a path that has none and calls the matching
        /// writer. Values other than 1 to 5 write nothing and return err unchanged.
        /// </summary>
        public ERR SwitchSave(ERR err, string filePath, List<SpectrumItem> spectrumItems)
        {
            switch (SelectedSaveFormat)
            {
                case 1:
                    err = SaveRmnFile(err, filePath + ".rmn",spectrumItems);
                    break;
                case 2:
                    err = SaveSpcFile(err, filePath + ".spc", spectrumItems);
                    break;
                case 3:
                    err = SaveTextFile(err, filePath + ".txt",spectrumItems);
                    break;
                case 4:
                    err = SaveLibFile(err, filePath + ".lib",spectrumItems);
                    break;
                // ALL writes RMN, SPC and ASCII but not LIB. Each writer skips when err is already
                // an error, so a failure stops the formats after it.
                case 5: // ALL
                    err = SaveRmnFile(err, filePath + ".rmn", spectrumItems);
                    err = SaveSpcFile(err, filePath + ".spc", spectrumItems);
                    err = SaveTextFile(err, filePath + ".txt", spectrumItems);
                    break;
            }

            return err;
        }

        #endregion

        #region IMPORT EXPORT
        /// <summary>
        /// The protected record files: a zip protected with the program's key that holds the record
        /// as JSON in one entry named after its kind. Libraries and training sets are both a
        /// Library and differ by extension and entry.
        /// </summary>
        private static readonly Dictionary<string, Tuple<Type, string>> ProtectedKinds = new Dictionary<string, Tuple<Type, string>>
        {
            { RecordExtensions.Srmp, Tuple.Create(typeof(Sample), "Sample") },
            { RecordExtensions.Lrmp, Tuple.Create(typeof(Library), "Library") },
            { RecordExtensions.Trmp, Tuple.Create(typeof(Library), "TrainingSet") },
            { RecordExtensions.Ormp, Tuple.Create(typeof(OperatingProcedure), "OperatingProcedure") },
        };

        /// <summary>
        /// The spectral files a sample is also written to and read from, with their SwitchSave
        /// format; any other extension of a sample means all formats.
        /// </summary>
        private static readonly Dictionary<string, int> SpectralFormats = new Dictionary<string, int>
        {
            { RecordExtensions.Rmn, 1 },
            { RecordExtensions.Spc, 2 },
            { RecordExtensions.Txt, 3 },
            { RecordExtensions.DotLib, 4 },
        };

        /// <summary>
        /// Asks where to export the record and writes it there. Null when the user cancels, else
        /// whether it was written.
        /// </summary>
        public bool? Export<T>(T item, bool compliance, string fileName, string filter)
        {
            // The compliance argument is not read here; the filter alone decides which extensions
            // the dialog offers.
            try
            {
                SaveFileDialog saveFile = new SaveFileDialog
                {
                    Filter = filter,
                    Title = DataTypesStrings.Export,
                    FileName = fileName,
                    InitialDirectory = Path.GetDirectoryName(LastSaveFilePath ?? string.Empty),
                    OverwritePrompt = true
                };
                var saveResult = saveFile.ShowDialog();
                if (saveResult == null || (bool)!saveResult)
                {
                    return null;
                }

                LastSaveFilePath = saveFile.FileName;
                // The extension the user typed or the filter added decides the written form,
                // through the overload below.
                return !Export(item, saveFile.FileName).IsAnError;
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Export", e);
                return false;
            }
        }

        /// <summary>
        /// Writes the record in the form its file extension names: protected, plain JSON, or for
        /// a sample a spectral file.
        /// </summary>
        public ERR Export<T>(T item, string filePath)
        {
            // Starts with a fresh ERR, so the result reflects only this export.
            var err = new ERR(false);
            try
            {
                // The lowercase extension is the key for ProtectedKinds and SpectralFormats, so
                // "X.LRMP" matches too.
                string extension = Path.GetExtension(filePath).ToLowerInvariant();
                Tuple<Type, string> kind;
                string json = JsonTools.Serialize(item);
                // The protected form is used only when the extension's record type is exactly T;
                // for example, a Sample exported to a library extension falls through to the error
                // branch.
                if (ProtectedKinds.TryGetValue(extension, out kind) && kind.Item1 == typeof(T) && json.Length > 0)
                {
                    // A unique temporary folder keeps the zip from taking in any other files,
                    // because ZipFolder adds everything in the folder.
                    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(folder);
                    try
                    {
                        File.WriteAllText(Path.Combine(folder, kind.Item2 + RecordExtensions.Json), json);
                        // The zip is password-protected and AES-encrypted with the
                        // SecurityStrings.FirmwarePackage value, and ImportFiles uses the same
                        // value to open it.
                        ZipFolder(filePath, folder, SecurityStrings.FirmwarePackage);
                    }
                    finally
                    {
                        // The temporary folder is deleted even if writing or zipping throws.
                        Directory.Delete(folder, true);
                    }
                }
                else if ((extension == RecordExtensions.Json) && json.Length > 0)
                {
                    // Plain JSON is written without protection and can be read back only outside
                    // compliance mode.
                    File.WriteAllText(filePath, json);
                }
                else if (item is Sample && !ProtectedKinds.ContainsKey(extension))
                {
                    // When the extension is not a spectral one, TryGetValue leaves format at 0
                    // while the save format becomes 5 (ALL).
                    int format;
                    SelectedSaveFormat = SpectralFormats.TryGetValue(extension, out format) ? format : 5;
                    // A known extension is removed because SwitchSave adds it again; for example,
                    // "a.spc" writes "a.spc", while "a.dat" keeps its name and writes "a.dat.rmn",
                    // "a.dat.spc" and "a.dat" plus the ASCII extension.
                    string path = format > 0 ? filePath.Substring(0, filePath.Length - extension.Length) : filePath;
                    err = SwitchSave(err, path, new List<SpectrumItem> { (item as Sample).ToSpectrumItem() });
                }
                else
                {
                    // Reached for a protected extension of another record type, empty JSON, or a
                    // non-sample with an unsupported extension.
                    err.SetError(ErrorCodeEnum.FilePathInvalid, filePath);
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Export", e);
                err.SetError(ErrorCodeEnum.CAUGHT_EXCEPTION_ERROR, "Export");
            }

            return err;
        }

        /// <summary>
        /// Asks for the files to import and reads them. Item2 is null when the user cancels, false
        /// when a file is not a record of this kind, else true.
        /// </summary>
        public Tuple<List<T>, bool?> ImportList<T>(bool compliance, string filter)
        {
            // Multiselect is on, so several records can be imported in one go.
            var files = OpenAnyFileDialog(true, filter);
            if (files.Count == 0)
            {
                // An empty selection is reported as a cancel (null), which callers can tell apart
                // from a failed read (false).
                return new Tuple<List<T>, bool?>(new List<T>(), null);
            }

            return ImportFiles<T>(files, compliance, filter);
        }

        /// <summary>
        /// Reads records from files whose extensions the filter offers: protected files, and when
        /// not in compliance mode plain JSON and, for samples, spectral files. Item2 is false at
        /// the first file that is not a record of this kind.
        /// </summary>
        public Tuple<List<T>, bool?> ImportFiles<T>(IEnumerable<string> filePaths, bool compliance, string filter)
        {
            // Stops at the first unusable file, returning the records read so far with false; an
            // empty list of paths returns an empty list with true.
            var items = new List<T>();
            // Takes the pattern half of each "label|patterns" pair, splits on ';' and strips the
            // '*'; for example, "RMN File (.rmn)|*.rmn" offers just ".rmn", and "*.*" offers ".*",
            // which no real extension equals.
            var offered = filter.Split('|').Where((part, index) => index % 2 == 1)
                .SelectMany(patterns => patterns.Split(';')).Select(pattern => pattern.Trim().TrimStart('*').ToLowerInvariant()).ToList();
            foreach (var filePath in filePaths)
            {
                string extension = Path.GetExtension(filePath).ToLowerInvariant();
                Tuple<Type, string> kind;
                List<T> read = null;
                // A file whose extension the filter did not offer counts as a failure, even if it
                // is a valid record.
                if (!offered.Contains(extension))
                {
                    read = null;
                }
                else if (ProtectedKinds.TryGetValue(extension, out kind))
                {
                    // Extracts the zip with the same password Export uses and looks for the entry
                    // named for the record kind, such as "Library" for libraries and "TrainingSet"
                    // for training sets.
                    var entry = ZippingTools.ExtractZipFileToListOfTuples(filePath, SecurityStrings.FirmwarePackage)
                        .FirstOrDefault(file => file.Item1 == kind.Item2 + RecordExtensions.Json);
                    // A zip without the expected entry gives null and so fails the import; the
                    // record's type is checked only through deserialization into T.
                    read = ReadRecord<T>(entry == null ? null : Encoding.UTF8.GetString(entry.Item2));
                }
                else if (!compliance && (extension == RecordExtensions.Json || extension == RecordExtensions.Lrm))
                {
                    // In compliance mode unprotected JSON is refused; outside it both the Json and
                    // Lrm extensions are read as plain JSON.
                    read = ReadRecord<T>(File.ReadAllText(filePath));
                }
                else if (!compliance && typeof(T) == typeof(Sample) && SpectralFormats.ContainsKey(extension))
                {
                    // Each spectrum in the file becomes its own sample, so one SPC file with
                    // several subfiles gives several samples.
                    read = LoadSpectralFile(filePath).Select(item => (T)(object)item.ToSample()).ToList();
                }

                // A file that reads to nothing, through a bad record or an empty spectral load,
                // ends the import.
                if (read == null || read.Count == 0)
                {
                    return new Tuple<List<T>, bool?>(items, false);
                }
                items.AddRange(read);
            }

            return new Tuple<List<T>, bool?>(items, true);
        }

        /// <summary>
        /// Asks for RMN files and reads each spectrum as a new sample; empty when cancelled.
        /// </summary>
        public List<Sample> ImportRmnAsSample()
        {
            string filter = "RMN File (.rmn)|*.rmn";
            return ImportFiles<Sample>(OpenAnyFileDialog(true, filter), false, filter).Item1;
        }

        /// <summary>
        /// Asks for a spectral file and writes the sample's spectrum to it; a cancel is no failure.
        /// </summary>
        public bool ExportSample(Sample sample)
        {
            // The filter chosen in the dialog, not the typed extension, decides the format; for
            // example, typing "x.txt" with the RMN filter writes "x" plus ".rmn".
            var err = SaveFileDialog(new ERR(false), sample.Name);
            // A cancel counts as success, so callers report nothing to the user.
            if (err.ErrorCode == ErrorCodeEnum.USER_CANCELLED) return true;

            string filePath = LastSaveFilePath;
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            // Removes a spectral extension because SwitchSave adds one; any other extension stays
            // in the name.
            if (SpectralFormats.ContainsKey(extension))
            {
                filePath = filePath.Substring(0, filePath.Length - extension.Length);
            }
            return !SwitchSave(err, filePath, new List<SpectrumItem> { sample.ToSpectrumItem() }).IsAnError;
        }

        /// <summary>
        /// The record in the JSON, as a list of one; null when it is no record of this kind.
        /// </summary>
        private static List<T> ReadRecord<T>(string json)
        {
            // An empty string returns null, as a failed read does.
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                // Missing-member errors make JSON with members T lacks fail, so a record of
                // another kind is rejected; Replace makes lists that T's constructor fills get
                // replaced rather than appended to.
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Error,
                    ObjectCreationHandling = ObjectCreationHandling.Replace
                };
                // A JSON literal null deserializes to null and is treated as no record.
                T item = JsonConvert.DeserializeObject<T>(json, settings);
                return item == null ? null : new List<T> { item };
            }
            catch (JsonException e)
            {
                // Only Json.NET errors are caught here; other exceptions reach the caller.
                SystemLogger.Exception(_logger, "ReadRecord", e);
                return null;
            }
        }

        /// <summary>
        /// The spectra of an RMN, SPC, ASCII or LIB file.
        /// </summary>
        private List<SpectrumItem> LoadSpectralFile(string filePath)
        {
            // Resetting LoadedGroups means the result holds only this file's spectra and gives the
            // loaders a list to add to.
            LoadedGroups = new List<List<SpectrumItem>>();
            var err = new ERR(false);
            switch (Path.GetExtension(filePath).ToLowerInvariant())
            {
                case RecordExtensions.Rmn:
                    LoadRmnFile(filePath);
                    break;
                case RecordExtensions.Spc:
                    // The async loaders run on the thread pool and are waited on, so this method
                    // stays synchronous; their awaits then resume on pool threads rather than on
                    // the blocked calling thread.
                    Task.Run(() => LoadSpc(err, filePath)).Wait();
                    break;
                case RecordExtensions.Txt:
                    Task.Run(() => LoadAsciiXy(err, filePath)).Wait();
                    break;
                case RecordExtensions.DotLib:
                    Task.Run(() => LoadDotLib(err, filePath)).Wait();
                    break;
            }
            // A failed or unknown-extension load leaves LoadedGroups empty, so the result is an
            // empty list, which ImportFiles treats as a failure.
            return LoadedGroups.SelectMany(group => group).ToList();
        }
        #endregion

        /// <summary>
        /// Returns true when the folder exists afterwards, whether it was already there or just
        /// created; an exception is logged and gives false.
        /// </summary>
        public bool CreateDirectory(string directoryPath)
        {
            bool retVal = false;
            try
            {
                if (System.IO.Directory.Exists(directoryPath) == false)
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                    if (System.IO.Directory.Exists(directoryPath)) retVal = true;
                }
                else
                {
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "CreateDirectory", e);
            }

            return retVal;
        }

        public void ZipFolder(string outPathname, string folderName, string password = null, int compressionLevel = 3)
        {
            // The output file is created or overwritten before anything is compressed.
            FileStream fsOut = File.Create(outPathname);
            ZipOutputStream zipStream = new ZipOutputStream(fsOut);

            //default low
            if (compressionLevel < 0 || compressionLevel > 9) compressionLevel = 3;
            // A level outside 0 to 9 has already been reset to 3 by this point.
            zipStream.SetLevel(compressionLevel);
            zipStream.Password = password;
            // Entry names are cut after the folder and its separator; for example, folder
            // "C:\t\abc" gives offset 9, so "C:\t\abc\Sample.json" is stored as "Sample.json".
            int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);

            CompressFolder(folderName, zipStream, folderOffset, password != null);

            // Owning the stream makes closing the zip also close the output file.
            zipStream.IsStreamOwner = true;
            zipStream.Close();
        }

        /// <summary>
        /// Adds every file in the folder and, recursively, its subfolders, all using the same
        /// offset so entry names keep their relative subfolder paths.
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset, bool encrypted = false)
        {
            string[] files = Directory.GetFiles(path);

            foreach (string filename in files)
            {
                var fi = new FileInfo(filename);
                // folderOffset assumes every path here starts with the root folder passed to
                // ZipFolder, which holds because the recursion only goes into its subfolders.
                string entryName = filename.Substring(folderOffset); // Makes the name in zip based on the folder
                entryName = ZipEntry.CleanName(entryName); // Removes drive from name and fixes slash direction
                ZipEntry newEntry = new ZipEntry(entryName);
                newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity

                if (encrypted)
                {
                    // With a password, each entry is AES-256 encrypted rather than using the zip
                    // format's older encryption.
                    newEntry.AESKeySize = 256;
                }

                // The size is set before PutNextEntry so the entry header can record it.
                newEntry.Size = fi.Length;

                zipStream.PutNextEntry(newEntry);

                // Zip the file in buffered chunks
                // the "using" will close the stream even if an exception occurs
                byte[] buffer = new byte[4096];
                using (FileStream streamReader = File.OpenRead(filename))
                {
                    // Copies the file in 4096-byte chunks, so large files are not read into memory
                    // all at once.
                    StreamUtils.Copy(streamReader, zipStream, buffer);
                }
                zipStream.CloseEntry();
            }

            string[] folders = Directory.GetDirectories(path);

            foreach (string folder in folders)
            {
                // Subfolders are processed after the files of the current folder.
                CompressFolder(folder, zipStream, folderOffset, encrypted);
            }
        }
    }
}
