/*
 * Exercises the compliance database through the query objects of DatabaseManager, calling them in
 * the order the controllers do. Setup deletes the database file and then builds a new manager, so
 * each test starts with no rows of its own. The tests that version an object archive the row first
 * and then add it as the current row, and they read the archive back to count versions. SaveSample
 * follows the same order for a sample at version 1 and returns its id, so the signature test has
 * rows to attach signatures to.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Sql;
using Torratra.Compliance.SQL;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace MiraCal.Tests
{
    /// <summary>
    /// The compliance database through its query objects, used the way the controllers use them,
    /// each test on a new database file.
    /// </summary>
    [TestFixture]
    public class ComplianceDatabaseTests
    {
        /// <summary>
        /// The tests rely on this being the file the manager writes: setup deletes it to start
        /// empty, and the first test checks it exists after an add.
        /// </summary>
        private static readonly string _databaseFile = Path.Combine(SqlStrings.DatabaseLocation(), SqlStrings.DatabaseFileName);

        private DatabaseManager _db;

        [SetUp]
        public void NewDatabase()
        {
            // File.Delete does not throw when the file is missing, so the first run needs no
            // special case; it must come before the manager is built below.
            File.Delete(_databaseFile);
            _db = new DatabaseManager();
        }

        [Test]
        public void DatabaseIsCreatedOnFirstUseAndReopenedWithItsData()
        {
            var saved = new DbEvents(EventType.Sample, EventAction.SampleSaved, "admin", "SN1", "details");
            Assert.That(_db.EventsQuery.Add(saved));
            Assert.That(File.Exists(_databaseFile));

            // A second manager on the same file reads back what the first one wrote.
            var reopened = new DatabaseManager();
            var read = reopened.EventsQuery.GetAll().Single();
            // Comparing two arrays of fields element by element reports which field differs if one
            // does.
            Assert.That(new object[] { read.EventId, read.Type, read.Action, read.Created, read.UserName, read.DeviceSerialNum, read.Details },
                Is.EqualTo(new object[] { saved.EventId, EventType.Sample, EventAction.SampleSaved, saved.Created, "admin", "SN1", "details" }));

            // The first account: the administrator, with the README's password already expired.
            var admin = reopened.UsersQuery.GetAll().Single();
            // The administrator's id comes from the user name through Sha1Key, so "admin" always
            // maps to the same id; the controller tests look it up the same way.
            Assert.That(admin.UserId, Is.EqualTo(Sha1Key.GuidFromString("admin")));
            Assert.That(admin.GroupId, Is.EqualTo((int)Users.GroupValue.Admin));
            Assert.That(admin.Enabled);
            Assert.That(admin.PasswordHash, Is.EqualTo(Sha1Key.GetHash("ChangeMe!1")));
            Assert.That(admin.PasswordChanged, Is.EqualTo(0));
            // A limit of three failed log ins is the default the controller tests count down
            // against to disable the account.
            Assert.That(reopened.UsersQuery.GetPasswordConfiguration().LoginAttempts, Is.EqualTo(3));
        }

        [Test]
        public void ObjectSavedChangedAndSavedAgainHasTwoArchivedVersionsAndTheHighestIsCurrent()
        {
            var query = _db.LibraryQuery;
            var library = new Library { Name = "Solvents" };

            // Create, as LibraryController.Create does.
            var created = library.ToDbLibrary();
            // The same event id goes in the row and as the archive's argument; the archived copy
            // is later checked to carry it.
            created.EventId = Guid.NewGuid();
            // Archiving before adding gives the archive its first version; an empty comment is
            // passed on creation.
            Assert.That(query.ArchiveLibrary(created, created.EventId, string.Empty));
            Assert.That(query.Add(created));

            // Update with a comment, the version counted from the archive.
            library.Name = "Solvents B";
            // Next version is the highest archived one plus one: with only version 1 archived this
            // gives 2. Last() would throw on an empty archive, so creation must archive first.
            library.Version = query.GetAllArchivedById(library.Id).OrderBy(x => x.Version).Last().Version + 1;
            // The stored row is brought up to the edited library, carrying the new name and the
            // version counted above.
            var updated = query.Get(library.Id).SyncLibrary(library);
            updated.EventId = Guid.NewGuid();
            Assert.That(query.ArchiveLibrary(updated, updated.EventId, "renamed"));
            Assert.That(query.Add(updated));

            var archived = query.GetAllArchivedById(library.Id).ToList();
            // Is.EqualTo on sequences checks order, so the archive comes back as 1 then 2.
            Assert.That(archived.Select(x => x.Version), Is.EqualTo(new[] { 1, 2 }));
            Assert.That(archived.Last().Comment, Is.EqualTo("renamed"));
            Assert.That(archived.Last().EventId, Is.EqualTo(updated.EventId));
            // Single() shows the second Add left one current row rather than adding another.
            var current = query.GetAll().Single();
            Assert.That(current.Version, Is.EqualTo(2));
            Assert.That(current.ToLibrary().Name, Is.EqualTo("Solvents B"));
        }

        [Test]
        public void SignaturesComeBackWithTheirParentAndAreGoneAfterWithdrawal()
        {
            var samples = _db.SampleQuery;
            var signatures = _db.SampleSignatureQuery;
            // A second signed sample shows that withdrawing from one leaves the other's signatures
            // alone.
            var signed = SaveSample("signed");
            var other = SaveSample("other");

            // Signing, as SampleController.SignSampleLevelOne/Two do.
            var one = new DbSampleLevelOneSignature(Guid.NewGuid(), Guid.NewGuid(), "jdoe", "reviewed", "ok", new byte[] { 1, 2, 3 }, "key");
            var two = new DbSampleLevelTwoSignature(Guid.NewGuid(), Guid.NewGuid(), "boss", "approved", "", new byte[] { 4 }, "key");
            var otherOne = new DbSampleLevelOneSignature(Guid.NewGuid(), Guid.NewGuid(), "jdoe", "reviewed", "", new byte[] { 5 }, "key");
            var row = samples.Get(signed);
            // The signature rows are stored through their own query before the sample row lists
            // them; with && level two is not added if level one fails.
            Assert.That(signatures.AddLevelOne(one) && signatures.AddLevelTwo(two));
            row.LevelOneSignatures.Add(one);
            row.LevelTwoSignatures.Add(two);
            // The level is set on the row by hand and read back after the save.
            row.SignatureLevel = 2;
            Assert.That(samples.SaveFlush(row));
            var otherRow = samples.Get(other);
            Assert.That(signatures.AddLevelOne(otherOne));
            otherRow.LevelOneSignatures.Add(otherOne);
            Assert.That(samples.SaveFlush(otherRow));

            // Reading the row again checks what was saved, not the object still held in memory.
            row = samples.Get(signed);
            Assert.That(row.SignatureLevel, Is.EqualTo(2));
            Assert.That(row.LevelOneSignatures.Single().SignatureId, Is.EqualTo(one.SignatureId));
            Assert.That(row.LevelOneSignatures.Single().SignedHashValue, Is.EqualTo(one.SignedHashValue));
            Assert.That(row.LevelTwoSignatures.Single().UserName, Is.EqualTo("boss"));

            // Withdrawal, as SampleController.WithdrawAllSignatures does.
            var sigOne = row.LevelOneSignatures.Single();
            var sigTwo = row.LevelTwoSignatures.Single();
            // For each level the signature leaves the row's list, the row is saved, then the
            // signature row is removed; && skips the removal if the save fails.
            row.LevelOneSignatures.Remove(sigOne);
            Assert.That(samples.SaveFlush(row) && signatures.RemoveLevelOne(sigOne));
            row.LevelTwoSignatures.Remove(sigTwo);
            Assert.That(samples.SaveFlush(row) && signatures.RemoveLevelTwo(sigTwo));

            row = samples.Get(signed);
            Assert.That(row.LevelOneSignatures, Is.Empty);
            Assert.That(row.LevelTwoSignatures, Is.Empty);
            Assert.That(samples.Get(other).LevelOneSignatures.Single().SignatureId, Is.EqualTo(otherOne.SignatureId));
        }

        [Test]
        public void EventsRangeReturnsOnlyTheEventsInsideTheRange()
        {
            foreach (var created in new long[] { 1000, 2000, 3000, 4000 })
            {
                // Created is given explicitly, and the details hold the same number as text.
                _db.EventsQuery.Add(new DbEvents(Guid.NewGuid(), EventType.Audit, EventAction.SyncDevice, created, string.Empty, "SN1", created.ToString()));
            }

            // Both ends are included: 2000 and 3000 come back, 1000 and 4000 do not; EquivalentTo
            // ignores order.
            Assert.That(_db.EventsQuery.GetRange(2000, 3000).Select(x => x.Created), Is.EquivalentTo(new long[] { 2000, 3000 }));
        }

        [Test]
        public void OperatingProcedureNewVersionReplacesTheCurrentOneAndDeletingKeepsTheArchive()
        {
            var query = _db.OperatingProcedureQuery;
            var opGuid = Guid.NewGuid();
            // Both versions share one procedure guid.
            foreach (var version in new[] { 1, 2 })
            {
                // As OpController.Add does: archive, then replace the current row.
                var op = new DbOperatingProcedure(opGuid, version, "OP", "{}") { EventId = Guid.NewGuid() };
                Assert.That(query.ArchiveOperatingProcedure(op, op.EventId, string.Empty));
                Assert.That(query.Add(op));
            }

            // Once version 2 is added, version 1 is no longer a current row.
            Assert.That(query.GetFromGuidAndVersion(opGuid, 1), Is.Null);
            // The sync flag is set on the current row picked by guid and version.
            query.UpdateSync(opGuid, 2, true);
            Assert.That(query.GetFromOpGuid(opGuid).Single().Sync);

            var current = query.GetFromGuidAndVersion(opGuid, 2);
            Assert.That(query.DeleteOperatingProcedure(current));
            // A second delete of the same row returns false because the row is already gone.
            Assert.That(query.DeleteOperatingProcedure(current), Is.False);
            Assert.That(query.GetFromOpGuid(opGuid), Is.Empty);
            // Deleting the current row leaves both archived versions in order.
            Assert.That(query.GetArchivedFromOpGuid(opGuid).Select(x => x.Version), Is.EqualTo(new[] { 1, 2 }));
        }

        [Test]
        public void GenericNameRuleRejectsBlankNamesAndFileNameCharacters()
        {
            Assert.That(Rules.ValidateGenericName("Ethanol 96%"));
            // Any over the rule is false only if every name is rejected: empty, blank, slash,
            // colon and question mark.
            Assert.That(new[] { "", "  ", "a/b", "a:b", "a?b" }.Any(Rules.ValidateGenericName), Is.False);
        }

        private Guid SaveSample(string name)
        {
            // Version is set to 1 so the archive and the current row both start at the first
            // version.
            var row = new DbSample(Guid.NewGuid(), Guid.NewGuid(), name, "{}", new GlobalDateTime(true), "SN1") { Version = 1 };
            // The archive result is not asserted here; only the add must succeed.
            _db.SampleQuery.ArchiveSample(row, row.EventId, string.Empty);
            Assert.That(_db.SampleQuery.Add(row));
            return row.SampleId;
        }
    }
}
