/*
 * Stores, versions, signs, imports and exports Sample records through _sampleQuery and
 * _sampleSignatureQuery. Every write path first builds a DbEvents audit entry and hands it to
 * _eventController; the stored sample is changed only when that Add returns true, and the entry's
 * EventId links it to the archive copy or signature. Version numbers come from the archive:
 * GetHighestVersion reads the archived copies, a write sets Version one above that, and
 * ArchiveSample is called before the row is saved. SaveComment is shared state that callers set
 * before EditSample, Save or Revert. It goes into the event text and the archive entry, then
 * EditSample and a successful Save reset it to empty. Signing adds level one or level two
 * signature rows, and withdrawal removes both sets and sets SignatureLevel back to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Microsoft.Win32;
using Torratra.Common;
using Torratra.Compliance;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.Compliance.Sql;
using Torratra.DataTypes;
using Torratra.DataTypes.Records;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.Signatures;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;
using Torratra.Records;
using WpfComponents;
using System.IO;

namespace Controllers
{
    /// <summary>
    /// Overrides Save and Load from SpectrumRecordBase and adds editing, deleting, signing,
    /// importing, exporting and reverting of samples.
    /// </summary>
    public class SampleController : SpectrumRecordBase
    {
        /// <summary>
        /// Log source name used by the import and export methods; Logger below holds the same text
        /// and is used by Load, GetAll and GetSignatures.
        /// </summary>
        private const string _logger = "Controllers.SampleController";

        private readonly SampleQuery _sampleQuery;
        private readonly SampleSignatureQuery _sampleSignatureQuery;
        private readonly EventController _eventController;
        /// <summary>
        /// Checks the user's name, password hash and level before ApplySignature or
        /// WithdrawSignatures change any signatures.
        /// </summary>
        private SignaturesController _sigController;
        /// <summary>
        /// Backing field for SaveComment; empty means the event text is built from the format
        /// without a comment.
        /// </summary>
        private String _saveComment;
        /// <summary>
        /// Does the file work: import dialogs, RMN reading and writing, and export dialogs.
        /// </summary>
        private RecordHandler _rh;

        public ThreadedEvent<TypedEventArgs<object>> RefreshEvent = new ThreadedEvent<TypedEventArgs<object>>();
        private readonly string Logger = "Controllers.SampleController";

        /// <summary>
        /// Raised once for each sample InsertSamples processes, before the existence check, so a
        /// listener receives one call per sample, skipped ones included.
        /// </summary>
        public EventSource SamplesImporting = new EventSource();

        /// <summary>
        /// CurrentUser is not set here, so it must be assigned before any method that builds an
        /// event from CurrentUser.UserName.
        /// </summary>
        public SampleController(SampleQuery sampleQuery, SampleSignatureQuery sampleSignatureQuery, EventController eventController, SignaturesController signaturesController)
        {
            _sampleQuery = sampleQuery;
            _sampleSignatureQuery = sampleSignatureQuery;
            _eventController = eventController;
            _sigController = signaturesController;
            _rh = new RecordHandler();
            // Starts empty so the first save uses the format without a comment.
            SaveComment = string.Empty;
        }

        /// <summary>
        /// Supplies the user name for the edit, delete, save and export events, and the signing
        /// methods do not read it; a null value makes those methods throw when they build the
        /// event.
        /// </summary>
        public DbUser CurrentUser { get; set; }

        public string SaveComment
        {
            get { return _saveComment; }
            set { _saveComment = value; }
        }

        /// <summary>
        /// Writes the in-memory sample over its stored row as a new version and returns the
        /// SaveFlush result, or false when the event is not recorded. The event text names
        /// sample.Version + 1, but the stored version is taken from the archive, so the two can
        /// differ if the in-memory Version is behind.
        /// </summary>
        public bool EditSample(Sample sample)
        {
            bool results = false;
            DbEvents dbEvent;

            // With a comment, the ObjectEventDetailsComment format takes SaveComment as an extra
            // argument between the version and the id.
            if (string.IsNullOrEmpty(SaveComment))
            {
                dbEvent = new DbEvents(EventType.Sample, EventAction.SampleEdited, CurrentUser.UserName, string.Empty,
                    string.Format(ControllerStrings.ObjectEventDetails, sample.Name, sample.Version + 1, sample.SampleId));
            }
            else
            {
                dbEvent = new DbEvents(EventType.Sample, EventAction.SampleEdited, CurrentUser.UserName, string.Empty,
                    string.Format(ControllerStrings.ObjectEventDetailsComment, sample.Name, (sample.Version + 1), SaveComment, sample.SampleId));
            }

            // If the event is not recorded, the stored sample stays unchanged and the method
            // returns false.
            if (_eventController.Add(dbEvent))
            {
                // The existing row is loaded and updated instead of a new DbSample being built, so
                // the row keeps the signatures and other fields this method does not set.
                var dbSample = _sampleQuery.Get(sample.SampleId);
                dbSample.Json = AsText(sample);
                dbSample.Name = sample.Name;
                // For example, archived versions 1, 2 and 3 give version 4, whatever number the
                // in-memory sample carries.
                dbSample.Version = GetHighestVersion(dbSample.SampleId) + 1;
                dbSample.Modified = sample.ComplianceMetaData.LastModified;

                // The archive entry is written before SaveFlush and carries the event id and the
                // comment of this edit.
                _sampleQuery.ArchiveSample(dbSample, dbEvent.EventId, SaveComment);
                results = _sampleQuery.SaveFlush(dbSample);
            }

            // Cleared on every call, even when the event failed and nothing was stored, so each
            // comment applies to one attempt only.
            SaveComment = string.Empty;
            return results;
        }

        /// <summary>
        /// Logs the deletion with the sample's current version, without the + 1 used by edits, and
        /// deletes the stored row only after the event is recorded.
        /// </summary>
        public bool DeleteSample(Sample sample)
        {
            bool result = false;

            var dbEvent = new DbEvents(EventType.Sample, EventAction.SampleDeleted, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, sample.Name, sample.Version, sample.SampleId));
            if (_eventController.Add(dbEvent))
            {
                result = RemoveSample(sample);
            }

            return result;
        }

        /// <summary>
        /// Deletes the stored row without logging an event. DeleteSample and Revert call it, and
        /// each handles the logging.
        /// </summary>
        private bool RemoveSample(Sample sample)
        {
            var dbSample = _sampleQuery.Get(sample.SampleId);
            return (_sampleQuery.Delete(dbSample));
        }

        /// <summary>
        /// Saves the sample as a new DbSample row and returns the Add or Insert result, or false
        /// when the event is not recorded. isImport is checked before isRevert, so a call with both
        /// set is logged as an import. oldVersion only goes into the revert event text.
        /// </summary>
        public override bool Save(Sample sample, bool isImport = false, bool isRevert = false, int oldVersion = 0)
        {
            var result = false;
            DbEvents dbEvent;

            if (isImport)
            {
                // Import and revert events pass an empty fourth argument, while a plain save
                // passes the spectrometer serial number.
                dbEvent = new DbEvents(EventType.Sample, EventAction.SampleImported, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, sample.Name, sample.Version, sample.SampleId));
            }
            else if (isRevert)
            {
                if (string.IsNullOrEmpty(SaveComment))
                {
                    // The revert formats take the version being written and oldVersion, the
                    // archived version it came from.
                    dbEvent = new DbEvents(EventType.Sample, EventAction.SampleReverted, CurrentUser.UserName, "",
                        string.Format(ControllerStrings.ObjectRevertEventDetails, sample.Name, sample.Version, sample.SampleId, oldVersion));
                }
                else
                {
                    dbEvent = new DbEvents(EventType.Sample, EventAction.SampleReverted, CurrentUser.UserName, "",
                        string.Format(ControllerStrings.ObjectRevertEventDetailsComment, sample.Name, sample.Version, SaveComment, sample.SampleId, oldVersion));
                }
            }
            else if (string.IsNullOrEmpty(SaveComment))
            {
                dbEvent = new DbEvents(EventType.Sample, EventAction.SampleSaved, CurrentUser.UserName, sample.SampleSpectrometerData.SerialNumber,
                    string.Format(ControllerStrings.ObjectEventDetails, sample.Name, sample.Version, sample.SampleId));
            }
            else
            {
                dbEvent = new DbEvents(EventType.Sample, EventAction.SampleSaved, CurrentUser.UserName, sample.SampleSpectrometerData.SerialNumber,
                    string.Format(ControllerStrings.ObjectEventDetailsComment, sample.Name, sample.Version, SaveComment, sample.SampleId));
            }

            if (_eventController.Add(dbEvent))
            {
                // The JSON text is taken once and stored as the row's Json; the signing methods
                // hash the same AsText output.
                var json = AsText(sample);

                // A new row is created, not loaded, so it starts without signatures; Revert
                // deletes the existing row first for this reason.
                var dbSample = new DbSample(
                    dbEvent.EventId,
                    sample.SampleId,
                    sample.Name,
                    json,
                    new GlobalDateTime(sample.ComplianceMetaData.Created),
                    sample.SampleSpectrometerData.SerialNumber);

                // A reduced copy of each result (name, source library, score, details, type, Cas)
                // is serialized into ResultTable alongside the full Json.
                var results = new SampleResults();
                results.PValueResult = sample.PValueResult;
                results.Results = sample.Results.Select(x => new SampleResultBrief()
                {
                    Name = x.Name,
                    SourceLibraryName = x.SourceLibraryName,
                    SourceLibraryGuid = x.SourceLibraryGuid,
                    ResultScore = x.ResultScore,
                    ResultDetails = x.ResultDetails,
                    ResultType = x.ResultType,
                    Cas = x.Cas
                }).ToList();

                dbSample.ResultTable = JsonTools.Serialize(results);
                // Like EditSample, the version comes from the archive: with no archived copy
                // GetHighestVersion returns 0, so a first save gets version 1.
                dbSample.Version = GetHighestVersion(dbSample.SampleId) + 1;

                _sampleQuery.ArchiveSample(dbSample, dbEvent.EventId, SaveComment);
                // Imports go through Insert and other saves through Add; InsertSamples passes
                // isImport so the imported sample keeps its own SampleId.
                if (isImport)
                {
                    result = _sampleQuery.Insert(dbSample);
                }
                else
                {
                    result = _sampleQuery.Add(dbSample);
                }

                // Cleared only after the event is recorded; if Add fails, SaveComment keeps its
                // value for the next call.
                SaveComment = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Saves a sample as the acquisition and the device download do: a sample not stored yet
        /// as new, a stored one as an edit. ESignedOptions.None is the only signing option.
        /// </summary>
        public bool Save(Sample sample, bool existingSample, ESignedOptions signAction)
        {
            // An existing sample goes through EditSample, which logs SampleEdited; a new one goes
            // through the override Save with default flags, which logs SampleSaved with the serial
            // number.
            return existingSample ? EditSample(sample) : Save(sample);
        }

        /// <summary>
        /// Returns the stored row itself, with no adapter and no exception handling.
        /// </summary>
        public DbSample LoadDbSample(Guid sampleId)
        {
            return _sampleQuery.Get(sampleId);
        }

        /// <summary>
        /// Wraps the stored row with the user ids of its level one and level two signers. A missing
        /// row leaves dbSample null, the Select throws, and the catch logs it and returns null.
        /// </summary>
        public override SampleAdapter Load(Guid sampleId)
        {
            SampleAdapter sampleAdapter = null;

            try
            {
                var dbSample = _sampleQuery.Get(sampleId);

                sampleAdapter = new SampleAdapter(
                    dbSample,
                    dbSample.LevelOneSignatures.Select(x => x.User).ToList(),
                    dbSample.LevelTwoSignatures.Select(x => x.User).ToList());
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "Load", ex);
            }

            return sampleAdapter;
        }

        /// <summary>
        /// Builds one adapter per stored row; if an exception is thrown partway, it is logged and
        /// the adapters built so far are returned.
        /// </summary>
        public List<SampleAdapter> GetAll()
        {
            List<SampleAdapter> samples = new List<SampleAdapter>();

            try
            {
                var dbSamples = _sampleQuery.GetAll();
                foreach (var dbSample in dbSamples)
                {
                    var levelOneSignatories = dbSample.LevelOneSignatures.Select(x => x.User).ToList();
                    var levelTwoSignatories = dbSample.LevelTwoSignatures.Select(x => x.User).ToList();

                    samples.Add(new SampleAdapter(dbSample, levelOneSignatories, levelTwoSignatories));
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "GetAll", ex);
            }

            return samples;
        }

        public List<DbArchiveSample> GetAllArchived()
        {
            // Sorted by Name only, so the versions of one sample keep whatever order the query
            // returns.
            return _sampleQuery.GetAllArchived().OrderBy(x => x.Name).ToList();
        }

        public List<DbArchiveSample> GetAllArchivedById(Guid sampleId)
        {
            // No ordering is applied here; GetHighestVersion sorts the result itself.
            return _sampleQuery.GetAllArchivedById(sampleId).ToList();
        }

        /// <summary>
        /// Signs the adapter's sample at the given level after _sigController checks the user name,
        /// sample id, password hash and level. Every failure is reported through messageWindows and
        /// nothing is returned; a null sampleAd does nothing.
        /// </summary>
        public void ApplySignature(string UserName, string Reason, string Comment, SampleAdapter sampleAd, SecureString password, int level, MessageWindows messageWindows)
        {
            if (sampleAd != null)
            {
                // The Guid is derived from the user name and is the key the signing methods use to
                // look up the user.
                var userGuid = Sha1Key.GuidFromString(UserName);
                var retVal = _sigController.ValidateUserForSigningSample(UserName, sampleAd.Sample.SampleId, Sha1Key.GetHash(password), level);
                if (retVal.Successful)
                {
                    bool results = false;
                    // A level other than 1 or 2 leaves results false, so the user sees the
                    // SigningFailed message.
                    switch (level)
                    {
                        case 1:
                            results = SignSampleLevelOne(sampleAd.Sample, Reason, Comment, userGuid);
                            break;
                        case 2:
                            results = SignSampleLevelTwo(sampleAd.Sample, Reason, Comment, userGuid);
                            break;
                    }

                    if (!results)
                    {
                        messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.SigningFailed);
                    }
                }
                else
                {
                    messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, retVal.Message);
                }
            }
        }

        /// <summary>
        /// Removes every signature from the sample once the user's credentials check out, and
        /// reports failure or bad credentials through messageWindows.
        /// </summary>
        public void WithdrawSignatures(string UserName, string Reason, string Comment, SampleAdapter sampleAd, SecureString password, MessageWindows messageWindows)
        {
            if (sampleAd != null)
            {
                var userGuid = Sha1Key.GuidFromString(UserName);
                // A null user means the Guid and password hash did not match, and no signature is
                // touched.
                var user = _sigController.ValidateUserToWithdrawSignatures(userGuid, Sha1Key.GetHash(password));
                if (user != null)
                {
                    if (!WithdrawAllSignatures(sampleAd.Sample, user, Reason, Comment))
                    {
                        messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.WithdrawFailed);
                    }
                }
                else
                {
                    messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.InvalidCredentials);
                }
            }
        }

        /// <summary>
        /// Returns level one signatures first, then level two, each tagged with its level. Returns
        /// null, not an empty list, when the row is missing or an exception is caught.
        /// </summary>
        public List<SignatureAdapter> GetSignatures(Guid sampleId)
        {
            List<SignatureAdapter> sigAds = null;
            try
            {
                var dbSample = _sampleQuery.Get(sampleId);
                if (dbSample != null)
                {
                    sigAds = dbSample.LevelOneSignatures.Select((signature) =>
                    {
                        return new SignatureAdapter(1, signature.Created, signature.User, signature.UserName, signature.Reason, signature.Comment);
                    }).ToList();
                    sigAds.AddRange(dbSample.LevelTwoSignatures.Select((signature) =>
                    {
                        return new SignatureAdapter(2, signature.Created, signature.User, signature.UserName, signature.Reason, signature.Comment);
                    }));
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(Logger, "GetSignatures", ex);
            }
            return sigAds;
        }

        /// <summary>
        /// Needs a valid ComplianceController singleton, otherwise returns false without doing
        /// anything. The signature is an RSA signature over a hash of the sample's JSON, made with
        /// the signer's key, and the public part of the key is stored with it.
        /// </summary>
        public bool SignSampleLevelOne(Sample sample, string reason, string comment, Guid userGuid)
        {
            var result = false;
            if (ComplianceController.SingletonValid())
            {
                var user = ComplianceController.Singleton().UsersController.GetUser(userGuid);

                // The hash covers the in-memory sample passed in, not the Json stored in the row.
                var hash = Rsa.SignData(Sha1Key.ComputeHash(AsText(sample)), user.RsaXmlParameters);
                var dbEvent = new DbEvents(EventType.Sample, EventAction.SampleSignedLevelOne, user.UserName, string.Empty, string.Format(ControllerStrings.ObjectSigned, sample.Name, reason, comment, sample.Version, sample.SampleId));
                var dbSig = new DbSampleLevelOneSignature(dbEvent.EventId, user.UserId, user.UserName, reason, comment, hash, Rsa.GetPublicProperties(user.RsaXmlParameters));
                var dbSample = _sampleQuery.Get(sample.SampleId);

                // The && means the signature row is written only if the event was recorded, and
                // the sample row is saved only if both steps succeeded.
                if (_eventController.Add(dbEvent) && _sampleSignatureQuery.AddLevelOne(dbSig))
                {
                    dbSample.LevelOneSignatures.Add(dbSig);
                    // The row is marked as level 1 and saved with the new signature in its
                    // collection.
                    dbSample.SignatureLevel = 1;
                    result = _sampleQuery.SaveFlush(dbSample);
                }
            }

            return result;
        }

        /// <summary>
        /// Same steps as SignSampleLevelOne, but it writes a level two signature row and sets
        /// SignatureLevel to 2.
        /// </summary>
        public bool SignSampleLevelTwo(Sample sample, string reason, string comment, Guid userGuid)
        {
            var result = false;
            if (ComplianceController.SingletonValid())
            {
                var user = ComplianceController.Singleton().UsersController.GetUser(userGuid);

                var hash = Rsa.SignData(Sha1Key.ComputeHash(AsText(sample)), user.RsaXmlParameters);
                var dbEvent = new DbEvents(EventType.Sample, EventAction.SampleSignedLevelTwo, user.UserName, string.Empty, string.Format(ControllerStrings.ObjectSigned, sample.Name, reason, comment, sample.Version, sample.SampleId));
                var dbSig = new DbSampleLevelTwoSignature(dbEvent.EventId, user.UserId, user.UserName, reason, comment, hash, Rsa.GetPublicProperties(user.RsaXmlParameters));
                var dbSample = _sampleQuery.Get(sample.SampleId);

                if (_eventController.Add(dbEvent) && _sampleSignatureQuery.AddLevelTwo(dbSig))
                {
                    dbSample.LevelTwoSignatures.Add(dbSig);
                    dbSample.SignatureLevel = 2;
                    result = _sampleQuery.SaveFlush(dbSample);
                }
            }

            return result;
        }

        /// <summary>
        /// Starts from true and ANDs in each save and signature deletion, so a sample with no
        /// signatures returns true. Each removed signature gets its own SampleSigWithdraw event
        /// recording the original signer, reason, comment and time.
        /// </summary>
        public bool WithdrawAllSignatures(Sample sample, DbUser user, string reason, string comment)
        {
            var result = true;
            var dbSample = _sampleQuery.Get(sample.SampleId);
            // Copies are iterated because the loops remove items from the row's collections, which
            // would break enumeration of those collections.
            var levelOneSigs = new List<DbSampleLevelOneSignature>(dbSample.LevelOneSignatures);
            var levelTwoSigs = new List<DbSampleLevelTwoSignature>(dbSample.LevelTwoSignatures);

            foreach (var sig in levelOneSigs)
            {
                // The signature leaves the collection before its event is logged; if the event
                // fails, the removal stays in memory and is saved with the next signature's
                // SaveFlush.
                if (dbSample.LevelOneSignatures.Remove(sig))
                {
                    if (_eventController.Add(new DbEvents(EventType.Sample, EventAction.SampleSigWithdraw, user.UserName, string.Empty,
                        string.Format(ControllerStrings.ObjectSigWithdraw, dbSample.Name, reason, comment, sig.Level, new GlobalDateTime(sig.Created), sig.UserName, sig.Reason, sig.Comment))))
                    {
                        // The level is reset and the row saved after every removal, not once at
                        // the end.
                        dbSample.SignatureLevel = 0;
                        result &= _sampleQuery.SaveFlush(dbSample);
                        result &= _sampleSignatureQuery.RemoveLevelOne(sig);
                    }
                }
            }

            // The in-memory sample is cleared whether or not every database step succeeded.
            sample.LevelOneSignatures.Clear();

            // Level TWO
            foreach (var sig in levelTwoSigs)
            {
                // Combined with &&, this matches the nested checks of level one: the event is
                // logged only when the removal from the collection worked.
                if (dbSample.LevelTwoSignatures.Remove(sig) && _eventController.Add(new DbEvents(EventType.Sample, EventAction.SampleSigWithdraw, user.UserName, string.Empty,
                    string.Format(ControllerStrings.ObjectSigWithdraw, dbSample.Name, reason, comment, sig.Level, new GlobalDateTime(sig.Created), sig.UserName, sig.Reason, sig.Comment))))
                {
                    dbSample.SignatureLevel = 0;
                    result &= _sampleQuery.SaveFlush(dbSample);
                    result &= _sampleSignatureQuery.RemoveLevelTwo(sig);
                }
            }

            sample.LevelTwoSignatures.Clear();

            return result;
        }

        //bool to see if it's a compliance version or not
        public Tuple<List<Sample>, ERR> ImportSamples(bool compliance)
        {
            // Reads samples from files without storing them; InsertSamples stores the result. The
            // error starts as not set.
            List<Sample> samples = new List<Sample>();
            var err = new ERR(false);
            try
            {
                if (GlobalParams.IsVelvivel)
                {
                    // In compliance mode the dialog offers only .srmp files; otherwise it offers
                    // several spectral formats.
                    var importResult = _rh.ImportList<Sample>(
                        compliance, compliance ?
                        "Protected Sample (.srmp)|*.srmp"
                        : "Spectral Files (*.srmp;*.json;*.lrm;*.rmn;*.spc;*.txt;*.lib;)|*.srmp;*.json;*.lrm;*.rmn;*.RMN;*.spc;*.SPC;*.txt;*.TXT;*.lib;*.LIB;");

                    // A null flag from ImportList leaves an empty list and no error, true takes
                    // the imported list, and false reports an incorrect file.
                    if (importResult.Item2 == null) err.IsAnError = false;
                    else if (importResult.Item2.Value)
                    {
                        samples = importResult.Item1;
                    }
                    else
                    {
                        err.IsAnError = true;
                        err.ErrorMessage = ControllerStrings.IMPORT_ERROR_INCORRECTFILE;
                    }
                }
                else
                {
                    // On this path samples are read as RMN, and no error is set unless an
                    // exception is thrown.
                    samples = _rh.ImportRmnAsSample();
                }
            }
            catch (Exception ex)
            {
                // Any exception gives a generic message, and the list is whatever was assigned
                // before the throw.
                err.IsAnError = true;
                err.ErrorMessage = "Unhandled Exception";
                SystemLogger.Exception(_logger, "Error importing a Sample", ex);
            }
            return new Tuple<List<Sample>, ERR>(samples, err);
        }

        /// <summary>
        /// Stores the samples from ImportSamples and returns the same tuple with its error updated.
        /// A sample whose id is already stored is skipped, and its message replaces any earlier
        /// one. A failed Save stops the loop, so the samples after it are not stored.
        /// </summary>
        public Tuple<List<Sample>, ERR> InsertSamples(Tuple<List<Sample>, ERR> results)
        {

            try
            {
                if (results.Item1 != null)
                {
                    foreach (var sample in results.Item1)
                    {
                        SamplesImporting.Raise();
                        if (SampleExists(sample.SampleId))
                        {
                            results.Item2.IsAnError = true;
                            results.Item2.ErrorMessage = string.Format(ControllerStrings.IMPORT_SAMPLEEXISTS, sample.Name);
                        }
                        else
                        {
                            // The signatures are copied and the lists emptied before Save, so Save
                            // sees the sample without them. Afterwards the copies are added as
                            // database rows that keep their original ids, events, hashes and keys.
                            var levelOneSigs = new List<BaseSignature>(sample.LevelOneSignatures);
                            var levelTwoSigs = new List<BaseSignature>(sample.LevelTwoSignatures);
                            sample.LevelOneSignatures.Clear();
                            sample.LevelTwoSignatures.Clear();
                            // isImport makes Save log SampleImported and use Insert.
                            if (!Save(sample, true))
                            {
                                results.Item2.IsAnError = true;
                                results.Item2.ErrorMessage = ControllerStrings.IMPORT_ERROR_INCORRECTFILE;
                                break;
                            }

                            // The row just saved is reloaded so the signatures can be attached to
                            // it.
                            DbSample dbSample = _sampleQuery.Get(sample.SampleId);
                            foreach (var sig in levelOneSigs)
                            {
                                DbSampleLevelOneSignature dbSampleLevelOneSignature =
                                    new DbSampleLevelOneSignature
                                    {
                                        SignatureId = sig.SignatureId,
                                        Created = sig.Created,
                                        Level = sig.Level,
                                        EventId = sig.EventId,
                                        User = sig.User,
                                        UserName = sig.UserName,
                                        Reason = sig.Reason,
                                        Comment = sig.Comment,
                                        SignedHashValue = sig.SignedHashValue,
                                        RsaXmlParameters = sig.RsaXmlParameters
                                    };

                                // Only signatures whose row was stored are added. SignatureLevel
                                // ends at 1 when any level one signature was added and at 2 when
                                // any level two signature was added.
                                if (_sampleSignatureQuery.AddLevelOne(dbSampleLevelOneSignature))
                                {
                                    dbSample.LevelOneSignatures.Add(dbSampleLevelOneSignature);
                                    dbSample.SignatureLevel = 1;
                                }

                            }

                            foreach (var sig in levelTwoSigs)
                            {

                                DbSampleLevelTwoSignature dbSampleLevelTwoSignature =
                                    new DbSampleLevelTwoSignature
                                    {

                                        SignatureId = sig.SignatureId,
                                        Created = sig.Created,
                                        Level = sig.Level,
                                        EventId = sig.EventId,
                                        User = sig.User,
                                        UserName = sig.UserName,
                                        Reason = sig.Reason,
                                        Comment = sig.Comment,
                                        SignedHashValue = sig.SignedHashValue,
                                        RsaXmlParameters = sig.RsaXmlParameters
                                    };

                                if (_sampleSignatureQuery.AddLevelTwo(dbSampleLevelTwoSignature))
                                {
                                    dbSample.LevelTwoSignatures.Add(dbSampleLevelTwoSignature);
                                    dbSample.SignatureLevel = 2;
                                }
                            }

                            // One SaveFlush per sample stores all the attached signatures and the
                            // final SignatureLevel together.
                            _sampleQuery.SaveFlush(dbSample);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Error importing a Sample", ex);
            }

            return results;
        }

        /// <summary>
        /// A single sample goes to ExportSample and its own dialog. For several samples one dialog
        /// picks the folder and extension, and each sample is written to its own file in that
        /// folder. An empty list throws at samples[0] when the dialog is built; the exception is
        /// caught and false is returned.
        /// </summary>
        public bool ExportSamples(List<SampleAdapter> samples, bool compliance)
        {
            bool result = false;
            try
            {
                if (samples.Count == 1)
                {
                    result = ExportSample(samples.First(), compliance);
                }
                else
                {
                    // We want to force the users to pick an explicit filename with an explicit extension for each filetype 
                    SaveFileDialog sfd = new SaveFileDialog
                    {
                        FileName = $"{samples[0].Sample.Name}_Sample({samples[0].Sample.JsonVersion})_{DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss-ff")}",
                        AddExtension = true,
                        Filter = compliance ? "Protected Sample (.srmp)|*.srmp|RMN File (.rmn)|*.rmn|SPC File (.spc)|*.spc|ASCII File (.txt)|*.txt" :
                        "Protected Sample (.srmp)|*.srmp|Sample (.json)|*.json|RMN File (.rmn)|*.rmn|SPC File (.spc)|*.spc|ASCII File (.txt)|*.txt|LIB File (.lib)|*.lib|ALL (all)|*all",
                        Title = DataTypesStrings.Export,
                        InitialDirectory = Path.GetDirectoryName(RecordHandler.LastSaveFilePath),
                        OverwritePrompt = true
                    };

                    // ShowDialog returns a nullable bool whose Value is read directly; false means
                    // the user cancelled, which counts as success.
                    if (sfd.ShowDialog().Value)
                    {
                        ERR err = new ERR(false);
                        // The chosen path sets the InitialDirectory of the next export dialog.
                        RecordHandler.LastSaveFilePath = sfd.FileName;
                        result = true;
                        foreach (var eachSample in samples)
                        {
                            if (GlobalParams.IsVelvivel)
                            {
                                // Current signatures are reloaded from the database onto the
                                // sample before export, so the file carries the stored signatures.
                                var ds = _sampleQuery.Get(eachSample.Sample.SampleId);
                                eachSample.Sample.LevelOneSignatures = ds.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
                                eachSample.Sample.LevelTwoSignatures = ds.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();
                                err = _rh.Export(eachSample.Sample, Path.Combine(Path.GetDirectoryName(sfd.FileName), $"{eachSample.Sample.Name}_Sample_{DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss-ff")}{Path.GetExtension(sfd.FileName)}"));
                                // A null err writes no event and leaves result unchanged for that
                                // sample.
                                if (err != null)
                                {
                                    DbEvents dbEvent = new DbEvents(EventType.Sample,
                                        EventAction.SampleExported, CurrentUser.UserName, string.Empty,
                                        string.Format(ControllerStrings.ObjectEventDetails, eachSample.Name,
                                            eachSample.Sample.Version, eachSample.Sample.SampleId));

                                    // ANDed over all samples, so one failed event or export makes
                                    // the whole call return false.
                                    result &= _eventController.Add(dbEvent) && (!err.IsAnError);
                                }
                            }
                            else
                            {
                                // The file name includes the first group of the sample id: an id
                                // starting "1a2b3c4d-" gives "Name(1a2b3c4d)_Sample(...)". result
                                // is replaced with this sample's outcome rather than ANDed.
                                err = _rh.SaveRmnFile(err, Path.Combine(Path.GetDirectoryName(sfd.FileName), $"{eachSample.Sample.Name}({eachSample.Sample.SampleId.ToString().Split('-').FirstOrDefault()})_Sample({eachSample.Sample.JsonVersion})_{DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")}{Path.GetExtension(sfd.FileName)}"), new List<SpectrumItem>() { eachSample.Sample.ToSpectrumItem() });
                                result = err != null && !err.IsAnError;
                            }
                        }
                    }
                    else
                    {
                        // The user cancelled
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Error exporting Samples", ex);
            }

            return result;
        }

        /// <summary>
        /// Exports one sample through _rh's own dialog. On the compliance-capable path, export
        /// events are logged and a cancel counts as success.
        /// </summary>
        public bool ExportSample(SampleAdapter sample, bool compliance)
        {
            bool result = false;

            if (GlobalParams.IsVelvivel)
            {
                var ds = _sampleQuery.Get(sample.Sample.SampleId);
                sample.Sample.LevelOneSignatures = ds.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
                sample.Sample.LevelTwoSignatures = ds.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();
                // Export returns null when nothing is written, true on success and false on
                // failure.
                bool? exportResult = _rh.Export(
                    sample.Sample, compliance,
                    $"{sample.Sample.Name}_Sample_{DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")}",
                    compliance ?
                    "Protected Sample (.srmp)|*.srmp|RMN File (.rmn)|*.rmn|SPC File (.spc)|*.spc|ASCII File (.txt)|*.txt"
                    : "Protected Sample (.srmp)|*.srmp|Sample (.json)|*.json|RMN File (.rmn)|*.rmn|SPC File (.spc)|*.spc|ASCII File (.txt)|*.txt|LIB File (.lib)|*.lib|ALL (all)|*all");
                result = false;
                if (exportResult != null)
                {
                    DbEvents dbEvent = new DbEvents(EventType.Sample, EventAction.SampleExported, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, sample.Name, sample.Sample.Version, sample.Sample.SampleId));
                    // A recorded event and a successful write are both needed for true.
                    result = _eventController.Add(dbEvent) && exportResult.Value;
                }
                else
                {
                    // The user cancelled
                    result = true;
                }
            }
            else
            {
                // On this path no event is logged and no signatures are reloaded.
                result = _rh.ExportSample(sample.Sample);
            }

            return result;
        }

        /// <summary>
        /// True when the id has a stored row; archived copies are not checked.
        /// </summary>
        public bool SampleExists(Guid opGuid)
        {
            return (_sampleQuery.Get(opGuid) != null);
        }

        public bool SampleInArchive(Guid sampleGuid, int sampleVersion)
        {
            // True when any archived copy has a version at or above sampleVersion: with archived
            // versions 1 to 3, version 2 gives true and version 4 gives false.
            return _sampleQuery.GetAllArchivedById(sampleGuid).Where((archiveSample) => { return archiveSample.Version >= sampleVersion; }).Any();
        }

        public int GetHighestVersion(Guid sampleGuid)
        {
            // Sorted ascending so Last is the highest; with no archived copies it returns 0, so
            // the first stored version becomes 1.
            var list = GetAllArchivedById(sampleGuid).OrderBy(x => x.Version).ToList();
            if (!list.Any())
            {
                return 0;
            }

            return list.Last().Version;
        }

        /// <summary>
        /// Revert to a previous version of the sample.
        /// </summary>
        /// <param name="archiveDbSample"></param>
        /// <returns>Revert Success</returns>
        public bool Revert(DbArchiveSample archiveDbSample)
        {
            // Loads the archived JSON as a sample and saves it as the newest version, with a
            // revert event naming both the new version and oldVersion. A stored sample with any
            // signature is not reverted, and the method returns false.
            bool ret = true;
            var oldVersion = archiveDbSample.Version;
            var oldSample = JsonTools.Deserialize<Sample>(archiveDbSample.Json);
            var sample = _sampleQuery.Get(oldSample.SampleId);

            if (sample != null) //In the db
            {
                //If there are no signatures, we can revert
                if (!sample.LevelOneSignatures.Any() && !sample.LevelTwoSignatures.Any())
                {
                    // This Version only feeds the event text; Save works out the stored version
                    // the same way. For example, with archived versions 1 to 5, reverting to 2
                    // logs version 6 with old version 2.
                    oldSample.Version = GetHighestVersion(sample.SampleId) + 1;
                    // The current row is deleted first because Save adds a new row under the same
                    // SampleId, and that row starts with no signatures.
                    RemoveSample(oldSample);
                    ret = Save(oldSample, false, true, oldVersion);
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                // A sample whose row no longer exists is saved back as a reverted new version,
                // numbered the same way.
                oldSample.Version = GetHighestVersion(oldSample.SampleId) + 1;
                Save(oldSample, false, true, oldVersion);

            }

            return ret;
        }
    }
}
