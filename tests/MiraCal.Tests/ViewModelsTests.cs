/*
 * Checks that CommandControllerFactory.LoadSettings reads back settings saved with JsonTools, and
 * gives default values when the file is malformed or absent. Each test runs in its own temporary
 * folder, created before and deleted after.
 */
using System;
using System.IO;
using NUnit.Framework;
using Torratra.Common;
using Torratra.DataTypes.UserSettings;
using Torratra.ViewModels;

namespace MiraCal.Tests
{
    /// <summary>
    /// The start's reading of the settings files (CommandControllerFactory), below the views.
    /// </summary>
    [TestFixture]
    public class ViewModelsTests
    {
        private string _folder;

        [SetUp]
        public void CreateFolder()
        {
            // The GUID suffix keeps repeated or parallel runs from sharing a folder.
            _folder = Path.Combine(Path.GetTempPath(), "ViewModelsTests" + Guid.NewGuid());
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void DeleteFolder()
        {
            Directory.Delete(_folder, true);
        }

        [Test]
        public void SavedSettingsAreReadAtStartAndMissingOrBrokenFilesGiveTheDefaults()
        {
            var file = Path.Combine(_folder, "UserSettings.json");
            var saved = new UserSettings();
            // The saved value must differ from the default, or the first assertion would pass
            // without the file being read.
            saved.AcquisitionSettings.LaserPower = 3;
            JsonTools.SerializeFile(saved, file);

            Assert.That(CommandControllerFactory.LoadSettings<UserSettings>(file).AcquisitionSettings.LaserPower,
                Is.EqualTo(3));

            var defaults = new UserSettings().AcquisitionSettings.LaserPower;
            // Malformed JSON makes reading fail, so the expected result is the default captured
            // just above.
            File.WriteAllText(file, "{ not json");
            Assert.That(CommandControllerFactory.LoadSettings<UserSettings>(file).AcquisitionSettings.LaserPower,
                Is.EqualTo(defaults));
            // No file of this name is ever written, which covers the missing-file case.
            Assert.That(CommandControllerFactory.LoadSettings<SpecializedDevicesSettings>(
                Path.Combine(_folder, "SpecializedDevices.json")).ProfilerSettings, Is.Not.Null);
        }
    }
}
