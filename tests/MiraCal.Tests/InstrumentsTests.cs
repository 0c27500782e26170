/*
 * Runs the instrument layer against the built-in demo device. SetUp connects a fresh Spectrometer
 * before every test and TearDown disconnects and disposes it, so each test starts from a new
 * connection. Several tests check what was sent by reading the device log through DeviceLog, which
 * downloads it into a temporary file. Tests that need device-specific calls cast the acquisition
 * object to Linux, and the service-portal tests go through SpectrometerController.Current instead
 * of the field.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Controller;
using Torratra.Instruments.Devices;

namespace MiraCal.Tests
{
    /// <summary>
    /// The instrument jobs on the program's own demo device, opened by the port name "Demo".
    /// </summary>
    [TestFixture]
    public class InstrumentsTests
    {
        /// <summary>
        /// The connected instance for the running test; SetUp replaces it before each test and
        /// TearDown disposes it afterwards.
        /// </summary>
        private Spectrometer _spectrometer;

        [SetUp]
        public async Task Connect()
        {
            _spectrometer = new Spectrometer { ComPort = Spectrometer.DemoPort };
            var err = await _spectrometer.Connect(new SpecializedDevicesSettings(), false);
            // The error text is passed as the assert message, so a failed connect reports why it
            // failed.
            Assert.IsFalse(err.IsAnError, err.ErrorMessage);
        }

        [TearDown]
        public async Task Disconnect()
        {
            // Disconnect is awaited and checked before Dispose, so the connection is closed before
            // the object's resources are released.
            await _spectrometer.Disconnect(true);
            Assert.IsFalse(_spectrometer.IsConnected);
            _spectrometer.Dispose();
        }

        [Test]
        public void ConnectReadsTheIdentity()
        {
            Assert.IsTrue(_spectrometer.IsConnected);
            Assert.AreEqual("Demo Spectrometer", _spectrometer.DeviceModelName);
            Assert.AreEqual("FakeSerialNumber", _spectrometer.DeviceSerialNumber);
            Assert.AreEqual(new Version(2, 29), _spectrometer.MqxVersion);
            // The Linux casts in the later tests rely on this type.
            Assert.IsInstanceOf<Linux>(_spectrometer._iAcquisition);
        }

        [Test]
        public void ServicePortalLoadsTheDeviceInformation()
        {
            var information = SpectrometerController.Current.LoadInformation();

            Assert.AreEqual("FakeSerialNumber", information.SerialNumber);
            Assert.AreEqual(new Version(0, 40), information.A5Version);
            Assert.AreEqual("3B", information.LaserClass);
            Assert.AreEqual(2300, information.UpperRange);
            Assert.AreEqual("0.85", information.CorrThreshold);
        }

        [TestCase(false)]
        [TestCase(true)]
        public async Task AcquisitionReturnsTheDeviceSpectrum(bool matching)
        {
            // The error returned by the initiate step is handed to the start step, so a failure in
            // the first step carries into the second.
            var err = await _spectrometer.InitiateAcquisition(new ERR(false), 1, "Off", true, true, false, false, 1, 0, 0.2, 5);
            err = await _spectrometer.StartAcquisition(err, matching);

            Assert.IsFalse(err.IsAnError, err.ErrorMessage);
            // The demo answers with the intensities from its embedded resource, which
            // ResourceIntensities reads independently for comparison.
            CollectionAssert.AreEqual(ResourceIntensities(), _spectrometer.LastStoredAcquisition.Intensities);
            // The log holds the commands the demo received, so this checks what the acquisition
            // actually sent.
            StringAssert.Contains("int_time max 5", await DeviceLog());

            // A start handed an earlier error sends nothing and keeps that error.
            err = new ERR(false);
            err.SetError(ErrorCodeEnum.ActionAborted);
            err = await _spectrometer.StartAcquisition(err, matching);
            Assert.AreEqual(ErrorCodeEnum.ActionAborted, err.ErrorCode);
            // The first start in this test stored an acquisition, so a start handed an error also
            // leaves the stored acquisition null.
            Assert.IsNull(_spectrometer.LastStoredAcquisition);
        }

        [Test]
        public async Task FirmwareUpdateWithoutAVcommImageStopsBeforeTheReboot()
        {
            var linux = (Linux)_spectrometer._iAcquisition;
            // The MQX image path is set to the embedded resource name and the Vcomm path to empty,
            // so the log below shows only the first upload going out.
            linux.MqxFirmwareFilePath = "Torratra.Instruments.Devices.JSON.txt";
            linux.VcommFirmwareFilePath = string.Empty;

            var err = await linux.UpdateDeviceFirmware(new ERR(false));

            Assert.IsTrue(err.IsAnError);
            var log = await DeviceLog();
            StringAssert.Contains("upload /media/mmcblk0p1/TorraTra_Vybrid.bin", log);
            StringAssert.DoesNotContain("upload /media/mmcblk0p1/VCOMM_ProcessorCPP", log);
            StringAssert.DoesNotContain("reboot", log);
        }

        [Test]
        public void EncryptedLibraryUploadStopsAtAFailedClearAndNeedsALibraryBeforeItsNames()
        {
            var linux = (Linux)_spectrometer._iAcquisition;
            // A random folder under the temp path keeps the two files apart from other runs, and
            // the finally block removes it with its contents.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                var library = Path.Combine(folder, "lib.srd");
                var names = Path.Combine(folder, "lib.txt");
                File.WriteAllBytes(library, new byte[] { 1, 0xA1, 0 });
                File.WriteAllText(names, "Library");

                // Names file first, library second: the call refuses with InvalidInputData instead
                // of UploadLibrary, so the order is checked before any upload is tried.
                var err = linux.UploadEncryptedLibrary(new[] { names, library });
                Assert.AreEqual(ErrorCodeEnum.InvalidInputData, err.ErrorCode);
                Assert.AreNotEqual(ErrorCodeEnum.UploadLibrary, err.ErrorCode);

                // The demo knows no "del" in the library tree, so the clear fails and nothing is
                // uploaded after it.
                Assert.IsTrue(linux.UploadEncryptedLibrary(new[] { library, names }).IsAnError);
                // The test method is synchronous, so the log task is waited on with Result.
                StringAssert.DoesNotContain("upload /torratra/stjapan", DeviceLog().Result);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Test]
        public void SyncAddGetDeleteRoundTrip()
        {
            // The sync calls on this object return their results directly, without awaiting.
            var northFork = ((Linux)_spectrometer._iAcquisition).NorthFork;
            var payload = "{\"Name\":\"Op A\",\"Version\":3}";

            Assert.IsFalse(northFork.SyncAdd(SyncCommandType.OperatingProcedures, "a1b2", payload).IsAnError);
            // A get without a name answers with a JSON listing in Response; a get with a name
            // answers with the stored bytes in Data.
            var listing = JsonConvert.DeserializeObject<SyncFile>(northFork.SyncGet(SyncCommandType.OperatingProcedures).Response);
            Assert.AreEqual(SyncCommandType.OperatingProcedures, listing.FileType);
            Assert.AreEqual("a1b2", listing.SyncNames.Single().Name);
            // The listing reports the payload's Version 3 as the string "3".
            Assert.AreEqual("3", listing.SyncNames.Single().Version);
            Assert.AreEqual(payload, Encoding.UTF8.GetString(northFork.SyncGet(SyncCommandType.OperatingProcedures, "a1b2").Data));

            Assert.IsFalse(northFork.SyncDelete(SyncCommandType.OperatingProcedures, "a1b2").IsAnError);
            listing = JsonConvert.DeserializeObject<SyncFile>(northFork.SyncGet(SyncCommandType.OperatingProcedures).Response);
            Assert.IsEmpty(listing.SyncNames);
            // After the delete, fetching the same name is an error rather than an empty result.
            Assert.IsTrue(northFork.SyncGet(SyncCommandType.OperatingProcedures, "a1b2").Error.IsAnError);
        }

        [Test]
        public async Task UnknownCommandGivesInvalidCommand()
        {
            var err = await _spectrometer.SendGenericCommand("no such command");

            Assert.AreEqual(ErrorCodeEnum.InvalidCommmand, err.ErrorCode);
        }

        [Test]
        public void ServicePortalSetsSerialAndLaserClassThatTheDeviceThenReports()
        {
            // Works through the shared controller, not the spectrometer field of this fixture.
            var controller = SpectrometerController.Current;

            Assert.IsTrue(controller.SetSerialNumber("0042"));
            Assert.IsTrue(controller.SetLaserClass(1));
            var information = controller.LoadInformation();

            Assert.AreEqual("0042", information.SerialNumber);
            // The laser class is set as the number 1 and reported back as the string "1".
            Assert.AreEqual("1", information.LaserClass);
        }

        [Test]
        public void ServicePortalVerifiesTheCalibrationOnNinePeaks()
        {
            var calibration = SpectrometerController.Current.VerifyCalibration();

            Assert.AreEqual(9, calibration.Peaks.Count);
            // The third of the nine peaks is checked for its found position and its delta, each
            // within 0.001.
            Assert.AreEqual(1001.6f, calibration.Peaks[2].Found, 0.001f);
            Assert.AreEqual(0.2f, calibration.Peaks[2].Delta, 0.001f);
        }

        [Test]
        public async Task DownloadLogFilesWritesTheDeviceLogAndAnswersTrueOnFailure()
        {
            var file = Path.GetTempFileName();
            try
            {
                // False from DownloadLogFiles means success, as the test name states for the
                // failure case.
                Assert.IsFalse(await _spectrometer.DownloadLogFiles(file));
                StringAssert.Contains("software serial", File.ReadAllText(file));

                // The demo answers no "downloadsha1", so no log can be read.
                ((Linux)_spectrometer._iAcquisition).UseSha1 = true;
                Assert.IsTrue(await _spectrometer.DownloadLogFiles(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Every command the demo device was sent, read through the log download.
        /// </summary>
        private async Task<string> DeviceLog()
        {
            // Each call gets its own temp file; the text is read before the finally block deletes
            // it.
            var file = Path.GetTempFileName();
            try
            {
                Assert.IsFalse(await _spectrometer.DownloadLogFiles(file));
                return File.ReadAllText(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static float[] ResourceIntensities()
        {
            // The same resource name the firmware test uses as an image path.
            using (var stream = typeof(Spectrometer).Assembly.GetManifestResourceStream("Torratra.Instruments.Devices.JSON.txt"))
            using (var reader = new StreamReader(stream))
            {
                // Only the first entry's intensities are used, converted to float so they compare
                // against the float lists the device returns.
                return JArray.Parse(reader.ReadToEnd())[0]["Intensities"].Select(v => (float)v).ToArray();
            }
        }

        [Test]
        public async Task RecentAcquisitionIsListedDownloadedAndDeletedOnOneFolder()
        {
            // A name that climbs out of the user spectra folder is refused before a command is sent.
            var err = await _spectrometer.DeleteLibrary(new ERR(false), "Imported_From_Instrument/../../../etc");
            Assert.AreEqual(ErrorCodeEnum.FilePathInvalid, err.ErrorCode);

            err = await _spectrometer.ListUserLibraryContents(new ERR(false), "Imported_From_Instrument");
            // Single also asserts that the folder lists exactly one file.
            var file = _spectrometer.CurrentUserLibraryContents.Single();
            // Each call takes the previous error, so a failed listing carries through to the
            // download and its assert.
            err = await _spectrometer.DownloadUserSpectra(err, "Imported_From_Instrument", file);
            Assert.IsFalse(err.IsAnError, err.ErrorMessage);
            CollectionAssert.AreEqual(ResourceIntensities(), _spectrometer.LastDownloadedSpectraList.Single().Intensities);

            // Deleting ".recent" empties the Imported_From_Instrument listing that follows.
            err = await _spectrometer.DeleteLibrary(err, ".recent");
            err = await _spectrometer.ListUserLibraryContents(err, "Imported_From_Instrument");
            Assert.IsFalse(err.IsAnError, err.ErrorMessage);
            Assert.IsEmpty(_spectrometer.CurrentUserLibraryContents);
        }
    }
}
