/*
 * Drives the compliance work through ComplianceController.Singleton() and the controllers it
 * holds, as the screens would once a user has answered their dialogs. Because the singleton
 * persists between tests, setup logs off any session first, then deletes the database file and
 * makes a fresh temporary folder for exported files; teardown logs off again and removes the
 * folder. LogIn performs a new database's first log in, changing the administrator's expired
 * password to AdminPassword, and LogInAgain logs off and back in by user name. Spectrum builds
 * repeatable synthetic spectra for samples, libraries and models, and WaitFor blocks until a
 * controller's threaded event fires or five seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Controllers;
using Newtonsoft.Json;
using NUnit.Framework;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.Compliance.SQL;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.UserSettings;
using Torratra.Instruments.Devices;
using Torratra.Processing.PValuePredictionModel;
using Torratra.Records;

namespace MiraCal.Tests
{
    /// <summary>
    /// The compliance jobs through ComplianceController.Singleton() and the controllers it
    /// creates, each test on a new database with the administrator logged in as the program's
    /// first log in leaves it. The view models' dialogs and message boxes are not reached: the
    /// tests call what those views call once the user has answered.
    /// </summary>
    [TestFixture]
    public class ControllersTests
    {
        /// <summary>
        /// Set by LogIn; later log ins and the password hashes given to signature checks use it.
        /// </summary>
        private const string AdminPassword = "Admin#2026";
        /// <summary>
        /// Derived from the name the same way as the account rows, so it finds the administrator of
        /// each new database.
        /// </summary>
        private static readonly Guid AdminId = Sha1Key.GuidFromString("admin");
        private static readonly string DatabaseFile = Path.Combine(SqlStrings.DatabaseLocation(), SqlStrings.DatabaseFileName);

        private ComplianceController _cc;
        private string _folder;

        [SetUp]
        public void NewDatabase()
        {
            // The controllers' events post to the context they were created on, as on the UI thread.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // The same controller comes back each test, so a user logged in by an earlier test
            // would still be current.
            _cc = ComplianceController.Singleton();
            // Logging off before the file is deleted means no session from an earlier test stays
            // open over the new database.
            _cc.UsersController.Logoff(false, true);
            File.Delete(DatabaseFile);
            // A guid in the name gives each test its own folder; teardown deletes it with its
            // contents.
            _folder = Path.Combine(Path.GetTempPath(), "ControllersTests" + Guid.NewGuid());
            Directory.CreateDirectory(_folder);
        }

        [TearDown]
        public void LogOff()
        {
            _cc.UsersController.Logoff(false, true);
            Directory.Delete(_folder, true);
        }

        private static SecureString Secure(string text)
        {
            // The controllers take passwords as SecureString, so plain test strings are copied in
            // one character at a time.
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        /// <summary>
        /// The first log in of a new database: the administrator's first password has expired
        /// and is changed to AdminPassword.
        /// </summary>
        private void LogIn()
        {
            Assert.That(_cc.UsersController.UserLogin(AdminId, "admin", Secure("ChangeMe!1")));
            // An empty string means the change was accepted; the other tests show each refusal
            // comes back as its message.
            Assert.That(_cc.UsersController.ChangePassword(_cc.CurrentUser, Secure(AdminPassword), Secure(AdminPassword), Secure("ChangeMe!1"), false), Is.Empty);
        }

        private bool LogInAgain(string userName, string password)
        {
            _cc.UsersController.Logoff(false, false);
            // The id is derived from the name, so an unknown name like "nobody" yields an id with
            // no account.
            return _cc.UsersController.UserLogin(Sha1Key.GuidFromString(userName), userName, Secure(password));
        }

        /// <summary>
        /// A spectrum of 300 points with peaks at the two positions and seeded noise.
        /// </summary>
        private static Sample Spectrum(string name, int peak1, int peak2, int seed)
        {
            var random = new Random(seed);
            // Two Gaussian peaks, height 1000 at peak1 and 600 at peak2, on a baseline of 100 plus
            // up to 20 of noise from the seeded Random, so one seed always gives the same
            // spectrum. At i = 100 with peaks 100 and 180 the value is 1000 + 600·e^-80 + 100 +
            // noise, about 1100 to 1120.
            var intensities = Enumerable.Range(0, 300).Select(i => (float)(1000 * Math.Exp(-Math.Pow(i - peak1, 2) / 50) + 600 * Math.Exp(-Math.Pow(i - peak2, 2) / 80) + 100 + 20 * random.NextDouble())).ToList();
            var sample = new Sample { Name = name, FirstWavenumber = 200, Intensities = intensities };
            sample.SampleSpectrometerData.SerialNumber = "SN-1";
            return sample;
        }

        private static bool WaitFor(ThreadedEvent<EventArgs> source)
        {
            // Wait returns false after 5000 ms, so a missing event fails the test instead of
            // hanging it.
            var raised = new ManualResetEventSlim();
            EventHandler<EventArgs> handler = (s, e) => raised.Set();
            // The handler is attached only while this call runs, so an event raised before it is
            // missed; callers start it on another thread and give it time before acting.
            source.Event += handler;
            try
            {
                return raised.Wait(5000);
            }
            finally
            {
                source.Event -= handler;
            }
        }

        [Test]
        public void FirstLogInWithTheExpiredPasswordOpensTheSessionOnlyAfterTheChangeAndLogOffClosesIt()
        {
            var users = _cc.UsersController;
            // Started first and followed by a short sleep so the handler is attached before the
            // log in raises the event.
            var expired = Task.Run(() => WaitFor(users.PasswordExpiredEvent));
            Thread.Sleep(100);
            Assert.That(users.UserLogin(AdminId, "admin", Secure("ChangeMe!1")));
            // Result blocks until the wait ends and is true only if the expired event fired.
            Assert.That(expired.Result);
            Assert.That(_cc.CurrentUser.UserName, Is.EqualTo("admin"));
            // While the password is expired the user is current but the role controllers are null
            // and no signing right is granted.
            Assert.IsNull(users.Admin);
            Assert.IsFalse(_cc.LibraryController.CanSignLevelOne());

            Assert.That(users.ChangePassword(_cc.CurrentUser, Secure(AdminPassword), Secure(AdminPassword), Secure("ChangeMe!1"), false), Is.Empty);
            // Only after the change do the role controllers exist and level two signing become
            // possible.
            Assert.IsNotNull(users.Admin);
            Assert.IsNotNull(users.LabManager);
            Assert.IsNotNull(users.RoutineUser);
            Assert.That(_cc.LibraryController.CanSignLevelTwo());
            // The sample controller sees the same current user as the compliance controller.
            Assert.That(_cc.SampleController.CurrentUser.UserName, Is.EqualTo("admin"));

            // Log off clears the user in both places and removes the role controllers and signing
            // rights.
            users.Logoff(false, false);
            Assert.IsNull(_cc.CurrentUser);
            Assert.IsNull(users.Admin);
            Assert.IsNull(_cc.SampleController.CurrentUser);
            Assert.IsFalse(_cc.LibraryController.CanSignLevelOne());

            // The changed password has not expired.
            Assert.That(users.UserLogin(AdminId, "admin", Secure(AdminPassword)));
            Assert.IsNotNull(users.Admin);
        }

        [Test]
        public void WrongPasswordsUpToTheLimitDisableTheAccountAndAGoodOneResetsTheCount()
        {
            LogIn();
            var users = _cc.UsersController;
            // Two wrong passwords and then the right one: the next three wrong ones are still
            // needed to disable the account, so the good log in reset the count.
            Assert.IsFalse(LogInAgain("admin", "wrong"));
            Assert.IsFalse(LogInAgain("admin", "wrong"));
            Assert.That(LogInAgain("admin", AdminPassword));

            // The account is checked enabled before each of three wrong tries and is disabled
            // after the third, the default limit.
            for (int attempt = 1; attempt <= 3; attempt++)
            {
                Assert.That(users.GetUser(AdminId).Enabled, "attempt " + attempt);
                Assert.IsFalse(LogInAgain("admin", "wrong"));
            }
            Assert.IsFalse(users.GetUser(AdminId).Enabled);
            // Once disabled, even the right password is refused.
            Assert.IsFalse(LogInAgain("admin", AdminPassword));
            Assert.IsFalse(LogInAgain("nobody", AdminPassword));

            // GetAll loads the events into DbEvents, which the assert then reads; the message
            // names the user and the limit 3.
            _cc.EventController.GetAll();
            Assert.That(_cc.EventController.DbEvents.Any(e => e.Action == EventAction.USER_UPDATE && e.Details == string.Format(ControllerStrings.UserDisabled, "admin", 3)));
        }

        [Test]
        public void PasswordChangeKeepsTheLengthAndSpecialCharacterRulesOfThePolicy()
        {
            LogIn();
            // The policy is read from the controller, changed, and saved back before any change is
            // tried.
            var policy = _cc.SystemConfigurationController.PasswordConfiguration;
            policy.RequiredPasswordLength = 10;
            policy.SpecialCharactersEnforced = true;
            Assert.That(_cc.SystemConfigurationController.SetPasswordConfiguration(policy));
            var users = _cc.UsersController;
            var me = _cc.CurrentUser;

            // Each call breaks one rule and keeps the others, so the returned message names that
            // rule: "Short#1" has 7 characters against the 10 required.
            Assert.That(users.ChangePassword(me, Secure("Short#1"), Secure("Short#1"), Secure(AdminPassword), false), Is.EqualTo(string.Format(ControllerStrings.PasswordTooShort, 10)));
            Assert.That(users.ChangePassword(me, Secure("LongEnough12"), Secure("LongEnough12"), Secure(AdminPassword), false), Is.EqualTo(ComplianceWpfStrings.SpecialCharacterRequired));
            Assert.That(users.ChangePassword(me, Secure("Long#Enough12"), Secure("Long#Enough13"), Secure(AdminPassword), false), Is.EqualTo(ControllerStrings.PasswordsDoNotMatch));
            Assert.That(users.ChangePassword(me, Secure("Long#Enough12"), Secure("Long#Enough12"), Secure("wrong"), false), Is.EqualTo(ComplianceWpfStrings.InvalidCredentials));
            // A new password equal to the current one is refused.
            Assert.That(users.ChangePassword(me, Secure(AdminPassword), Secure(AdminPassword), Secure(AdminPassword), false), Is.EqualTo(ControllerStrings.PasswordNotChanged));
            Assert.That(users.ChangePassword(me, Secure("Long#Enough12"), Secure("Long#Enough12"), Secure(AdminPassword), false), Is.Empty);

            // After the change the old password no longer logs in.
            Assert.IsFalse(LogInAgain("admin", AdminPassword));
            Assert.That(LogInAgain("admin", "Long#Enough12"));
            Assert.IsNotNull(users.Admin);
        }

        [Test]
        public void AdministratorAddsAUserWhoMustChangeThePasswordAndDisablesThem()
        {
            LogIn();
            var admin = _cc.UsersController.Admin;
            List<DbUser> listed = null;
            // The list event carries the users as its data; the handler keeps the latest list for
            // the asserts.
            admin.OnUserListChanged.Event += (s, e) => listed = (List<DbUser>)((TypedEventArgs<object>)e).Data;

            Assert.That(admin.AddUser("jdoe", "John Doe", (int)Users.GroupValue.User, Secure("Start#123"), Secure("Start#123")), Is.Empty);
            Assert.That(listed.Select(u => u.UserName), Is.EqualTo(new[] { "admin", "jdoe" }));
            // A second user with the same name is refused with that name in the message, and a
            // slash makes a name invalid.
            Assert.That(admin.AddUser("jdoe", "J. Doe", (int)Users.GroupValue.User, Secure("Start#123"), Secure("Start#123")), Is.EqualTo(string.Format(ControllerStrings.UserExists, "jdoe")));
            Assert.That(admin.AddUser("j/doe", "J. Doe", (int)Users.GroupValue.User, Secure("Start#123"), Secure("Start#123")), Is.EqualTo(ControllerStrings.UserNameInvalid));

            // A routine user works with samples only, and signs at level one only.
            Assert.That(LogInAgain("jdoe", "Start#123"));
            // As with the administrator's first log in, the password set by the administrator is
            // changed before the role controllers appear.
            Assert.That(_cc.UsersController.ChangePassword(_cc.CurrentUser, Secure("Mine#4567"), Secure("Mine#4567"), Secure("Start#123"), false), Is.Empty);
            Assert.IsNotNull(_cc.UsersController.RoutineUser);
            Assert.IsNull(_cc.UsersController.LabManager);
            Assert.IsNull(_cc.UsersController.Admin);
            Assert.That(_cc.LibraryController.CanSignLevelOne());
            Assert.IsFalse(_cc.LibraryController.CanSignLevelTwo());

            Assert.That(LogInAgain("admin", AdminPassword));
            var jdoe = Sha1Key.GuidFromString("jdoe");
            // With false as the last argument, jdoe leaves the users offered for device sync and
            // can no longer log in, as the next two asserts show.
            Assert.That(_cc.UsersController.Admin.UpdateUser(jdoe, "John Doe", (int)Users.GroupValue.User, false));
            Assert.That(_cc.UsersController.GetSyncValidUsers().Select(u => u.UserName), Is.EqualTo(new[] { "admin" }));
            Assert.IsFalse(LogInAgain("jdoe", "Mine#4567"));
        }

        [Test]
        public void PasswordPolicyIsSavedWithItsAuditEventAndRulesTheNextLogIns()
        {
            LogIn();
            var configuration = _cc.SystemConfigurationController;
            var policy = configuration.PasswordConfiguration;
            policy.LoginAttempts = 5;
            // As PasswordConfigurationViewModel saves it.
            Assert.That(_cc.EventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, _cc.CurrentUser.UserName, string.Empty,
                string.Format(DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_LOGINEVENTSCHANGED, 5, 3))));
            Assert.That(configuration.SetPasswordConfiguration(policy));

            Assert.That(configuration.PasswordConfiguration.LoginAttempts, Is.EqualTo(5));
            Assert.That(_cc.EventController.GetAll());
            // One event of this action shows that saving the policy adds no second one.
            Assert.That(_cc.EventController.DbEvents.Count(e => e.Action == EventAction.ADMIN_SETTING_CHANGED), Is.EqualTo(1));
            // Four wrong tries under a limit of 5 leave the account enabled, though the default
            // limit of 3 would have disabled it.
            for (int attempt = 1; attempt <= 4; attempt++)
            {
                Assert.IsFalse(LogInAgain("admin", "wrong"));
            }
            Assert.That(_cc.UsersController.GetUser(AdminId).Enabled);
        }

        [Test]
        public void InactivityLogsTheUserOutUnlessActivityResetsTheTimer()
        {
            // The policy is saved before the log in, with a 400 ms timeout.
            var policy = _cc.SystemConfigurationController.PasswordConfiguration;
            policy.AutomaticLogoutEnabled = true;
            policy.AutomaticLogoutTime = TimeSpan.FromMilliseconds(400);
            Assert.That(_cc.SystemConfigurationController.SetPasswordConfiguration(policy));
            LogIn();
            var activity = new EventSource();
            // Each raise of this source counts as user activity for the logout timer.
            _cc.ResetTimerListener(activity);
            var loggedOut = Task.Run(() => WaitFor(_cc.UsersController.AutoLogoutEvent));

            // Eight raises 100 ms apart span 800 ms, twice the timeout, yet each gap is shorter
            // than 400 ms, so the user stays logged in.
            for (int i = 0; i < 8; i++)
            {
                Thread.Sleep(100);
                activity.Raise();
            }
            Assert.IsNotNull(_cc.CurrentUser);
            // Once the raises stop, the timeout passes and the logout event fires within WaitFor's
            // five seconds.
            Assert.That(loggedOut.Result);
            Assert.IsNull(_cc.CurrentUser);
        }

        [Test]
        public void OperatingProcedureIsSavedSignedWithdrawnArchivedRevertedExportedAndImported()
        {
            LogIn();
            var ops = _cc.OpController;
            // Loading with an empty guid and version 0 gives a procedure the test names and gives
            // a guid derived from that name.
            var op = ops.Load(Guid.Empty, 0, true).Op;
            op.Name = "Incoming ethanol";
            op.Guid = Sha1Key.GuidFromString(op.Name);
            ops.UpdateControllerOperatingProcedure(op);
            Assert.That(ops.SaveCurrent(EventAction.OperatingProcedureCreated));
            op.Description = "Drums of the east dock";
            ops.CurrentComment = "dock named";
            ops.UpdateControllerOperatingProcedure(op);
            Assert.That(ops.SaveCurrent(EventAction.OperatingProcedureSaved));
            // Two saves make versions 1 and 2, and only the current version 2 is listed.
            Assert.That(ops.GetAll().Select(a => a.Version), Is.EqualTo(new[] { 2 }));

            // Signed at both levels, as ApplySignature does once the credentials are valid.
            foreach (var level in new[] { 1, 2 })
            {
                // For each level the credentials are validated first and the signature is applied
                // after.
                Assert.That(_cc.SignaturesController.ValidateUserForSigningOp("admin", op.Guid, 2, Sha1Key.GetHash(AdminPassword), level).Successful);
                Assert.That(ops.SignOperatingProcedure(ops.Load(op.Guid, 2, false), level, "Approved", "ok", _cc.CurrentUser));
            }
            Assert.That(ops.GetAll().Single().SignatureLevel, Is.EqualTo(2));
            var first = ops.GetAllArchived().Single(a => a.Version == 1);
            // Revert is refused while the procedure is current and signed; it succeeds only after
            // withdrawal and Archive below.
            Assert.IsFalse(ops.Revert(first));
            Assert.That(ops.WithdrawAllSignatures(op.Guid, 2, "admin", "Error", "wrong drums"));
            Assert.That(ops.GetAllSignatures(op.Guid, 2), Is.Empty);

            // Archiving removes the current row, so the procedure no longer exists.
            Assert.That(ops.Archive(op.Guid, 2));
            Assert.IsFalse(ops.OperatingProcedureExists(op.Guid));
            Assert.That(ops.Revert(first));
            var reverted = ops.GetAll().Single();
            // Reverting to version 1 makes a new version 3 with version 1's content, whose
            // description was still empty.
            Assert.That(new object[] { reverted.Version, reverted.Op.Description }, Is.EqualTo(new object[] { 3, string.Empty }));
            Assert.That(ops.GetAllArchived().Select(a => a.Version).OrderBy(v => v), Is.EqualTo(new[] { 1, 2, 3 }));

            // Exported as ExportOp writes the file, imported as Import reads it.
            var file = Path.Combine(_folder, "op.ormp");
            Assert.IsFalse(new RecordHandler().Export(reverted.Op, file).IsAnError);
            const string filter = "Protected Operating Procedure (.ormp)|*.ormp;";
            // A new procedure imported after the existing one does not hide the refusal.
            var fresh = ops.Load(Guid.Empty, 0, true).Op;
            fresh.Name = "Outgoing ethanol";
            fresh.Guid = Sha1Key.GuidFromString(fresh.Name);
            // ImportFiles returns a tuple whose first item is the procedures read; the new one is
            // appended after the existing one.
            var toImport = new RecordHandler().ImportFiles<OperatingProcedure>(new[] { file }, true, filter).Item1.Concat(new[] { fresh }).ToList();
            var existing = ops.InsertOperatingProcedures(new Tuple<List<OperatingProcedure>, ERR>(toImport, new ERR(false)));
            Assert.That(existing.Item2.IsAnError);
            Assert.That(existing.Item2.ErrorMessage, Is.EqualTo(string.Format(ControllerStrings.IMPORT_OPERATINGPROCEDUREEXISTS, op.Name)));
            // The new procedure is still inserted although the batch reports an error.
            Assert.That(ops.OperatingProcedureExists(fresh.Guid));

            // The database is replaced so the same file is imported into an empty one.
            _cc.UsersController.Logoff(false, true);
            File.Delete(DatabaseFile);
            LogIn();
            var imported = _cc.OpController.InsertOperatingProcedures(new Tuple<List<OperatingProcedure>, ERR>(new RecordHandler().ImportFiles<OperatingProcedure>(new[] { file }, true, filter).Item1, new ERR(false)));
            Assert.IsFalse(imported.Item2.IsAnError, imported.Item2.ErrorMessage);
            // The imported procedure keeps its guid and its version 3.
            Assert.That(_cc.OpController.GetAll().Select(a => new { a.Op.Guid, a.Version }), Is.EqualTo(new[] { new { op.Guid, Version = 3 } }));
        }

        [Test]
        public void LibraryIsCreatedGetsASampleIsSignedOnceALevelAndDeleted()
        {
            LogIn();
            var libraries = _cc.LibraryController;
            var library = new Library { Name = "Solvents", Version = 1 };
            Assert.That(libraries.Create(library, EventAction.OBJECT_CREATED));
            Assert.IsNotNull(libraries.AddSample(library, Spectrum("Ethanol", 100, 180, 1)));
            // The version is the highest stored one plus one: 1 + 1 = 2.
            library.Version = libraries.GetHighestVersion(library.Id) + 1;
            Assert.That(libraries.Update(library, EventAction.OBJECT_UPDATED));
            var loaded = libraries.Load(library.Id);
            // The sample added after creation is saved with the update.
            Assert.That(new object[] { loaded.Library.Version, loaded.Library.Samples.Single().Name }, Is.EqualTo(new object[] { 2, "Ethanol" }));

            var hash = Sha1Key.GetHash(AdminPassword);
            Assert.That(_cc.SignaturesController.ValidateUserForSigningLibrary("admin", library.Id, hash, 1).Successful);
            Assert.That(libraries.SignLibrary(loaded, 1, "Approved", "ok", _cc.CurrentUser));
            Assert.That(libraries.GetAllSignatures(library.Id).Single().UserName, Is.EqualTo("admin"));
            // Signing the same level again is refused, with the level in the message.
            var again = _cc.SignaturesController.ValidateUserForSigningLibrary("admin", library.Id, hash, 1);
            Assert.That(new object[] { again.Successful, again.Message }, Is.EqualTo(new object[] { false, string.Format(ControllerStrings.AlreadySigned, 1) }));

            Assert.That(libraries.Delete(library));
            Assert.IsFalse(libraries.LibraryExists(library.Id));
            // Deleting the library leaves its archived versions 1 and 2.
            Assert.That(libraries.GetAllArchived().Select(a => a.Version), Is.EqualTo(new[] { 1, 2 }));
        }

        [Test]
        public void TrainingSetOfSixSamplesGivesAVerificationModelThatPassesItsKindAndFailsAnother()
        {
            LogIn();
            var trainingSets = _cc.TrainingSetsController;
            var training = new Library { Name = "Ethanol training", Version = 1 };
            for (int i = 0; i < 6; i++)
            {
                // Six samples with the same peaks and different noise seeds 0 to 5.
                trainingSets.AddSample(training, Spectrum("Ethanol " + i, 100, 180, i));
            }
            var model = trainingSets.GeneratePValueModel(training);
            Assert.That(model.Pass, model.ErrorMessage);
            // The model JSON is stored on the library before it is created.
            training.TrainingSetModel = model.JsonModel;
            Assert.That(trainingSets.Create(training, EventAction.Information_TrainingLibraryCreated));
            var stored = trainingSets.GetAllDbTrainings().Single().ModelJson;

            var controller = new PValueModelController();
            // At a threshold of 0.05 a spectrum with the training peaks passes, while peaks at 120
            // and 200 fail with a p value under 0.001.
            var sameKind = controller.PredictPValue(stored, Spectrum("Ethanol drum", 100, 180, 42), 0.05);
            Assert.That(sameKind.Pass, sameKind.PValue.ToString());
            var otherKind = controller.PredictPValue(stored, Spectrum("Methanol drum", 120, 200, 42), 0.05);
            Assert.IsFalse(otherKind.Pass);
            Assert.That(otherKind.PValue, Is.LessThan(0.001));

            training.Samples.RemoveAt(0);
            // With five samples left, generating a model fails.
            Assert.IsFalse(trainingSets.GeneratePValueModel(training).Pass);
        }

        [Test]
        public void SampleIsSavedEditedWithCommentSignedExportedImportedAndDeleted()
        {
            LogIn();
            var samples = _cc.SampleController;
            var sample = Spectrum("Ethanol drum 1", 100, 180, 1);
            Assert.That(samples.Save(sample, existingSample: false, signAction: ESignedOptions.None));
            samples.SaveComment = "Lot corrected";
            sample.SampleMetaData.LotId = "L-2";
            // EditSample uses SaveComment, which shows up on archived version 2.
            Assert.That(samples.EditSample(sample));
            var archived = samples.GetAllArchivedById(sample.SampleId);
            Assert.That(archived.Select(a => a.Version), Is.EqualTo(new[] { 1, 2 }));
            Assert.That(archived.Last().Comment, Is.EqualTo("Lot corrected"));
            Assert.That(samples.Load(sample.SampleId).Sample.SampleMetaData.LotId, Is.EqualTo("L-2"));

            Assert.That(_cc.SignaturesController.ValidateUserForSigningSample("admin", sample.SampleId, Sha1Key.GetHash(AdminPassword), 1).Successful);
            Assert.That(samples.SignSampleLevelOne(sample, "Approved", "ok", AdminId));

            // Exported with its signatures as ExportSample writes it.
            var exported = samples.Load(sample.SampleId).Sample;
            // The signatures are copied from the stored row onto the exported sample so the file
            // carries them.
            exported.LevelOneSignatures = samples.LoadDbSample(sample.SampleId).LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
            var file = Path.Combine(_folder, "sample.srmp");
            Assert.IsFalse(new RecordHandler().Export(exported, file).IsAnError);
            // A function so each import reads the file again and yields new objects.
            Func<Tuple<List<Sample>, ERR>> import = () => new Tuple<List<Sample>, ERR>(new RecordHandler().ImportFiles<Sample>(new[] { file }, true, "Protected Sample (.srmp)|*.srmp").Item1, new ERR(false));
            // Import is refused while the sample exists, naming the sample.
            Assert.That(samples.InsertSamples(import()).Item2.ErrorMessage, Is.EqualTo(string.Format(ControllerStrings.IMPORT_SAMPLEEXISTS, sample.Name)));

            Assert.That(samples.DeleteSample(sample));
            Assert.IsFalse(samples.SampleExists(sample.SampleId));
            var imported = samples.InsertSamples(import());
            Assert.IsFalse(imported.Item2.IsAnError, imported.Item2.ErrorMessage);
            // After deletion the import brings back the signature along with the edited lot.
            Assert.That(samples.GetSignatures(sample.SampleId).Single().UserName, Is.EqualTo("admin"));
            Assert.That(samples.Load(sample.SampleId).Sample.SampleMetaData.LotId, Is.EqualTo("L-2"));
        }

        [Test]
        public void SigningWithoutTheRightOrWithAWrongPasswordIsRefused()
        {
            LogIn();
            Assert.That(_cc.UsersController.Admin.AddUser("jdoe", "John Doe", (int)Users.GroupValue.User, Secure("Start#123"), Secure("Start#123")), Is.Empty);
            var sample = Spectrum("Ethanol drum 1", 100, 180, 1);
            Assert.That(_cc.SampleController.Save(sample));
            var signatures = _cc.SignaturesController;
            var jdoeHash = Sha1Key.GetHash("Start#123");

            // A routine user may sign at level one but not at level two.
            Assert.That(signatures.ValidateUserForSigningSample("jdoe", sample.SampleId, jdoeHash, 1).Successful);
            var levelTwo = signatures.ValidateUserForSigningSample("jdoe", sample.SampleId, jdoeHash, 2);
            Assert.That(new object[] { levelTwo.Successful, levelTwo.Message }, Is.EqualTo(new object[] { false, string.Format(ControllerStrings.SigningRightMissing, 2) }));
            // Null for a user without the withdraw right, not null for the administrator below.
            Assert.IsNull(signatures.ValidateUserToWithdrawSignatures(Sha1Key.GuidFromString("jdoe"), jdoeHash));
            // The administrator's name with another user's hash fails on credentials.
            Assert.That(signatures.ValidateUserForSigningSample("admin", sample.SampleId, jdoeHash, 1).Message, Is.EqualTo(ComplianceWpfStrings.InvalidCredentials));
            // Valid credentials on an unknown sample id give ItemNotFound.
            Assert.That(signatures.ValidateUserForSigningSample("admin", Guid.NewGuid(), Sha1Key.GetHash(AdminPassword), 1).Message, Is.EqualTo(ControllerStrings.ItemNotFound));
            Assert.IsNotNull(signatures.ValidateUserToWithdrawSignatures(AdminId, Sha1Key.GetHash(AdminPassword)));
        }

        [Test]
        public void AuditTrailIsReadWholeAndByRangeArchivedToPdfAndCleared()
        {
            LogIn();
            var events = _cc.EventController;
            foreach (var created in new[] { 1000L, 2000L, 3000L })
            {
                Assert.That(events.Add(new DbEvents(Guid.NewGuid(), EventType.Audit, EventAction.SyncDevice, created, AdminId.ToString(), "SN-1", "at " + created)));
            }
            Assert.That(events.GetAll());
            // More than the three added: earlier steps of this test also log events.
            Assert.That(events.DbEvents.Count, Is.GreaterThan(3));
            // The range 1500 to 3000 keeps 2000 and 3000, returned in that order.
            Assert.That(events.GetRange(1500, 3000));
            Assert.That(events.DbEvents.Select(e => e.Details), Is.EqualTo(new[] { "at 2000", "at 3000" }));

            var pdf = Path.Combine(_folder, "audit.pdf");
            events.GetAll();
            // Each event becomes a row of seven strings for the report.
            new ReportGenerator().PDFAuditTrailArchive(pdf, events.DbEvents.Select(e => new List<string>
            {
                e.Type.ToString(), e.Action.ToString(), new GlobalDateTime(e.Created).ToString(), e.UserId, e.UserName, e.DeviceSerialNum, e.Details
            }).ToList());
            // A PDF file begins with the bytes "%PDF".
            Assert.That(Encoding.ASCII.GetString(File.ReadAllBytes(pdf).Take(4).ToArray()), Is.EqualTo("%PDF"));
            Assert.That(events.ClearEvents());
            // After clearing, GetAll returns false because there are no events.
            Assert.IsFalse(events.GetAll());
        }

        [Test]
        public void DatabaseBackupCopyIsRestoredAndUsedAtOnce()
        {
            LogIn();
            var backup = Path.Combine(_folder, "backup.db");
            // The copy holds the administrator with the changed password but no samples.
            File.Copy(DatabaseFile, backup, true);
            Assert.That(_cc.SampleController.Save(Spectrum("After backup", 100, 180, 1)));
            Assert.That(_cc.SampleController.GetAll().Count, Is.EqualTo(1));

            File.Delete(DatabaseFile);
            File.Copy(backup, DatabaseFile);
            // Right after the file is swapped the controller reads the copy, where the sample
            // saved after the backup does not exist.
            Assert.That(_cc.SampleController.GetAll(), Is.Empty);
            Assert.That(LogInAgain("admin", AdminPassword));
        }

        [Test]
        public async Task DeviceSyncSendsUsersProceduresLibrariesAndModelsAndTakesSamplesAndAuditEvents()
        {
            LogIn();
            var library = new Library { Name = "Solvents", Version = 1 };
            _cc.LibraryController.AddSample(library, Spectrum("Ethanol", 100, 180, 1));
            Assert.That(_cc.LibraryController.Create(library, EventAction.OBJECT_CREATED));
            var training = new Library { Name = "Ethanol training", Version = 1 };
            for (int i = 0; i < 6; i++)
            {
                _cc.TrainingSetsController.AddSample(training, Spectrum("Ethanol " + i, 100, 180, i));
            }
            training.TrainingSetModel = _cc.TrainingSetsController.GeneratePValueModel(training).JsonModel;
            Assert.That(_cc.TrainingSetsController.Create(training, EventAction.Information_TrainingLibraryCreated));
            var op = new OperatingProcedure { Name = "Incoming ethanol" };
            op.Guid = Sha1Key.GuidFromString(op.Name);
            op.Identification = new Identification { Libraries = new List<GuidVersion> { new GuidVersion { Id = library.Id, Version = 1, Name = library.Name } } };
            op.Verification = new Verification { TrainingSet = training.Id, Version = 1, TrainingSetName = training.Name, ConfidenceInterval = 0.05 };
            _cc.OpController.UpdateControllerOperatingProcedure(op);
            Assert.That(_cc.OpController.SaveCurrent(EventAction.OperatingProcedureCreated));

            // The demo port gives a device connection without hardware.
            var spectrometer = new Spectrometer { ComPort = Spectrometer.DemoPort };
            var connected = await spectrometer.Connect(new SpecializedDevicesSettings(), false);
            Assert.IsFalse(connected.IsAnError, connected.ErrorMessage);
            try
            {
                // The demo connection's acquisition object exposes NorthFork, the device side the
                // test both fills and reads.
                var northFork = ((Linux)spectrometer._iAcquisition).NorthFork;
                // Acquired and logged on the device before the sync.
                var acquired = new SpectrumItem { Name = "Drum7", SerialNum = "SN-DEMO", Intensities = Spectrum("Drum7", 100, 180, 7).Intensities };
                // Before the sync the device holds one acquired sample and one audit event.
                Assert.IsFalse(northFork.SyncAdd(SyncCommandType.Samples, "acq1", JsonConvert.SerializeObject(new List<SpectrumItem> { acquired })).IsAnError);
                var audit = new AuditEvent { EventId = Guid.NewGuid(), EventType = EventType.Audit, Action = EventAction.SampleSaved, Created = 1700000000, UserId = AdminId.ToString(), DeviceSerialNum = "SN-DEMO", Details = "Drum7" };
                Assert.IsFalse(northFork.SyncAdd(SyncCommandType.AuditTrail, "evt1", JsonConvert.SerializeObject(audit)).IsAnError);

                var sync = new DeviceSyncController(_cc, null) { NorthFork = northFork };
                var messages = new List<string>();
                sync.SyncTypeChanged.Event += (s, e) => messages.Add(e.SyncString);
                var complete = new ManualResetEventSlim();
                sync.SyncComplete.Event += (s, e) => complete.Set();
                await sync.MainSync(true, "SN-DEMO");
                // Up to 20 seconds for the sync; the collected messages become the failure text.
                Assert.That(complete.Wait(20000), string.Join(" | ", messages));

                // Reads the names the device lists for one kind of item.
                Func<SyncCommandType, IEnumerable<string>> onDevice = kind => JsonConvert.DeserializeObject<SyncFile>(northFork.SyncGet(kind).Response).SyncNames.Select(n => n.Name);
                Assert.That(onDevice(SyncCommandType.Users), Is.EqualTo(new[] { "user" }));
                Assert.That(onDevice(SyncCommandType.OperatingProcedures), Is.EqualTo(new[] { op.Guid.ToString("N") }));
                Assert.That(onDevice(SyncCommandType.Libraries), Is.EqualTo(new[] { library.Id.ToString("N") }));
                Assert.That(onDevice(SyncCommandType.Models), Is.EqualTo(new[] { training.Id.ToString("N") }));
                // The samples were taken off the device and saved locally, as the next asserts
                // check.
                Assert.That(onDevice(SyncCommandType.Samples), Is.Empty);
                Assert.That(sync.SyncedOperatingProcedures.Select(p => p.Guid), Is.EqualTo(new[] { op.Guid }));

                Assert.That(_cc.SampleController.GetAll().Select(a => a.Name), Is.EqualTo(new[] { "Drum7" }));
                _cc.EventController.GetAll();
                Assert.That(_cc.EventController.DbEvents.Any(e => e.EventId == audit.EventId && e.DeviceSerialNum == "SN-DEMO"));

                // The library, sent as XML, is listed with its name and version, so the next sync
                // does not push it again.
                var listed = JsonConvert.DeserializeObject<SyncFile>(northFork.SyncGet(SyncCommandType.Libraries).Response).SyncNames.Single();
                Assert.AreEqual(library.Name, listed.Description);
                Assert.AreEqual("1", listed.Version);
                var items = new List<string>();
                sync.SyncItemChanged.Event += (s, e) => items.Add(e.SyncString);
                // A second sync adds or deletes no library, because the device's name and version
                // match.
                await sync.MainSync(true, "SN-DEMO");
                Assert.That(items.Where(i => i.StartsWith(ControllerStrings.SyncLibraryAdd) || i.StartsWith(ControllerStrings.SyncLibraryDelete)), Is.Empty);

                // A device library newer than the local one stays on the device.
                Assert.IsFalse(northFork.SyncAdd(SyncCommandType.Libraries, library.Id.ToString("N"), JsonConvert.SerializeObject(new { library.Name, Version = "2" })).IsAnError);
                await sync.MainSync(true, "SN-DEMO");
                Assert.That(onDevice(SyncCommandType.Libraries), Is.EqualTo(new[] { library.Id.ToString("N") }));
            }
            finally
            {
                // Runs even when an assert fails, so the demo connection is always closed.
                await spectrometer.Disconnect(true);
                spectrometer.Dispose();
            }
        }

        [Test]
        public void OperatingProcedureEditedOnItsScreenIsAuditedAsSavedWithItsComment()
        {
            LogIn();
            var ops = _cc.OpController;
            var op = ops.Load(Guid.Empty, 0, true).Op;
            op.Name = "Incoming acetone";
            op.Guid = Sha1Key.GuidFromString(op.Name);
            ops.UpdateControllerOperatingProcedure(op);
            // The actions SaveOp passes for a new procedure and for an edit.
            Assert.That(ops.SaveCurrent(EventAction.INSERT, 0));
            ops.CurrentComment = "dock named";
            ops.UpdateControllerOperatingProcedure(op);
            Assert.That(ops.SaveCurrent(EventAction.UPDATE, 0));

            _cc.EventController.GetAll();
            Assert.That(_cc.EventController.DbEvents.Count(e => e.Action == EventAction.OperatingProcedureCreated), Is.EqualTo(1));
            Assert.That(_cc.EventController.DbEvents.Single(e => e.Action == EventAction.OperatingProcedureSaved).Details, Does.Contain("dock named"));
        }

        [Test]
        public void LibrarySavedTwiceIsVersionThreeWithArchiveVersionsOneTwoThree()
        {
            LogIn();
            var libraries = _cc.LibraryController;
            var library = new Library { Name = "Solvents" };
            Assert.That(libraries.Create(library, EventAction.OBJECT_CREATED));
            // Saved as the edit screen saves it: the version it was loaded with.
            Assert.That(libraries.Update(libraries.Load(library.Id).Library, EventAction.OBJECT_UPDATED));
            Assert.That(libraries.Update(libraries.Load(library.Id).Library, EventAction.OBJECT_UPDATED));

            Assert.That(libraries.Load(library.Id).Library.Version, Is.EqualTo(3));
            Assert.That(libraries.GetAllArchived().Select(a => a.Version).OrderBy(v => v), Is.EqualTo(new[] { 1, 2, 3 }));
        }

        [Test]
        public void NewTrainingSetIsAuditedAsCreatedAndItsSaveAsUpdatedVersionTwo()
        {
            LogIn();
            var trainingSets = _cc.TrainingSetsController;
            var training = new Library { Name = "Ethanol training" };
            // The actions the training set screen passes for a new set and for a save.
            Assert.That(trainingSets.Create(training, EventAction.Information_TrainingLibraryCreated));
            // The update after creation makes version 2 and logs the updated action.
            Assert.That(trainingSets.Update(trainingSets.Load(training.Id).Library, EventAction.Information_TrainingLibraryUpdated));

            Assert.That(trainingSets.Load(training.Id).Library.Version, Is.EqualTo(2));
            _cc.EventController.GetAll();
            Assert.That(_cc.EventController.DbEvents.Where(e => e.Details.Contains(training.Id.ToString())).Select(e => e.Action),
                Is.SupersetOf(new[] { EventAction.Information_TrainingLibraryCreated, EventAction.Information_TrainingLibraryUpdated }));
        }

        [Test]
        public void SampleEditedTwiceIsReadBackWithTheVersionOfItsRow()
        {
            LogIn();
            var samples = _cc.SampleController;
            var sample = Spectrum("Ethanol drum 1", 100, 180, 1);
            Assert.That(samples.Save(sample));
            // Each edit loads the sample first; two edits bring it to version 3, which the event
            // details show.
            Assert.That(samples.EditSample(samples.Load(sample.SampleId).Sample));
            Assert.That(samples.EditSample(samples.Load(sample.SampleId).Sample));

            Assert.That(samples.Load(sample.SampleId).Sample.Version, Is.EqualTo(3));
            _cc.EventController.GetAll();
            Assert.That(_cc.EventController.DbEvents.Any(e => e.Details == string.Format(ControllerStrings.ObjectEventDetails, sample.Name, 3, sample.SampleId)));
        }

        [Test]
        public void SampleWithAPValuePassesUnlessItIsBelowTheConfidenceOfItsProcedure()
        {
            LogIn();
            // Each call saves a new sample with the given p value under a procedure whose
            // confidence is 0.05.
            Func<double, bool?> passOf = pValue =>
            {
                var sample = Spectrum("Ethanol drum", 100, 180, 1);
                sample.PValueResult = pValue;
                sample.OperatingProcedure = new OperatingProcedure { Name = "Incoming ethanol", Verification = new Verification { ConfidenceInterval = 0.05 } };
                Assert.That(_cc.SampleController.Save(sample));
                return _cc.SampleController.Load(sample.SampleId).Pass;
            };

            // A p value equal to the confidence passes; 0.04, below it, fails.
            Assert.That(passOf(0.05), Is.True);
            Assert.That(passOf(0.04), Is.False);
        }

        [Test]
        public void LibraryScreensJoinedAtStartHearTheArchiveRevertAfterALogIn()
        {
            // Counts down once per controller, so the wait succeeds only if both handlers fire.
            var heard = new CountdownEvent(2);
            _cc.LibraryController.RefreshEvent.Event += (s, e) => heard.Signal();
            _cc.TrainingSetsController.RefreshEvent.Event += (s, e) => heard.Signal();
            // The login screen logs in off the UI thread.
            Task.Run(() => LogIn()).Wait();

            // As the archive viewer raises them after a revert.
            _cc.LibraryController.RefreshEvent.Raise();
            _cc.TrainingSetsController.RefreshEvent.Raise();
            // Both handlers, attached before the log in, still fire after it.
            Assert.That(heard.Wait(5000));
        }
    }
}
