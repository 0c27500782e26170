/*
 * Exercises RecordHandler export and import and ReportGenerator's PDF output without their
 * dialogs. SetUp creates a fresh temporary folder for each test and TearDown deletes it with its
 * contents. Round-tripped records are compared by their serialized JSON text. Imports are also
 * checked to reject a file of the wrong kind or protection. The reports are reopened with PdfSharp
 * to count pages and read text operands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.Signatures;
using Torratra.Records;
using Torratra.Records.Resources;

namespace MiraCal.Tests
{
    /// <summary>
    /// Import, export and the PDF reports of PdfFileWriter, through RecordHandler and ReportGenerator
    /// without their dialogs.
    /// </summary>
    [TestFixture]
    public class RecordsTests
    {
        /// <summary>
        /// Set anew in SetUp for each test and deleted recursively in TearDown.
        /// </summary>
        private string _folder;

        [SetUp]
        public void CreateFolder()
        {
            _folder = Path.Combine(Path.GetTempPath(), "RecordsTests" + Guid.NewGuid());
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void DeleteFolder()
        {
            Directory.Delete(_folder, true);
        }

        private static BaseSignature Signature(int level)
        {
            // Created is offset by the level, so level one and level two signatures differ in time
            // as well as level.
            return new BaseSignature { SignatureId = Guid.NewGuid(), Created = 1700000000 + level, Level = level, User = Guid.NewGuid(), UserName = "qa" + level, Reason = "Approved", Comment = "ok" };
        }

        private static Sample NewSample()
        {
            // One result, a procedure and a level one signature make an export carry nested
            // objects as well as flat fields.
            var sample = new Sample { Name = "Ethanol", FirstWavenumber = 400, Intensities = new List<float> { 1.5f, 2.5f, 3.5f }, PValueResult = 0.42 };
            sample.Results.Add(new SampleResult { Name = "Ethanol USP", SourceLibraryName = "USP", ResultScore = 0.97f, Intensities = new List<float> { 1f, 2f, 3f } });
            sample.OperatingProcedure = new OperatingProcedure { Name = "OP 1" };
            sample.LevelOneSignatures.Add(Signature(1));
            return sample;
        }

        private static OperatingProcedure NewProcedure()
        {
            // Has signatures at both levels and one identification library, so exports and reports
            // have something in every section they write.
            var op = new OperatingProcedure { Name = "Incoming ethanol", Version = 2, Description = "Identify incoming ethanol drums" };
            op.AcquisitionMethod.IntegrationTime = 1.5f;
            op.Identification = new Identification { Libraries = new List<GuidVersion> { new GuidVersion { Id = Guid.NewGuid(), Version = 1, Name = "USP" } }, Threshold = 0.9 };
            op.LevelOneSignatures.Add(Signature(1));
            op.LevelTwoSignatures.Add(Signature(2));
            return op;
        }

        /// <summary>
        /// Exports the record, then imports it as a protected file through the given dialog filter:
        /// Item2 reports success, and Item1 must hold exactly one record.
        /// </summary>
        private T RoundTrip<T>(T record, string extension, string filter)
        {
            var handler = new RecordHandler();
            var path = Path.Combine(_folder, "record" + extension);
            Assert.IsFalse(handler.Export(record, path).IsAnError);
            var result = handler.ImportFiles<T>(new[] { path }, true, filter);
            Assert.AreEqual(true, result.Item2);
            Assert.AreEqual(1, result.Item1.Count);
            return result.Item1[0];
        }

        [Test]
        public void ExportThenImportReturnsEqualRecords()
        {
            var sample = NewSample();
            var library = new Library { Name = "USP", Version = 3 };
            library.Samples.Add(new LibrarySample(sample));
            var trainingSet = new Library { Name = "Ethanol set", TrainingSetModel = "{\"Mean\":1.0}" };
            var op = NewProcedure();

            // Comparing JSON text instead of references makes any field lost or changed in the
            // protected format fail the test.
            Assert.AreEqual(JsonTools.Serialize(sample), JsonTools.Serialize(RoundTrip(sample, RecordExtensions.Srmp, "Protected Sample (.srmp)|*.srmp")));
            Assert.AreEqual(JsonTools.Serialize(library), JsonTools.Serialize(RoundTrip(library, RecordExtensions.Lrmp, "Protected Library (.lrmp)|*.lrmp")));
            Assert.AreEqual(JsonTools.Serialize(trainingSet), JsonTools.Serialize(RoundTrip(trainingSet, RecordExtensions.Trmp, "Protected Training Set (.trmp)|*.trmp")));
            Assert.AreEqual(JsonTools.Serialize(op), JsonTools.Serialize(RoundTrip(op, RecordExtensions.Ormp, "Protected Operating Procedure (.ormp)|*.ormp;")));
        }

        [Test]
        public void ProtectedFileIsNotPlainText()
        {
            var path = Path.Combine(_folder, "op" + RecordExtensions.Ormp);
            new RecordHandler().Export(NewProcedure(), path);

            // The protected file must not show the procedure name as text, and must not open as a
            // zip without a key.
            StringAssert.DoesNotContain("Incoming ethanol", File.ReadAllText(path));
            Assert.IsEmpty(ZippingTools.ExtractZipFileToListOfTuples(path, null));
        }

        [Test]
        public void ImportOfTheWrongKindIsFalse()
        {
            var handler = new RecordHandler();
            var libraryPath = Path.Combine(_folder, "library" + RecordExtensions.Lrmp);
            handler.Export(new Library { Name = "USP" }, libraryPath);
            // A library export copied under the training set extension, so the kind check must
            // come from the content and not the extension.
            var renamed = Path.Combine(_folder, "library" + RecordExtensions.Trmp);
            File.Copy(libraryPath, renamed);
            var samplePath = Path.Combine(_folder, "sample" + RecordExtensions.Json);
            handler.Export(NewSample(), samplePath);

            // A file of the wrong kind gives false, and so does a plain JSON sample imported as
            // protected; the same JSON passes only when imported unprotected as a sample.
            Assert.AreEqual(false, handler.ImportFiles<Library>(new[] { renamed }, true, "Protected Training Set (.trmp)|*.trmp").Item2);
            Assert.AreEqual(false, handler.ImportFiles<Sample>(new[] { libraryPath }, true, "Protected Sample (.srmp)|*.srmp").Item2);
            Assert.AreEqual(false, handler.ImportFiles<Library>(new[] { samplePath }, false, "Library (.lrmp;.json;.lrm)|*.lrmp;*.json;*.lrm").Item2);
            Assert.AreEqual(false, handler.ImportFiles<Sample>(new[] { samplePath }, true, "Protected Sample (.srmp)|*.srmp").Item2);
            Assert.AreEqual(true, handler.ImportFiles<Sample>(new[] { samplePath }, false, "Sample (.srmp;.json)|*.srmp;*.json").Item2);
        }

        [Test]
        public void SampleExportedAsRmnImportsAsSample()
        {
            var handler = new RecordHandler();
            var path = Path.Combine(_folder, "ethanol" + RecordExtensions.Rmn);
            // Exporting to the rmn extension must succeed, and importing it back keeps the name
            // and intensities.
            Assert.IsFalse(handler.Export(NewSample(), path).IsAnError);

            var result = handler.ImportFiles<Sample>(new[] { path }, false, "RMN File (.rmn)|*.rmn");

            Assert.AreEqual(true, result.Item2);
            Assert.AreEqual("Ethanol", result.Item1[0].Name);
            CollectionAssert.AreEqual(new[] { 1.5f, 2.5f, 3.5f }, result.Item1[0].Intensities);
        }

        private static int PageCount(string path)
        {
            return PdfReader.Open(path, PdfDocumentOpenMode.Import).PageCount;
        }

        private static string PageText(string path)
        {
            var page = PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages[0];
            // Joins the string operands of every content operator with a bar, so adjacent text
            // pieces appear as Smart Tip|Tip 1.
            return string.Join("|", ContentReader.ReadContent(page).OfType<COperator>().SelectMany(o => o.Operands.OfType<CString>()).Select(c => c.Value));
        }

        [Test]
        public void AuditTrailArchiveOfManyEventsContinuesOnMorePages()
        {
            var path = Path.Combine(_folder, "audit.pdf");
            // 120 events of seven columns each, more than one page holds, so the archive must
            // continue onto further pages.
            var events = Enumerable.Range(0, 120).Select(i => new List<string> { "Sample", "SampleExported", "2026-12-13 10:00:" + i, "qa", "Quality Assurance", "M3-0042", "Sample " + i + " exported to a protected file" }).ToList();

            new ReportGenerator().PDFAuditTrailArchive(path, events);

            Assert.Greater(PageCount(path), 1);
        }

        [Test]
        public void OperatingProcedureReportIsWrittenWithSignatures()
        {
            var path = Path.Combine(_folder, "op.pdf");
            var op = NewProcedure();
            // SmartTip TipOne must print as Tip 1, and a 0.05 confidence interval as confidence 95
            // %, that is (1 − 0.05) × 100.
            op.AcquisitionMethod.SmartTip = (int)AttachmentTipTypes.TipOne;
            op.Verification = new Verification { TrainingSetName = "Ethanol set", Version = 1, ConfidenceInterval = 0.05 };
            // Both signature levels are turned into adapters for the report's signature section.
            var signatures = op.LevelOneSignatures.Concat(op.LevelTwoSignatures)
                .Select(s => new SignatureAdapter(s.Level, s.Created, s.User, s.UserName, s.Reason, s.Comment)).ToList();

            new ReportGenerator().PdfOperatingProcedureReport(op, path, new User { UserName = "qa", FullName = "Quality Assurance" }, signatures);

            Assert.AreEqual(1, PageCount(path));
            var text = PageText(path);
            StringAssert.Contains("confidence 95 %", text);
            StringAssert.Contains("Smart Tip|Tip 1", text);
        }

        [Test]
        public void SummaryReportOfSamplesIsWritten()
        {
            var path = Path.Combine(_folder, "summary.pdf");

            // The second sample has no results, and the summary must still fit on one page.
            new ReportGenerator().PDFMultiSampleReport(path, new List<SampleAdapter> { new SampleAdapter(NewSample()), new SampleAdapter(new Sample { Name = "Unmatched" }) });

            Assert.AreEqual(1, PageCount(path));
        }

        [Test]
        public void ReportStringsAreEmbeddedUnderTheirName()
        {
            // The report strings must load from their embedded resource.
            Assert.IsNotEmpty(ReportStrings.AuditTrailReportFileName);
        }
    }
}
