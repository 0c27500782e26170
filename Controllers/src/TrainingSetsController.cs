/*
 * Manages versioned training-set libraries held in the database: it loads them into LibraryAdapter
 * objects with their signer lists, edits sample lists in memory, writes new and updated entries
 * with audit events and archive copies, and handles delete, export, import, revert, p-value model
 * generation and two levels of electronic signatures. Create and Update follow the same sequence.
 * They build per-sample events and one main event chosen from the requested action, add them
 * through the EventController, and only if the last add succeeds do they archive the entry and
 * save it. CurrentComment is shared state. A caller sets it before an operation, and it goes into
 * event details and archive calls. Update and Create clear it once they act on an entry, and
 * Revert always clears it. Signing first validates the user through SignaturesController, then
 * hashes the serialized library, signs the hash with the user's RSA parameters, and stores the
 * signature alongside a signature event.
 */
using VelvivelPredictionFramework.DataTypes;
using Microsoft.Win32;
using Torratra.Compliance.Sql;
using Torratra.Common;
using Torratra.Compliance.ORM;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.SQL;
using Torratra.DataTypes;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.Sample;
using Torratra.DataTypes.Signatures;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;
using Torratra.Processing.PValuePredictionModel;
using Torratra.Records;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Torratra.Compliance.Resources;
using WpfStrings = WpfComponents.WpfStrings.WpfDialogStrings;
using WpfComponents;

namespace Controllers
{
    /// <summary>
    /// Library controller for training sets; every persistent change goes through the query objects
    /// taken from the DatabaseManager and is followed by a flush of that manager.
    /// </summary>
    public class TrainingSetsController : ILibraryController
    {
        /// <summary>
        /// A source tag passed to SystemLogger.Exception, not a logger object.
        /// </summary>
        const String _logger = "Controllers." + nameof(TrainingSetsController);

        private readonly DatabaseManager _dbManager;
        private readonly EventController _eventController;

        private readonly TrainingQuery _trainingQuery;
        private readonly TrainingSignatureQuery _trainingSignatureQuery;

        private readonly DbUser _currentUser;

        /// <summary>
        /// Static, so one model controller is shared by every instance of this class;
        /// GeneratePValueModel creates it on first use.
        /// </summary>
        private static PValueModelController _pValueModelController;

        /// <summary>
        /// Performs the file-level export and import work for Export, ExportLibrary and Import.
        /// </summary>
        private RecordHandler _rh;
        private string _currentComment;
        public ThreadedEvent<EventArgs> RefreshEvent = new ThreadedEvent<EventArgs>();

        #region CONSTRUCTORS
        /// <summary>
        /// The training and signature query objects are read from dbManager once here and kept, so
        /// later calls use those instances rather than re-reading them from the manager.
        /// </summary>
        public TrainingSetsController(DatabaseManager dbManager, EventController eventController, DbUser currentUser, SignaturesController signaturesController)
        {
            _dbManager = dbManager;
            _eventController = eventController;

            _trainingQuery = _dbManager.TrainingQuery;
            _trainingSignatureQuery = _dbManager.TrainingSignatureQuery;
            _currentUser = currentUser;
            SignaturesController = signaturesController;

            _rh = new RecordHandler();
            // Starting empty means a revert run through Create uses the comment-free event text
            // unless a caller sets a comment first.
            CurrentComment = string.Empty;
        }
        #endregion

        #region PROPERTIES
        public SignaturesController SignaturesController { get; set; }

        /// <summary>
        /// Set by the caller before Archive, Update, Create or Revert. Comment-bearing actions and
        /// ArchiveTraining read it, and it is reset to empty after Update, Create and Revert.
        /// </summary>
        public string CurrentComment
        {
            get { return _currentComment; }
            set { _currentComment = value; }
        }
        #endregion

        #region RETRIEVE
        /// <summary>
        /// Builds one adapter per stored training, passing the DbTraining itself together with the
        /// User values of its level-one and level-two signatures; an empty table gives an empty
        /// list.
        /// </summary>
        public List<LibraryAdapter> LoadAll()
        {
            var dbTrainings = _trainingQuery.GetAll();
            var results = new List<LibraryAdapter>();
            foreach (var dbTraining in dbTrainings)
            {
                var levelOneSignatures = dbTraining.LevelOneSignatures.Select(x => x.User).ToList();
                var levelTwoSignatures = dbTraining.LevelTwoSignatures.Select(x => x.User).ToList();
                results.Add(new LibraryAdapter(dbTraining, levelOneSignatures, levelTwoSignatures));
            }
            return results;
        }

        /// <summary>
        /// Unlike LoadAll, this passes dbTraining.ToLibrary() to the adapter. The id is expected to
        /// exist, because a null result from Get throws on the signature lists.
        /// </summary>
        public LibraryAdapter Load(Guid trainGuid)
        {
            DbTraining dbTraining = _trainingQuery.Get(trainGuid);
            var levelOneSignatures = dbTraining.LevelOneSignatures.Select(x => x.User).ToList();
            var levelTwoSignatures = dbTraining.LevelTwoSignatures.Select(x => x.User).ToList();
            return new LibraryAdapter(dbTraining.ToLibrary(), levelOneSignatures, levelTwoSignatures);
        }
        #endregion
        #region ADD/REMOVE SAMPLE
        /// <summary>
        /// Keeps SampleIds unique within the library. If a sample with the same SampleId is already
        /// present, nothing is added and null is returned. Otherwise the wrapped sample is appended
        /// and returned.
        /// </summary>
        public LibrarySample AddSample(Library library, Sample sample)
        {
            LibrarySample newSample = null;
            if (!library.Samples.Any(n => n.SampleId.Equals(sample.SampleId)))
            {
                newSample = new LibrarySample(sample);
                library.Samples.Add(newSample);
            }

            return newSample;
        }

        /// <summary>
        /// Assigns a new filtered list to library.Samples instead of removing in place, so any
        /// other holder of the old list still sees the sample; returns whether the id was present.
        /// </summary>
        public bool RemoveSample(Library library, Guid sample)
        {
            var sampleExists = library.Samples.Any(n => n.SampleId.Equals(sample));
            if (sampleExists)
            {
                library.Samples = library.Samples.Where(n => !n.SampleId.Equals(sample)).ToList();
            }

            return sampleExists;
        }
        #endregion

        #region ARCHIVE / UPDATE / CREATE / DELETE / PMODEL
        /// <summary>
        /// A null train returns false and does nothing. Otherwise the DbEvents object is built only
        /// to supply an EventId to ArchiveTraining along with CurrentComment; this method does not
        /// pass it to _eventController. The flush runs whatever ArchiveTraining returns.
        /// </summary>
        public bool Archive(DbTraining train)
        {
            bool results = false;
            if (train != null)
            {
                var eventDb = new DbEvents(EventType.Library, EventAction.Exception_TrainingLibraryArchive, _currentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, train.Name, train.Version, train.TrainingId));
                results = _trainingQuery.ArchiveTraining(train, eventDb.EventId, CurrentComment);
                _dbManager.Flush();
            }
            return results;
        }

        /// <summary>
        /// Writes a new version of an existing library. If no entry exists for library.Id, it
        /// returns false and leaves CurrentComment untouched.
        /// </summary>
        public bool Update(Library library, EventAction action)
        {
            var success = false;
            var entry = _trainingQuery.Get(library.Id);
            if (entry != null)
            {
                // The stored JSON is the previous state. Comparing it with the incoming samples by
                // SampleId yields the deleted and added sets. For example, stored {A,B} and
                // incoming {B,C} give one deleted event for A and one added event for C.
                var existingSamples = entry.Json.Deserialize<Library>().Samples;
                var sampleEvents = new List<DbEvents>();
                foreach (var sampleDeleted in existingSamples.Where(existingSample => !library.Samples.Any(newSample => newSample.SampleId.Equals(existingSample.SampleId))).ToList())
                {
                    // The event text uses the incoming library.Version + 1 because the real
                    // version number is assigned only further down.
                    sampleEvents.Add(new DbEvents(EventType.Library, EventAction.Information_TrainingLibrarySampleDeleted, _currentUser.UserName, "", string.Format(ControllerStrings.TRAINING_SAMPLE_DELETED, library.Name, library.Version + 1, sampleDeleted.Name, sampleDeleted.SampleId.ToString())));
                }

                foreach (var sampleAdded in library.Samples.Where(existingSample => !existingSamples.Any(newSample => newSample.SampleId.Equals(existingSample.SampleId))).ToList())
                {
                    sampleEvents.Add(new DbEvents(EventType.Library, EventAction.Information_TrainingLibrarySampleAdded, _currentUser.UserName, "", string.Format(ControllerStrings.TRAINING_SAMPLE_ADDED, library.Name, library.Version + 1, sampleAdded.Name, sampleAdded.SampleId.ToString())));
                }

                // The new version is one above the highest archived version, not one above the
                // incoming value. Archived versions 1, 2 and 3 give 4. GetHighestVersion throws if
                // nothing is archived for this id.
                library.Version = GetHighestVersion(library.Id) + 1;
                // ModelJson is set before SyncLibrary, and the entry that SyncLibrary returns
                // replaces the local reference, so the save below works on the synced object.
                entry.ModelJson = library.TrainingSetModel;
                entry = entry.SyncLibrary(library);

                DbEvents dbEvent;
                // Maps the requested action to the logged one. The comment variant is logged as
                // Updated with CurrentComment in the text, a plain Updated stays Updated, and any
                // other action is logged as Information_TrainingLibraryUpdate.
                switch (action)
                {
                    case EventAction.Exception_TrainingLibraryUpdateComment:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryUpdated, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetailsComment, library.Name, library.Version, CurrentComment, library.Id));
                        break;
                    case EventAction.Information_TrainingLibraryUpdated:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryUpdated, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                        break;
                    default:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryUpdate, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                        break;
                }
                // Each Add overwrites success, so the value tested below reflects only the last
                // event added: the last sample event if there is one, otherwise the main event.
                success = _eventController.Add(dbEvent);

                foreach (var sampleEvent in sampleEvents)
                {
                    success = _eventController.Add(sampleEvent);
                }

                if (success)
                {
                    // The saved entry points at the main event. Archive then stores the already
                    // synced entry, so the archive copy holds the new version; its return value is
                    // ignored.
                    entry.EventId = dbEvent.EventId;
                    Archive(entry);
                    success = _trainingQuery.SaveFlush(entry);
                    _dbManager.Flush();
                }
                CurrentComment = string.Empty;
            }
            return success;
        }

        /// <summary>
        /// Inserts a library that has no live entry with the same id; if one exists, it returns
        /// false and leaves CurrentComment as it is. oldVersion is read only by the revert event
        /// texts.
        /// </summary>
        public bool Create(Library library, EventAction action, int oldVersion = 0)
        {
            var success = false;

            var entry = _trainingQuery.Get(library.Id);
            if (entry == null)
            {
                var sampleEvents = new List<DbEvents>();
                // Every sample counts as added, and these events carry library.Version unchanged,
                // since Create does not renumber.
                foreach (var sampleAdded in library.Samples)
                {
                    sampleEvents.Add(new DbEvents(EventType.Library, EventAction.Information_TrainingLibrarySampleAdded, _currentUser.UserName, "", string.Format(ControllerStrings.TRAINING_SAMPLE_ADDED, library.Name, library.Version, sampleAdded.Name, sampleAdded.SampleId)));
                }

                DbEvents dbEvent;
                // Maps the action to the logged one. The comment-create variant and both create
                // actions are logged as Created, both update actions as Updated, and Imported as
                // Imported. A revert is logged as Reverted with or without the comment, depending
                // on whether CurrentComment is empty. Any other action becomes
                // Information_TrainingLibraryUpdate.
                switch (action)
                {
                    case EventAction.Exception_TrainingLibraryCreateComment:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryCreated, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetailsComment, library.Name, library.Version, CurrentComment, library.Id));
                        break;
                    case EventAction.Information_TrainingLibraryCreated:
                    case EventAction.Exception_TrainingLibraryCreate:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryCreated, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                        break;
                    case EventAction.Information_TrainingLibraryUpdated:
                    case EventAction.Exception_TrainingLibraryUpdate:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryUpdated, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                        break;
                    case EventAction.Information_TrainingLibraryReverted:
                        if (string.IsNullOrEmpty(CurrentComment))
                        {
                            dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryReverted, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectRevertEventDetails, library.Name, library.Version, library.Id, oldVersion));
                        }
                        else
                        {
                            dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryReverted, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectRevertEventDetailsComment, library.Name, library.Version, CurrentComment, library.Id, oldVersion));
                        }
                        break;
                    case EventAction.Information_TrainingLibraryImported:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryImported, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                        break;
                    default:
                        dbEvent = new DbEvents(EventType.Library, EventAction.Information_TrainingLibraryUpdate, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                        break;
                }
                // As in Update, success ends up holding only the result of the last event add.
                success = _eventController.Add(dbEvent);

                foreach (var sampleEvent in sampleEvents)
                {
                    success = _eventController.Add(sampleEvent);
                }

                if (success)
                {
                    // The entry is built from the library only after the events are accepted. It
                    // gets the model JSON and the main event id, and it is archived before being
                    // added, so the archive also holds the created version.
                    entry = library.ToDbTraining();
                    entry.ModelJson = library.TrainingSetModel;
                    entry.EventId = dbEvent.EventId;
                    Archive(entry);
                    success = _trainingQuery.Add(entry);
                    _dbManager.Flush();
                }
                CurrentComment = string.Empty;
            }
            return success;
        }

        /// <summary>
        /// Deletes first. The delete event is recorded and the manager flushed only when the delete
        /// reports success; otherwise false is returned with no event.
        /// </summary>
        public bool Delete(Library library)
        {
            var success = _trainingQuery.Delete(library.Id);

            if (success)
            {
                var dbEvent = new DbEvents(EventType.Library, EventAction.Exception_TrainingLibraryDelete, _currentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                success = _eventController.Add(dbEvent);
                _dbManager.Flush();
            }

            return success;
        }

        /// <summary>
        /// False for a null user; otherwise true when GroupId is not below the numeric value of
        /// GroupName.User.
        /// </summary>
        public bool CanSignLevelOne()
        {
            return _currentUser != null && !(_currentUser.GroupId < (int)GroupName.User);
        }

        /// <summary>
        /// Narrows level one to group ids below GroupName.Approver, so it passes only when
        /// GroupName.User ≤ GroupId &lt; GroupName.Approver.
        /// </summary>
        public bool CanSignLevelTwo()
        {
            return CanSignLevelOne() && _currentUser.GroupId < (int)GroupName.Approver;
        }

        /// <summary>
        /// Withdrawal uses exactly the level-two rule.
        /// </summary>
        public bool CanWithdrawSignatures()
        {
            return CanSignLevelTwo();
        }

        /// <summary>
        /// Same test as CanSignLevelTwo, written out in full.
        /// </summary>
        public bool CanDelete()
        {
            return CanSignLevelOne() && _currentUser.GroupId < (int)GroupName.Approver;
        }

        public List<DbTraining> GetAllDbTrainings()
        {
            return _trainingQuery.GetAll();
        }

        /// <summary>
        /// The default result (0, not passing, no samples) is returned unchanged if anything throws
        /// before the assignment. The user name comes from the ComplianceController singleton
        /// rather than _currentUser. Each sample is copied into a new Sample carrying only
        /// SampleId, Name and Intensities.
        /// </summary>
        public ModelResult GeneratePValueModel(Library library)
        {
            ModelResult modelResults = new ModelResult(0f, false, new List<ISample>());
            try
            {
                if (_pValueModelController == null)
                {
                    _pValueModelController = new PValueModelController();
                }
                modelResults = _pValueModelController.GeneratePValueModel(library.Name, ComplianceController.Singleton().CurrentUser.UserName, library.Samples.Select(n => new Sample { SampleId = n.SampleId, Name = n.Name, Intensities = n.Intensities }).ToList());
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error generating P-Value Model" , e);
                // The assignment above never completed, so this marks the default result as
                // failed.
                modelResults.Pass = false;
            }
            return modelResults;
        }
        #endregion

        #region EVENT LOG
        /// <summary>
        /// Records an arbitrary event under the current user's name and returns whether the
        /// EventController accepted it.
        /// </summary>
        public bool AddEvent(EventType eventType, EventAction eventAction, string deviceSerialNum, string details)
        {
            var dbEvent = new DbEvents(eventType, eventAction, _currentUser.UserName, deviceSerialNum, details);
            return _eventController.Add(dbEvent);
        }
        #endregion

        #region IMPORT / EXPORT
        /// <summary>
        /// A single library goes to ExportLibrary. For several, one dialog picks the folder and the
        /// extension, and each library is written to its own file in that folder named
        /// Name(Version)_TrainingSet_timestamp. An empty list reaches the dialog branch, where
        /// libraries[0] throws; the catch logs it and false is returned.
        /// </summary>
        public bool Export(List<LibraryAdapter> libraries, bool compliance)
        {
            var success = false;
            try
            {
                if (libraries.Count == 1)
                {
                    success = ExportLibrary(libraries.First().Library, compliance);
                }
                else
                {
                    var saveFileSdg = new SaveFileDialog();
                    // Compliance mode offers only the protected .trmp format; otherwise plain
                    // .json is also offered.
                    saveFileSdg.Filter = compliance ? "Protected Training Set (.trmp)|*.trmp" : "Protected Training Set (.trmp)|*.trmp|Training Set (.json)|*.json";
                    saveFileSdg.Title = Torratra.DataTypes.DataTypesStrings.Export;
                    saveFileSdg.InitialDirectory = System.IO.Path.GetDirectoryName(RecordHandler.LastSaveFilePath);
                    saveFileSdg.FileName = string.Format("{0}({1})_TrainingSet_{2}", libraries[0].Library.Name, libraries[0].Library.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss"));
                    saveFileSdg.OverwritePrompt = true;

                    var result = saveFileSdg.ShowDialog();
                    if (result.Value)
                    {
                        var err = new ERR(false);
                        RecordHandler.LastSaveFilePath = saveFileSdg.FileName;
                        success = true;
                        foreach (var library in libraries)
                        {
                            var entry = _trainingQuery.Get(library.Library.Id);
                            // Signatures are reloaded from the live entry so each exported file
                            // carries the currently stored signatures rather than whatever the
                            // adapter held.
                            library.Library.LevelOneSignatures = entry.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
                            library.Library.LevelTwoSignatures = entry.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();

                            err = _rh.Export(library.Library, Path.Combine(Path.GetDirectoryName(saveFileSdg.FileName), string.Format("{0}({1})_TrainingSet_{2}{3}", library.Library.Name, library.Library.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss"), Path.GetExtension(saveFileSdg.FileName))));
                            // With a non-null result, an export event is recorded, and success
                            // becomes false for good if that add fails or err reports an error. A
                            // null result adds no event and leaves success unchanged.
                            if (err != null)
                            {
                                var eventOfExport = new DbEvents(EventType.Library, EventAction.Exception_TrainingLibraryExport, _currentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, library.Library.Name, library.Library.Version, library.Library.Id));
                                success &= _eventController.Add(eventOfExport) && !err.IsAnError;
                            }
                        }
                    }
                    else
                    {
                        // Cancelling the dialog counts as success.
                        success = true;
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error exporting Samples", e);
            }
            return success;
        }

        /// <summary>
        /// Signatures are refreshed from the database first, as in the multi-library path. The
        /// bool? result from RecordHandler is read three ways. Null counts as success with no
        /// event. True records an export event and returns whether that add succeeded. False leaves
        /// success false.
        /// </summary>
        public bool ExportLibrary(Library library, bool compliance)
        {
            var success = false;
            try
            {
                var entry = _trainingQuery.Get(library.Id);
                library.LevelOneSignatures = entry.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
                library.LevelTwoSignatures = entry.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();

                var result = _rh.Export<Library>(library, compliance, string.Format("{0}({1})_TrainingSet_{2}", library.Name, library.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")), compliance ? "Protected TrainingSet (.trmp)|*.trmp" : "Protected TrainingSet (.trmp)|*.trmp|TrainingSet (.json)|*.json");
                if (result == null)
                {
                    success = true;
                }
                else if (result.Value)
                {
                    var eventOfExport = new DbEvents(EventType.Library, EventAction.Exception_TrainingLibraryExport, _currentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
                    success = _eventController.Add(eventOfExport);
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error exporting a Training Set", e);
            }
            return success;
        }

        /// <summary>
        /// Returns the imported libraries together with an error object. A null status gives an
        /// empty list with no error set. True gives the loaded list. False gives an empty list with
        /// IMPORT_ERROR_INCORRECTFILE. After an exception, the list is empty and err is left as
        /// constructed.
        /// </summary>
        public Tuple<List<Library>, ERR> Import(bool compliance)
        {
            var libraries = new List<Library>();
            var err = new ERR(false);
            try
            {
                var result = _rh.ImportList<Library>(compliance, compliance ? "Protected Training Set (.trmp)|*.trmp" : "Training Set (.trmp;.json)|*.trmp;*.json");
                if (result.Item2 == null)
                {
                    err.IsAnError = false;

                }
                else if (result.Item2 == true)
                {
                    libraries = result.Item1;
                }
                else
                {
                    err.IsAnError = true;
                    err.ErrorMessage = ControllerStrings.IMPORT_ERROR_INCORRECTFILE;
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error exporting a TrainingSet", e);
            }
            return new Tuple<List<Library>, ERR>(libraries, err);
        }

        /// <summary>
        /// Takes Import's result and creates each library in it. A library is skipped with an error
        /// message if its id is live or if the archive already holds that id at the same or a
        /// higher version. Each new message replaces the previous one, so only the last skipped
        /// library is named. IsAnError is only ever OR-ed to true.
        /// </summary>
        public Tuple<List<Library>, ERR> InsertLibraries(Tuple<List<Library>, ERR> results)
        {
            try
            {
                if (results.Item1 != null)
                {
                    foreach (var library in results.Item1)
                    {
                        if (LibraryExists(library.Id))
                        {
                            results.Item2.IsAnError = true;
                            results.Item2.ErrorMessage = string.Format(ControllerStrings.IMPORT_TRAININGSET_EXISTS, library.Name);
                        }
                        else if (TrainingSetInArchive(library.Id, library.Version))
                        {
                            results.Item2.IsAnError = true;
                            results.Item2.ErrorMessage = string.Format(ControllerStrings.ImportLibInArchive, library.Name, library.Version);
                        }
                        else
                        {
                            // The signatures are copied out and cleared before Create, so the
                            // entry is created and archived without them. They are then re-added
                            // as database rows.
                            var levelOneSignatures = new List<BaseSignature>(library.LevelOneSignatures);
                            var levelTwoSignatures = new List<BaseSignature>(library.LevelTwoSignatures);
                            library.LevelOneSignatures.Clear();
                            library.LevelTwoSignatures.Clear();

                            var created = Create(library, EventAction.Information_TrainingLibraryImported);
                            results.Item2.IsAnError |= !created;
                            if (created)
                            {
                                var entry = _trainingQuery.Get(library.Id);
                                foreach (var signature in levelOneSignatures)
                                {
                                    var sig = new DbTrainingLevelOneSignature()
                                    {
                                        SignatureId = signature.SignatureId,
                                        Created = signature.Created,
                                        Level = signature.Level,
                                        EventId = signature.EventId,
                                        User = signature.User,
                                        UserName = signature.UserName,
                                        Reason = signature.Reason,
                                        Comment = signature.Comment,
                                        SignedHashValue = signature.SignedHashValue,
                                        RsaXmlParameters = signature.RsaXmlParameters
                                    };

                                    // A signature is attached to the entry only if its row was
                                    // added, so signature rows that fail are dropped without
                                    // changing IsAnError.
                                    if (_trainingSignatureQuery.AddLevelOne(sig))
                                    {
                                        entry.LevelOneSignatures.Add(sig);
                                    }
                                }

                                foreach (var signature in levelTwoSignatures)
                                {
                                    var sig = new DbTrainingLevelTwoSignature()
                                    {
                                        SignatureId = signature.SignatureId,
                                        Created = signature.Created,
                                        Level = signature.Level,
                                        EventId = signature.EventId,
                                        User = signature.User,
                                        UserName = signature.UserName,
                                        Reason = signature.Reason,
                                        Comment = signature.Comment,
                                        SignedHashValue = signature.SignedHashValue,
                                        RsaXmlParameters = signature.RsaXmlParameters
                                    };

                                    if (_trainingSignatureQuery.AddLevelTwo(sig))
                                    {
                                        entry.LevelTwoSignatures.Add(sig);
                                    }
                                }

                                // One save at the end persists all attached signatures of this
                                // library.
                                results.Item2.IsAnError |= !_trainingQuery.SaveFlush(entry);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                SystemLogger.Exception(_logger, "Error importing a TrainingSet", e);
            }
            return results;
        }
        #endregion

        #region MISC
        public bool LibraryExists(Guid libraryGuid)
        {
            return _trainingQuery.Exists(libraryGuid);
        }

        /// <summary>
        /// True when any archived copy of the id has a version at or above the given one. With
        /// archived versions 1 to 3, version 2 gives true and version 4 gives false.
        /// </summary>
        public bool TrainingSetInArchive(Guid libGuid, int libVersion)
        {
            return _trainingQuery.GetAllArchivedById(libGuid).Where(archiveLib => archiveLib.Version >= libVersion).Any();
        }

        /// <summary>
        /// The user's guid is derived from the user name, and the password is hashed before
        /// validation for the requested level. On success, the library and user are loaded and
        /// signed, but SignTraining's result is discarded; a message is shown only when validation
        /// fails.
        /// </summary>
        public void ApplySignature(string UserName, string Reason, string Comment, Guid libGuid, SecureString password, int level, MessageWindows messageWindows)
        {
            var userGuid = Sha1Key.GuidFromString(UserName);

            RetVal retVal = SignaturesController.ValidateUserForSigningTraining(UserName, libGuid, Sha1Key.GetHash(password), level);
            if (retVal.Successful)
            {
                var dbLibrary = Load(libGuid);
                DbUser currentUser = ComplianceController.Singleton().UsersController.GetUser(userGuid);

                SignTraining(dbLibrary, level, Reason, Comment, currentUser);
            }
            else
            {
                messageWindows.CymenexMessageOkay(WpfStrings.Info, retVal.Message);
            }

        }
        /// <summary>
        /// A null result from the credential check shows InvalidCredentials. A valid user whose
        /// withdrawal reports any failure sees WithdrawFailed.
        /// </summary>
        public void WithdrawSignatures(string UserName, string Reason, string Comment, Guid libGuid, SecureString password, MessageWindows messageWindows)
        {
            var userGuid = Sha1Key.GuidFromString(UserName);
            var userDb = SignaturesController.ValidateUserToWithdrawSignatures(userGuid, Sha1Key.GetHash(password));

            if (userDb != null)
            {
                if (!WithdrawAllSignatures(libGuid, userDb, Reason, Comment))
                {
                    messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.WithdrawFailed);
                }
            }
            else
            {
                messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.InvalidCredentials);
            }
        }

        /// <summary>
        /// Both levels sign a hash of the JSON-serialized Library from the adapter, so any change
        /// to the serialized content gives a different hash. A level other than 1 or 2 returns
        /// false without signing anything.
        /// </summary>
        public bool SignTraining(LibraryAdapter lib, int level, string reason, string comment, DbUser user)
        {
            var success = false;
            switch (level)
            {
                case 1:
                    var signatureHashData = Sha1Key.ComputeHash(JsonTools.Serialize<Library>(lib.Library));
                    var signedHash = Rsa.SignData(signatureHashData, user.RsaXmlParameters);
                    success = SignLevelOne(lib, reason, comment, user, signedHash);
                    break;
                case 2:
                    var signatureHashDataTwo = Sha1Key.ComputeHash(JsonTools.Serialize<Library>(lib.Library));
                    var signedHashTwo = Rsa.SignData(signatureHashDataTwo, user.RsaXmlParameters);
                    success = SignLevelTwo(lib, reason, comment, user, signedHashTwo);
                    break;
            }
            return success;
        }

        /// <summary>
        /// The event is added first, and thanks to &amp;&amp; the signature row is added only if
        /// that succeeds; if the row then fails, the event stays recorded. The stored signature
        /// keeps only the public RSA properties of the user.
        /// </summary>
        private bool SignLevelOne(LibraryAdapter lib, string reason, string comment, DbUser user, byte[] signedHashValue)
        {
            var success = false;

            var eventApply = new DbEvents(EventType.Signatures, EventAction.Information_LibrarySigned, user.UserName, string.Empty,
                string.Format(ControllerStrings.ObjectSigned, lib.Library.Name, reason, comment, lib.Library.Version, lib.Library.Id));
            var dbSignature = new DbTrainingLevelOneSignature(eventApply.EventId, user.UserId, user.UserName, reason,
                comment, signedHashValue, Rsa.GetPublicProperties(user.RsaXmlParameters));

            var entry = _trainingQuery.Get(lib.Library.Id);
            if (_eventController.Add(eventApply) && _trainingSignatureQuery.AddLevelOne(dbSignature))
            {
                entry.LevelOneSignatures.Add(dbSignature);
                success = _trainingQuery.SaveFlush(entry);
                _dbManager.Flush();
            }

            return success;
        }

        /// <summary>
        /// Same sequence as SignLevelOne but for level-two rows, logged as
        /// Information_LibrarySignedTwo.
        /// </summary>
        private bool SignLevelTwo(LibraryAdapter lib, string reason, string comment, DbUser user, byte[] signedHashValue)
        {
            var success = false;

            var eventApply = new DbEvents(EventType.Signatures, EventAction.Information_LibrarySignedTwo, user.UserName, string.Empty,
                string.Format(ControllerStrings.ObjectSigned, lib.Library.Name, reason, comment, lib.Library.Version, lib.Library.Id));
            var dbSignature = new DbTrainingLevelTwoSignature(eventApply.EventId, user.UserId, user.UserName, reason,
                comment, signedHashValue, Rsa.GetPublicProperties(user.RsaXmlParameters));

            var entry = _trainingQuery.Get(lib.Library.Id);
            if (_eventController.Add(eventApply) && _trainingSignatureQuery.AddLevelTwo(dbSignature))
            {
                entry.LevelTwoSignatures.Add(dbSignature);
                success = _trainingQuery.SaveFlush(entry);
                _dbManager.Flush();
            }

            return success;
        }

        /// <summary>
        /// Works on copies of both signature lists so the entry's own collections can be changed
        /// inside the loops. Starts from true, so a library with no signatures returns true; a
        /// missing library throws.
        /// </summary>
        public bool WithdrawAllSignatures(Guid libGuid, DbUser user, string reason, string comment)
        {
            bool success = true;
            var dbLib = _trainingQuery.Get(libGuid);
            var dbLevelOne = new List<DbTrainingLevelOneSignature>(dbLib.LevelOneSignatures);
            var dbLevelTwo = new List<DbTrainingLevelTwoSignature>(dbLib.LevelTwoSignatures);

            foreach (var sig in dbLevelOne)
            {
                // A signature that is no longer in the entry's collection is skipped.
                if (!dbLib.LevelOneSignatures.Remove(sig)) continue;

                if (_eventController.Add(new DbEvents(EventType.Signatures, EventAction.Information_LibrarySignatureWithdrawn,
                    user.UserName, string.Empty,
                    string.Format(ControllerStrings.ObjectSigWithdraw, dbLib.Name, reason, comment, sig.Level,
                        new GlobalDateTime(sig.Created), sig.UserName, sig.Reason, sig.Comment))))
                {
                    // The entry is saved without the signature before its row is removed. If the
                    // event add fails, the signature stays out of the in-memory list but no save
                    // or row removal runs for it, and success is not changed.
                    success &= _trainingQuery.SaveFlush(dbLib);
                    success &= _trainingSignatureQuery.RemoveLevelOne(sig);
                }
            }

            foreach (var sig in dbLevelTwo)
            {
                // Same steps as the level-one loop, applied to level-two signatures.
                if (!dbLib.LevelTwoSignatures.Remove(sig)) continue;

                if (_eventController.Add(new DbEvents(EventType.Signatures, EventAction.Information_LibrarySignatureWithdrawn,
                    user.UserName, string.Empty,
                    string.Format(ControllerStrings.ObjectSigWithdraw, dbLib.Name, reason, comment, sig.Level,
                            new GlobalDateTime(sig.Created), sig.UserName, sig.Reason, sig.Comment))))
                {
                    success &= _trainingQuery.SaveFlush(dbLib);
                    success &= _trainingSignatureQuery.RemoveLevelTwo(sig);
                }
            }

            return success;
        }

        /// <summary>
        /// Level-one signatures come first, then level-two; a missing id throws.
        /// </summary>
        public List<DbBaseSignature> GetAllSignatures(Guid libGuid)
        {
            var entry = _trainingQuery.Get(libGuid);
            var sigList = new List<DbBaseSignature>(entry.LevelOneSignatures);
            sigList.AddRange(new List<DbBaseSignature>(entry.LevelTwoSignatures));
            return sigList;
        }

        /// <summary>
        /// Returns every archived training, sorted by name.
        /// </summary>
        public List<DbArchiveTraining> GetAllArchived()
        {
            return _trainingQuery.GetAllArchived().OrderBy(x => x.Name).ToList();
        }
        /// <summary>
        /// Returns the largest archived version for the id; Last() throws when nothing is archived
        /// for it.
        /// </summary>
        public int GetHighestVersion(Guid libraryGuid)
        {
            var libs = _trainingQuery.GetAllArchivedById(libraryGuid);
            var last = libs.OrderBy(x => x.Version).Last();
            return last.Version;
        }

        /// <summary>
        /// Re-creates an archived version as a new live version, passing the archived version
        /// number as oldVersion for the event text. For example, a live version 5 reverted to
        /// archived version 2 becomes version 6 with version 2's content.
        /// </summary>
        public bool Revert(DbArchiveTraining archiveDbLib)
        {
            var success = true; 
            var archiveLibrary = archiveDbLib.Json.Deserialize<Library>();
            var existingTrainingSet = _trainingQuery.Get(archiveLibrary.Id);

            if (existingTrainingSet != null)
            {
                // Only an unsigned live entry can be replaced; if it carries any signature, false
                // is returned and nothing changes.
                if (!existingTrainingSet.LevelOneSignatures.Any() && !existingTrainingSet.LevelTwoSignatures.Any())
                {
                    archiveLibrary.Version = existingTrainingSet.Version + 1;
                    // Delete must come first because Create refuses an id that still has a live
                    // entry. If Create then fails, the previous entry object is added back and
                    // flushed.
                    _trainingQuery.Delete(archiveLibrary.Id);
                    success = Create(archiveLibrary, EventAction.Information_TrainingLibraryReverted, archiveDbLib.Version);
                    if (!success)
                    {
                        _trainingQuery.Add(existingTrainingSet);
                        _dbManager.Flush();
                    }
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                // With no live entry, numbering continues from the archive. The return value of
                // Create is not stored here, so this branch reports true.
                archiveLibrary.Version = GetHighestVersion(archiveLibrary.Id) + 1;
                Create(archiveLibrary, EventAction.Information_TrainingLibraryReverted, archiveDbLib.Version);
            }
            // Cleared on every path, including when Create was never reached.
            CurrentComment = string.Empty;
            return success;
        }
        #endregion
    }
}
