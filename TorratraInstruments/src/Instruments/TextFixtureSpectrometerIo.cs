/*
 * Runs hardware tests against a spectrometer on the first valid virtual COM port, checking which
 * libraries it lists after library archives and access files of format version 1 or 3 are put on
 * it. Each test connects, threads one error object through successive device calls, asserts on the
 * library version or the library count, then disconnects. The two upload tests install an archive
 * with its matching access file and expect two entries. The others delete the stored access file,
 * confirm the library version already on the device, and upload a different access file. They
 * expect two entries only when the access file's version matches the library's and its name
 * carries 901.
 */
using System.Collections.Generic;
using NUnit.Framework;
using Torratra.DataTypes;
using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Devices;

namespace Instruments
{
    /// <summary>
    /// The tests share no fields; each builds its own Spectrometer, so the only state they share is
    /// what is stored on the device.
    /// </summary>
    [TestFixture]
    public class TextFixtureSpectrometerIo
    {
        /// <summary>
        /// Reinstalls the version-3 test archive, which the later V3 tests expect to find on the
        /// device.
        /// </summary>
        [Test]
        public async void V3ClearDirectoryAndUploadLibrary()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            // The list is filled through the out parameter; when it is empty the test returns
            // before any assertion and so passes without hardware.
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            // The err from Connect is passed into each following call and replaced by its result,
            // carrying the error state through the sequence.
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            // The archive is uploaded first and its access file after it, and the listing then
            // expects two entries.
            err = await spectrometer.UploadWysriLibrary(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V3_Test_Library.zip");
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V3_AccessFile_901-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            // StjLibraryList is read only after ListStjLibraries, which this sequence uses to fill
            // it.
            Assert.AreEqual(2, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// Installs no library; the version assertion requires a version-3 library already on the
        /// device, such as the one left by V3ClearDirectoryAndUploadLibrary.
        /// </summary>
        [Test]
        public async void V3LibrayV3AccessFileCorrectSerialNumberBakDeleted()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("3", spectrometer.StjLibraryVersion);
            // Deleting the stored access file first leaves the uploaded file as the only one the
            // listing can reflect.
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V3_AccessFile_901-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            // A version-3 access file named 901 on a version-3 library is expected to list two
            // entries.
            Assert.AreEqual(2, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// Same steps with the delete done before the version check; the 902 access file is
        /// expected to list nothing.
        /// </summary>
        [Test]
        public async void V3LibraryV3AccessFileIncorrectSerialNumberBakDeleted()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("3", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V3_AccessFile_902-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(0, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// A version-1 access file on a version-3 library is expected to list nothing, even with
        /// the 901 name.
        /// </summary>
        [Test]
        public async void V3LibraryV1AccessFileCorrectSerialNumber()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("3", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V1_AccessFile_901-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(0, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// Both the version mismatch and the 902 name apply here, and again no entries are
        /// expected.
        /// </summary>
        [Test]
        public async void V3LibraryV1AccessFileIncorrectSerialNumber()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("3", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V1_AccessFile_902-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(0, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// Mirrors the V3 upload test with the version-1 archive and version-1 901 access file; the
        /// following V1 tests assert version "1", so they need this library on the device.
        /// </summary>
        [Test]
        public async void V1ClearDirectoryAndUploadLibrary()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.UploadWysriLibrary(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V1_Test_Library.zip");
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V1_AccessFile_901-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(2, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// The assertion of version "1" requires the version-1 library, and a version-3 access file
        /// on it is expected to list nothing.
        /// </summary>
        [Test]
        public async void V1LibrayV3AccessFileCorrectSerialNumber()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("1", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V3_AccessFile_901-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(0, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// A version-3 access file named 902 on the version-1 library is expected to list nothing.
        /// </summary>
        [Test]
        public async void V1LibraryV3AccessFileIncorrectSerialNumber()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("1", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V3_AccessFile_902-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(0, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// The matching version-1 access file named 901 is expected to list two entries, the
        /// counterpart of the version-3 case.
        /// </summary>
        [Test]
        public async void V1LibraryV1AccessFileCorrectSerialNumber()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("1", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V1_AccessFile_901-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(2, spectrometer.StjLibraryList.Count);
            await spectrometer.Disconnect(true);
        }

        /// <summary>
        /// With matching version 1 but the 902 access file, the expected count is zero, so the name
        /// alone changes the result.
        /// </summary>
        [Test]
        public async void V1LibraryV1AccessFileIncorrectSerialNumber()
        {
            var spectrometer = new Spectrometer();
            List<string> comList;
            VComSelector.GetValidComList(out comList);
            if (comList.Count < 1)
            {
                return;
            }

            spectrometer.ComPort = comList[0];
            var err = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            err = await spectrometer.SendGenericCommand("del /torratra/stjapan/access_file.acc");
            err = await spectrometer.GetStjLibraryVersion(err);
            Assert.AreEqual("1", spectrometer.StjLibraryVersion);
            err = await spectrometer.UploadAccessFile(err, @"C:\Local_Drive\_Dev\Peak\Instruments\TestFixtureFiles\V1_AccessFile_902-3333.acc");
            err = await spectrometer.ListStjLibraries(err);
            Assert.AreEqual(0, spectrometer.StjLibraryList.Count);
            // Each test disconnects at its end, so the next test opens its own connection on the
            // same port.
            await spectrometer.Disconnect(true);
        }
    }
}
