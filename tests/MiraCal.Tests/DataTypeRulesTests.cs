/*
 * Checks the rules that the compliance data types keep, through their public calls. It covers
 * turning a measured spectrum into a sample and back, and JSON round trips that must reproduce the
 * same text. It also covers RSA signatures over a SHA-1 hash of that JSON, name-based GUIDs,
 * adapters that report a signature level, JSON shape checks and procedure copying. The rest covers
 * library building, model text parsing, trimming of instrument replies and key-protected zip
 * archives. Most tests start from the sample that MeasuredSample builds, and the archive test
 * removes its temporary folder in a finally block even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.VirtualObjects.Signatures;
using Library = Torratra.DataTypes.Library.Library;
using LibrarySample = Torratra.DataTypes.Library.LibrarySample;
using Sample = Torratra.DataTypes.Sample.Sample;
using SampleAdapter = Torratra.DataTypes.Sample.SampleAdapter;
using SampleResult = Torratra.DataTypes.Sample.SampleResult;

namespace MiraCal.Tests
{
    /// <summary>
    /// Rules of the compliance data types that saving, signing, listing and syncing rest on.
    /// </summary>
    [TestFixture]
    public class DataTypeRulesTests
    {
        /// <summary>
        /// Builds one fully populated spectrum with a single correlation and converts it with
        /// ToSample, so each later assert can trace a sample field back to a known input value.
        /// </summary>
        private static Sample MeasuredSample()
        {
            var item = new SpectrumItem
            {
                Name = "Ethanol",
                Intensities = new List<float> { 1f, 4f, 9f },
                FirstWavenumber = 200,
                IntTime = 0.5,
                LaserPwr = 3,
                Averages = 2,
                Baselined = true,
                SerialNum = "M3-0042",
                LotId = "LOT7",
                AcquireDateTime = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc)
            };
            // ToSample turns this correlation into the sample's only result: the first test
            // expects Solvents as its source library and 0.97 back as MatchScore after the reverse
            // conversion.
            item.Correlations.Add(new CorrelationItem { Name = "Ethanol ref", SourceLibrary = "Solvents", MatchScore = 0.97f, Intensities = new List<float> { 1f, 2f } });
            return item.ToSample();
        }

        [Test]
        public void SpectrumBecomesSampleWithItsSettingsAndMatches()
        {
            Sample sample = MeasuredSample();

            // Conversion must give the sample a new, non-empty id.
            Assert.AreNotEqual(Guid.Empty, sample.SampleId);
            // The double IntTime 0.5 lands in the float IntegrationTime as 0.5f, and exact
            // equality holds because 0.5 is exactly representable in float.
            Assert.AreEqual(0.5f, sample.OperatingProcedure.AcquisitionMethod.IntegrationTime);
            Assert.AreEqual(3, sample.OperatingProcedure.AcquisitionMethod.LaserPower);
            Assert.IsTrue(sample.OperatingProcedure.PostProcessing.Baseline);
            Assert.AreEqual("M3-0042", sample.SampleSpectrometerData.SerialNumber);
            Assert.AreEqual("LOT7", sample.SampleMetaData.LotId);
            // Created holds Unix seconds computed by GlobalDateTime from the acquire time, not the
            // DateTime itself.
            Assert.AreEqual(new GlobalDateTime(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc)).UnixTime, sample.ComplianceMetaData.Created);
            Assert.AreEqual("Solvents", sample.Results.Single().SourceLibraryName);

            // On the way back IntTime is compared with a tolerance because it has passed through a
            // float.
            SpectrumItem back = sample.ToSpectrumItem();
            CollectionAssert.AreEqual(new[] { 1f, 4f, 9f }, back.Intensities);
            Assert.AreEqual(0.5, back.IntTime, 1e-6);
            Assert.AreEqual("M3-0042", back.SerialNum);
            Assert.AreEqual(0.97f, back.MatchScore);
        }

        [Test]
        public void SampleSurvivesTheDatabaseJsonRoundTripUnchanged()
        {
            Sample sample = MeasuredSample();
            // Fills each optional branch (p-value, identification with a versioned library, a
            // barcode with a lot-id substring match, a level one signature) so the round trip
            // covers nested objects as well as flat fields.
            sample.PValueResult = 0.42;
            sample.OperatingProcedure.Identification = new Identification { Threshold = 0.85 };
            sample.OperatingProcedure.Identification.Libraries.Add(new GuidVersion(Guid.NewGuid(), 4) { Name = "Solvents" });
            sample.OperatingProcedure.SelectionCriteria = new SelectionCriteria { SelectionBarcode = new Barcode { BarCode = "AB-12" } };
            sample.OperatingProcedure.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch = new SubStringMatch { StartIndex = 3, Length = 2 };
            // Converting this signature to a BaseSignature yields level 1, as the last assert
            // shows.
            sample.LevelOneSignatures.Add(new DbSampleLevelOneSignature(Guid.NewGuid(), Guid.NewGuid(), "jdoe", "Review", "ok", new byte[] { 1, 2 }, "<key/>").ToBaseSignature());

            string json = JsonTools.Serialize(sample);
            Sample back = JsonTools.Deserialize<Sample>(json);

            // Signatures are checked by hashing the stored JSON again, so it must come back the same.
            Assert.AreEqual(json, JsonTools.Serialize(back));
            Assert.AreEqual(sample.SampleId, back.SampleId);
            Assert.AreEqual(0.42, back.PValueResult);
            Assert.AreEqual(4, back.OperatingProcedure.Identification.Libraries.Single().Version);
            Assert.AreEqual(3, back.OperatingProcedure.SelectionCriteria.SelectionBarcode.LotId.SubStringMatch.StartIndex);
            Assert.AreEqual(1, back.LevelOneSignatures.Single().Level);
        }

        [Test]
        public void SignatureOverTheHashOfTheJsonVerifiesOnlyForTheSignedContent()
        {
            string key = Rsa.GetNewParameters();
            var library = new Library { Name = "Solvents" };
            // Signs the SHA-1 hash of the serialized library; verifying recomputes the hash from
            // the object as it is now, so renaming it makes the same signature fail.
            byte[] signed = Rsa.SignData(Sha1Key.ComputeHash(JsonTools.Serialize(library)), key);

            // GetNewParameters returns the private key text, and GetPublicProperties derives the
            // public part that verification needs.
            string publicKey = Rsa.GetPublicProperties(key);
            Assert.IsTrue(Rsa.VerifySignedData(Sha1Key.ComputeHash(JsonTools.Serialize(library)), signed, publicKey));
            library.Name = "Solvents changed";
            Assert.IsFalse(Rsa.VerifySignedData(Sha1Key.ComputeHash(JsonTools.Serialize(library)), signed, publicKey));
        }

        [Test]
        public void GuidFromStringIsStablePerName()
        {
            // GuidFromString is deterministic: the same name gives the same GUID, different names
            // give different ones, and even empty input gives a non-empty GUID.
            Assert.AreEqual(Sha1Key.GuidFromString("jdoe"), Sha1Key.GuidFromString("jdoe"));
            Assert.AreNotEqual(Sha1Key.GuidFromString("jdoe"), Sha1Key.GuidFromString("jdoe2"));
            Assert.AreNotEqual(Guid.Empty, Sha1Key.GuidFromString(string.Empty));
        }

        [Test]
        public void AdaptersShowTheirSourceAndSignatureLevel()
        {
            var op = new OperatingProcedure { Name = "Incoming", Version = 3 };
            // OpAdapter takes the procedure, the level one ids, the level two ids and the sync
            // flag; null lists report the Unsigned text, one level one id gives level 1, and ids
            // in both lists give level 2.
            var unsigned = new OpAdapter(op, null, null, true);
            var levelOne = new OpAdapter(op, new List<Guid> { Guid.NewGuid() }, new List<Guid>(), false);
            var levelTwo = new OpAdapter(op, new List<Guid> { Guid.NewGuid() }, new List<Guid> { Guid.NewGuid() }, false);

            Assert.AreEqual("Incoming", unsigned.Name);
            Assert.AreEqual(3, unsigned.Version);
            Assert.IsTrue(unsigned.Sync);
            Assert.AreEqual(DataTypesStrings.Unsigned, unsigned.Signed);
            Assert.AreEqual(1, levelOne.SignatureLevel);
            Assert.AreNotEqual(DataTypesStrings.Unsigned, levelOne.Signed);
            Assert.AreEqual(2, levelTwo.SignatureLevel);

            Sample sample = MeasuredSample();
            var sampleAdapter = new SampleAdapter(sample);
            Assert.AreEqual(sample.SampleId, sampleAdapter.SampleId);
            // A sample with no signatures reports NoSignifier, while a level two list alone, with
            // null level one, still gives level 2.
            Assert.AreEqual(Torratra.DataTypes.Sample.SignatureTypes.NoSignifier, sampleAdapter.SignatureLevel);
            Assert.AreEqual(2, new SampleAdapter(sample, null, new List<Guid> { Guid.NewGuid() }).SignatureLevel);
        }

        [Test]
        public void IsValidJsonStringAcceptsOnlyObjectsAndArrays()
        {
            // Only complete object or array text passes, with surrounding spaces allowed; a
            // truncated object, a bare word, a bare number, empty text and null are all rejected.
            Assert.IsTrue(JsonTools.IsValidJsonString("{\"FileType\":1,\"SyncNames\":[]}"));
            Assert.IsTrue(JsonTools.IsValidJsonString(" [1, 2] "));
            Assert.IsFalse(JsonTools.IsValidJsonString("{\"FileType\":1,"));
            Assert.IsFalse(JsonTools.IsValidJsonString("ERROR"));
            Assert.IsFalse(JsonTools.IsValidJsonString("42"));
            Assert.IsFalse(JsonTools.IsValidJsonString(string.Empty));
            Assert.IsFalse(JsonTools.IsValidJsonString(null));
        }

        [Test]
        public void OperatingProcedureCopyTakesTheNewStepsAndCopiesAbsentOnes()
        {
            var source = new OperatingProcedure { Name = "Incoming", Description = "Raw materials" };
            source.Verification = new Verification { TrainingSet = Guid.NewGuid(), ConfidenceInterval = 0.05 };
            source.PostProcessing = new PostProcessing { Baseline = true, CustomSubtractionName = "Vial" };
            var copy = new OperatingProcedure { Identification = new Identification() };

            // Copy takes every step from the source, so the copy's Identification becomes null
            // because the source has none. The source is changed after copying: the copy keeps
            // 0.05 while the source becomes 0.1, which proves it holds its own Verification.
            copy.Copy(source);
            source.Verification.ConfidenceInterval = 0.1;

            Assert.AreEqual("Raw materials", copy.Description);
            Assert.AreEqual(0.05, copy.Verification.ConfidenceInterval);
            Assert.IsNull(copy.Identification);
            Assert.AreEqual("Vial", copy.PostProcessing.CustomSubtractionName);
        }

        [Test]
        public void LibrarySampleTakesTheSpectrumAndLibraryBuildsForTheInstrument()
        {
            Sample sample = MeasuredSample();
            // The library sample takes the Baseline flag from the sample's post-processing, its id
            // and its three intensities, and the library's training set sample name matches the
            // added sample's name.
            var librarySample = new LibrarySample(sample);
            var library = new Library { Name = "Solvents" };
            library.Samples.Add(librarySample);

            Assert.AreEqual(ProcessingFlags.Baseline, librarySample.Processed);
            Assert.AreEqual(sample.SampleId, librarySample.SampleId);
            Assert.AreEqual(3, librarySample.IntensitiesCount);
            Assert.AreEqual("Ethanol", library.TrainingSetSampleName);

            // BuildInstrument returns UTF-8 bytes whose text holds both the library name and the
            // sample id.
            string xml = Encoding.UTF8.GetString(library.BuildInstrument());
            StringAssert.Contains("Solvents", xml);
            StringAssert.Contains(sample.SampleId.ToString(), xml);
        }

        [Test]
        public void ModelTextNamesTheSpectrometerType()
        {
            // Known model text maps to its SpectrometerType, and unknown text or null falls back
            // to Raman.
            Assert.AreEqual(SpectrometerType.QtAscend, "QT Ascend".GetSpectrometerType());
            Assert.AreEqual(SpectrometerType.MxOrf60, "MX-ORF 60".GetSpectrometerType());
            Assert.AreEqual(SpectrometerType.Raman, "Unknown 9".GetSpectrometerType());
            Assert.AreEqual(SpectrometerType.Raman, ((string)null).GetSpectrometerType());
        }

        [Test]
        public void RxValidateCutsTheFramingAndRejectsShortReplies()
        {
            var rx = new RxValidate();
            string value;

            // The two numbers skip characters at the start and cut them from the end: the
            // 17-character reply loses its last 5, leaving the 12 characters of the two lines.
            Assert.IsTrue(rx.RxSubstring("lib1\r\nlib2\r\nOK>\r\n", 0, 5, out value));
            Assert.AreEqual("lib1\r\nlib2\r\n", value);
            // The 12-character reply loses its last 4 characters, leaving the 8 characters of
            // Solvents.
            Assert.IsTrue(rx.RxSubstring("Solvents(E)\u0016", 0, 4, out value, true));
            Assert.AreEqual("Solvents", value);
            // A 2-character reply is shorter than the 5 to cut, so it fails.
            Assert.IsFalse(rx.RxSubstring("OK", 0, 5, out value));
            // Cutting 5 from a 5-character reply leaves nothing; the last flag decides whether
            // that empty result counts as failure (true) or success (false).
            Assert.IsFalse(rx.RxSubstring("OK>\r\n", 0, 5, out value, true));
            Assert.IsTrue(rx.RxSubstring("OK>\r\n", 0, 5, out value, false));

            float time;
            // Skipping 2 at each end of the reply leaves 0.250, which parses to 0.25f.
            rx.RxParseFloat("> 0.250\r\n", 2, 2, out time);
            Assert.AreEqual(0.25f, time);
            int count;
            // An unparsable remainder leaves the count at 0.
            rx.RxParseI32("> x\r\n", 2, 2, out count, false);
            Assert.AreEqual(0, count);
        }

        [Test]
        public void ProtectedArchiveEntriesComeBackByNameAndBadArchivesGiveNone()
        {
            // A GUID-named folder keeps runs from sharing files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                string info = Path.Combine(folder, "info.txt");
                string eeprom = Path.Combine(folder, "eeprom.bin");
                File.WriteAllText(info, "M3");
                File.WriteAllBytes(eeprom, new byte[] { 7, 8, 9 });
                string zip = Path.Combine(folder, "package.zip");
                ZippingTools.ZipFiles(new[] { info, eeprom }, zip, true, "Debug Data");

                // Opened with the firmware package key, the entries come back in zipping order
                // under their bare file names, each with its bytes.
                var entries = ZippingTools.ExtractZipFileToListOfTuples(zip, SecurityStrings.FirmwarePackage);
                Assert.AreEqual(new[] { "info.txt", "eeprom.bin" }, entries.Select(e => e.Item1).ToArray());
                CollectionAssert.AreEqual(new byte[] { 7, 8, 9 }, entries[1].Item2);

                // A wrong key or a missing file yields an empty list instead of an exception.
                Assert.IsEmpty(ZippingTools.ExtractZipFileToListOfTuples(zip, "wrong key"));
                Assert.IsEmpty(ZippingTools.ExtractZipFileToListOfTuples(Path.Combine(folder, "missing.zip"), null));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
