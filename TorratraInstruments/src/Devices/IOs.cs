/*
 * Declares the device operations for files and libraries: uploading an access file, updating
 * firmware, managing several kinds of spectral library (listing, enabling or disabling, uploading,
 * renaming and deleting), and downloading spectra and logs. Each method is asynchronous, takes an
 * ERR and returns a Task<ERR>, so no call returns data directly. Alongside these calls the
 * interface carries settable list, path, version and string-builder properties.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torratra.DataTypes;
using System;
using System.Text;

namespace Torratra.Instruments.Devices
{
    public interface IOs
    {
        Task<ERR> UploadAccessFile(ERR err, byte[] byteArray);
        Task<ERR> UpdateDeviceFirmware(ERR err);
        Task<ERR> EnableDisableStjLibrary(ERR err, EnableDisable enableDisable, string libraryName);

        Task<ERR> ListStjLibraries(ERR err);

        Task<ERR> UploadUserLibrarySpectra(ERR err, byte[] byteArray, string libraryName, string spectraName);
        Task<ERR> RenameLibrary(ERR err, string oldLibraryName, string newLibraryName);
        Task<ERR> DeleteLibrary(ERR err, string libraryName);
        Task<ERR> ListUserLibraries(ERR err);
        Task<ERR> ListUserLibraryContents(ERR err, string libraryName);
        Task<ERR> EnableDisableUserLibrary(ERR err, EnableDisable enableDisable, string libraryName);
        Task<ERR> DownloadSpectrum(ERR err);
        /// <summary>
        /// Takes two separate byte images, the first for MQX and the second for vcomm, in that
        /// parameter order.
        /// </summary>
        Task<ERR> UpdateLinuxMqxFirmware(ERR err, byte[] mqxByteArray, byte[] vcommByteArray);
        List<string> StjLibraryList { get; set; }
        List<string> WysriLibraryList { get; set; }
        List<string> EnabledUserLibraryList { get; set; }
        List<string> DisabledUserLibraryList { get; set; }
        string SpectraDownloadFilePath { get; set; }
        List<SpectrumItem> LastDownloadedSpectraList { get; set; }
        List<string> CurrentUserLibraryContents { get; set; }
        string MqxFirmwareFilePath { get; set; }
        string VcommFirmwareFilePath { get; set; }
        Version MqxFirmwareVersion { get; set; }
        Version VcommFirmwareVersion { get; set; }
        Version KernelFirmwareVersion { get; set; }
        /// <summary>
        /// UploadUserLibrarySpectra takes bytes that are already in memory, but this method takes a
        /// sequence of file paths, so the implementation reads the files itself.
        /// </summary>
        Task<ERR> UploadEncryptedLibrary(ERR err, IEnumerable<string> filePathList);
        Task<ERR> ListWysriLibraries(ERR err);
        Task<ERR> DownloadLogFiles(ERR err);
        StringBuilder CombinedLogFiles { get; set; }
        Task<ERR> EnableDisableWysriLibrary(ERR err, EnableDisable enableDisable, string libraryName);
        Task<ERR> GetStjLibraryVersion(ERR err);
        string StjLibraryVersion { get; set; }
    }
}
