/*
 * Synchronises a device, reached through the NorthFork property, with the local compliance
 * database in four phases that MainSync runs in order on a worker thread, stopping at the first
 * phase that returns an error. Phase 0 downloads audit events and samples, stores them and flushes
 * the device. Phase 1 picks the procedures marked for sync and splits them by whether their
 * references exist among the libraries the device reports. Phase 2 compares device listings with
 * local data, deletes unwanted device entries and queues uploads, and phase 3 sends users, models,
 * libraries and procedures, then flushes again. The phases pass work to each other only through
 * the private list fields, so phase 1 must run before phases 2 and 3 because it creates the lists
 * they read and append to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.DataTypes.Library;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Instruments.Devices;
using WpfComponents;
using Newtonsoft.Json;
using Torratra.DataTypes.Sample;

namespace Controllers
{
    public class DeviceSyncController
    {
        /// <summary>
        /// Category name handed to every SystemLogger.Exception call in this class, so all sync
        /// failures are logged under one source.
        /// </summary>
        private const string _logger = "Controllers.DeviceSyncController";
        /// <summary>
        /// Raised once at the end of MainSync, and only when every phase finished without an error.
        /// </summary>
        public EventSource SyncComplete;
        /// <summary>
        /// Carries the title of the current step, and at the end of MainSync the final completion
        /// or error text.
        /// </summary>
        public SyncEventSource SyncTypeChanged;
        /// <summary>
        /// Carries comma-separated lines of the form action,name,direction for each item added,
        /// deleted, disabled or skipped.
        /// </summary>
        public SyncEventSource SyncItemChanged;
        /// <summary>
        /// Carries progress text in the form "count / total percent". MainSync clears it with an
        /// empty string when the sync ends.
        /// </summary>
        public SyncEventSource SyncItemCountChanged;

        private readonly ComplianceController _complianceController;
        private MessageWindows _messageWindows;

        #region Sync Source Lists

        /// <summary>
        /// Users sent to the device in phase 3. SyncUsers strips the dashes from their UserGuid
        /// values in place.
        /// </summary>
        private List<User> _usersToSync;
        /// <summary>
        /// Set in phase 2 to the same list object as _operatingProceduresToSync and exposed through
        /// SyncedOperatingProcedures.
        /// </summary>
        private List<OperatingProcedure> _operatingProceduresOnDevice;
        private List<OperatingProcedure> _operatingProceduresToSync;
        private List<OperatingProcedure> _operatingProceduresToUpload;
        /// <summary>
        /// Selected procedures whose references are not all among the device's libraries. Phase 3
        /// reports them as not added and does not upload them.
        /// </summary>
        private List<OperatingProcedure> _badReferenceOperatingProcedures;
        private List<OperatingProcedure> _licenseLibNotOnDeviceOPs;
        /// <summary>
        /// Local trainings, narrowed in phase 2 to those named as the training set of some
        /// procedure being synced.
        /// </summary>
        private List<DbTraining> _allModels;
        private List<TrainingSetPVModel> _modelsToSync;
        /// <summary>
        /// Device models deleted in phase 2 because no local model matches them or the local
        /// version is newer.
        /// </summary>
        private List<GuidVersion> _modelsRemovedFromDevice;
        private List<Library> _allLibrary;
        private List<Library> _librariesToSync;
        /// <summary>
        /// Device libraries deleted in phase 2 because no local library matches them or the local
        /// version is newer.
        /// </summary>
        private List<GuidVersion> _librariesRemovedFromDevice;
        private List<DbEvents> _auditTrailFromDevice;
        private List<SpectrumItem> _samplesFromDevice;



        /// <summary>
        /// Audit events parsed from the device in phase 0 and written to the database by
        /// LoadPhase0IntoDatabase.
        /// </summary>
        private List<AuditEvent> _auditTrailToSync;

        #endregion

        /// <summary>
        /// Creates all four event sources here so that callers can subscribe before MainSync starts
        /// raising them.
        /// </summary>
        public DeviceSyncController(ComplianceController complianceController, MessageWindows messageWindows)
        {
            _complianceController = complianceController;
            _messageWindows = messageWindows;

            SyncComplete = new EventSource();
            SyncTypeChanged = new SyncEventSource();
            SyncItemChanged = new SyncEventSource();
            SyncItemCountChanged = new SyncEventSource();
        }

        /// <summary>
        /// Gets or sets the NorthFork for the Sync controller.
        /// </summary>
        public NorthFork NorthFork { get; set; }

        /// <summary>
        /// Gets the list of Operating Procedures that were Synced and valid for the device.
        /// </summary>
        public List<OperatingProcedure> SyncedOperatingProcedures { get { return _operatingProceduresOnDevice; } }

        /// <summary>
        /// The main Sync process between the North Fork Device and the right hand database.
        /// </summary>
        /// <param name="isClass3"></param>
        /// <param name="DeviceSerialNumber"></param>
        /// <returns>A task that ends when the sync has ended.</returns>
        public async Task MainSync(bool isClass3, string DeviceSerialNumber)
        {
            //Adding event to audit trail for device syncronization started
            var eventToLog = new DbEvents(EventType.Audit, EventAction.SyncDevice, _complianceController.CurrentUser.UserName, DeviceSerialNumber);
            // The sync-start audit entry is written before any device work, so it is recorded even
            // when a later phase fails.
            _complianceController.EventController.Add(eventToLog);

            // Starts with no error. Each phase's result replaces it, so after the chain it holds
            // the first failing phase's result, or the phase 3 result when all succeed.
            ERR err = new ERR();
            // The phases block on device calls, so they run on a thread-pool task. The events they
            // raise fire on that worker thread.
            await Task.Run(() =>
            {
                try
                {
                // Each phase runs only when the previous one returned no error. Phase0 and Phase1
                // therefore gate the device writes of phases 2 and 3.
                if (!(err = Phase0Sync()).IsAnError)
                    if (!(err = Phase1Sync(isClass3)).IsAnError)
                        if (!(err = Phase2Sync()).IsAnError)
                            err = Phase3Sync();
                }
                catch (Exception ex)
                {
                    // Any exception that escapes a phase, such as an unparsable version number in
                    // SyncUsers, lands here and ends the whole sync.
                    SystemLogger.Exception(_logger, "Exception during device sync.", ex);
                    // Replaces any partial phase result, so the caller sees a hardware error code
                    // carrying the exception message.
                    err = new ERR();
                    err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ex.Message);
                }
            });

            // Runs after the await, so the final status is reported only once every phase has
            // finished or failed.
            SyncTypeChanged.RaiseInvoked(!err.IsAnError
                 ? ControllerStrings.DEVICE_SYNC_COMPLETE
                 : string.Format(ControllerStrings.DEVICE_SYNC_ERROR, err.ErrorCode, err.ErrorMessage));
            // An empty string clears the last progress count shown.
            SyncItemCountChanged.RaiseInvoked("");

            if (!err.IsAnError)
            {
                // SyncComplete is a public field and can be replaced or set to null by callers,
                // hence the check.
                if (SyncComplete != null)
                    SyncComplete.RaiseInvoked();
            }
        }

        /// <summary>
        /// Sync audit trail and samples from the device.
        /// </summary>
        /// <returns></returns>
        private ERR Phase0Sync()
        {
            // The download steps run in order, and each runs only if the one before succeeded.
            // Each failure maps to its own message.
            ERR err = new ERR();
            // Samples are fetched only after the audit trail downloaded, and nothing is stored
            // until both downloads succeed.
            if (!SyncAuditTrail())
                err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR,
                     ControllerStrings.DEVICE_ERROR_FAILED_DOWNLOAD_AUDIT);
            else if (!SyncSamples())
                err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR,
                     ControllerStrings.DEVICE_ERROR_FAILED_DOWNLOAD_SAMPLES);
            else if (!LoadPhase0IntoDatabase())
                err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR,
                     ControllerStrings.DEVICE_ERROR_FAILED_DB);
            else
                err = SyncFlushGet();
            // SyncFlush(true) is reached only when both downloads and the database load all
            // succeeded. Otherwise the error from the failed step is returned.
            return err;
        }

        /// <summary>
        /// Sync phase 1: Select the operating procedures to sync against the libraries on the device.
        /// </summary>
        /// <returns></returns>
        public ERR Phase1Sync(bool isClass3)
        {
            // The lists below are recreated on every call, which resets the state left by any
            // previous sync before phases 2 and 3 append to it.
            ERR err = new ERR();

            _operatingProceduresToSync = new List<OperatingProcedure>();            // This is the list of OPs that we will sync.
            _licenseLibNotOnDeviceOPs = new List<OperatingProcedure>();           // OP had been added while the libraries are licensed.
            _badReferenceOperatingProcedures = new List<OperatingProcedure>();      // OP contains references we cant sync.
            _operatingProceduresToUpload = new List<OperatingProcedure>();          // These are our final valid Ops.
            _operatingProceduresOnDevice = new List<OperatingProcedure>();          // These are the list of Ops we did sync.
            _librariesToSync = new List<Library>();
            _modelsToSync = new List<TrainingSetPVModel>();

            // This query is deferred, so GetAll is evaluated again each time Any or Where
            // enumerates it below.
            var operatingProcedures =
                _complianceController.OpController.GetAll().Where(op => op.Sync).
                    Select(adpt => adpt.Op);
            // With no procedures marked for sync, every list stays empty and the later phases have
            // nothing to upload.
            if (operatingProcedures.Any())
            {
                if (!isClass3)
                {
                    // For non-class-3 runs, a single selected procedure with a SmartTip above 1000
                    // aborts the whole sync. For example, 1001 stops it while 1000 passes.
                    if (operatingProcedures.Any(n => n.AcquisitionMethod.SmartTip > 1000))
                    {
                        err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_SYNC_CLASS3);
                        return err;
                    }
                }

                // Stays empty when the device reply is not valid JSON or is not a library listing,
                // so only procedures whose references pass with an empty list are selected.
                var licenseLibFromDevice = new List<Guid>();
                string libraryOnDevice = NorthFork?.SyncGet(SyncCommandType.Libraries).Response;
                if (JsonTools.IsValidJsonString(libraryOnDevice))
                {
                    var libSyncFile = JsonConvert.DeserializeObject<SyncFile>(libraryOnDevice);
                    if (libSyncFile != null)
                        if (libSyncFile.FileType == SyncCommandType.Libraries)
                        {
                            // Each listed name must parse as a Guid. A name in any other form
                            // throws, and the exception propagates to MainSync's catch.
                            licenseLibFromDevice = libSyncFile.SyncNames.Select(syncName =>
                                new Guid(syncName.Name)).ToList();
                        }
                }

                // This filter and the next use opposite conditions, so every selected procedure
                // goes into exactly one of the two lists.
                _operatingProceduresToSync = operatingProcedures.Where(op =>
                        ComplianceController.Singleton().
                        OpController.ReferencesExist(op, licenseLibFromDevice)
                    ).ToList();

                _badReferenceOperatingProcedures = operatingProcedures.Where(
                        op =>
                            !ComplianceController.Singleton().OpController.ReferencesExist(op, licenseLibFromDevice)
                    ).ToList();
            }
            return err;
        }

        /// <summary>
        /// Sync Phase 2: Query Operating Procedures, Models, and Libraries.
        /// </summary>
        /// <returns></returns>
        public ERR Phase2Sync()
        {
            // The query steps run in order. SyncQueryOperatingProcedures returns an ERR, while the
            // other two return bools that are mapped to their own messages.
            ERR err = new ERR();
            // Models and libraries are queried only when the procedure query reported no error.
            // Both filter their candidates by the procedures chosen in phase 1.
            if (!(err = SyncQueryOperatingProcedures()).IsAnError)
                if (!SyncQueryModels())
                    err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_ERROR_DOWNLOAD_MODELS);
                else if (!SyncQueryLibraries())
                    err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_ERROR_DOWNLOAD_LIBRARIES);
            // Returns the ERR from SyncQueryOperatingProcedures, with its error set when the model
            // or library query fails.
            return err;
        }

        /// <summary>
        /// Sync phase 3: Sync users, Libraries, Models, and Ops.
        /// </summary>
        /// <returns></returns>
        public ERR Phase3Sync()
        {
            // Users are sent first, then models, then libraries, then procedures, and each step
            // runs only if the one before succeeded.
            var err = new ERR();
            // SyncUsers can return null when NorthFork is null. In that case reading IsAnError
            // throws and the exception reaches MainSync's catch.
            if (!(err = SyncUsers()).IsAnError)
                if (!SyncModels())
                    err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_ERROR_SYNC_MODELS);
                else if (!SyncLibraries())
                    err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_ERROR_SYNC_LIBRARIES);
                else if ((err = SyncOperatingProcedures()).IsAnError)
                    err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_ERROR_SYNC_OP);
                else
                    err = SyncFlushAdd();
            // Returns the flush result when every upload succeeded, otherwise the error from the
            // failed step. A failed procedure upload has its code and message replaced with
            // DEVICE_ERROR_SYNC_OP.
            return err;
        }

        #region Sync Functions

        /// <summary>
        /// Writes data to the database from Phase0:  Samples and Audit Events
        /// </summary>
        /// <returns></returns>
        private bool LoadPhase0IntoDatabase()
        {
            // The &= accumulation means one failed write does not stop the loop. Every item is
            // attempted, and the method returns false if any write failed.
            bool success = true;

            // Rebuilds a DbEvents from each device AuditEvent and keeps the device's event id,
            // time, user and serial number rather than creating a new entry.
            foreach (AuditEvent auditEvent in _auditTrailToSync)
            {
                DbEvents eventToLog = new DbEvents(auditEvent.EventId, auditEvent.EventType, auditEvent.Action,
                    auditEvent.Created, auditEvent.UserId, auditEvent.DeviceSerialNum, auditEvent.Details);
                success &= _complianceController.EventController.Add(eventToLog);
            }
            // Ids are collected while saving so that refresh notifications go out only after every
            // sample has been saved.
            List<Guid> sampleIdsAdd = new List<Guid>();
            foreach (SpectrumItem spectrumItem in _samplesFromDevice)
            {
                Sample sample = spectrumItem.ToSample();
                sampleIdsAdd.Add(sample.SampleId);
                success &= _complianceController.SampleController.Save(sample, false, false);
            }
            foreach (Guid guid in sampleIdsAdd)
            {
                // One refresh event is raised per saved sample id, including for samples whose
                // save returned false.
                _complianceController.SampleController.RefreshEvent.Raise(new TypedEventArgs<object>(guid));
            }
            return success;
        }

        /// <summary>
        /// Flush the device for Phase 0
        /// </summary>
        /// <returns></returns>
        private ERR SyncFlushGet()
        {
            // Flushes the device after phase 0. Unlike the other NorthFork calls here, this one
            // has no null check.
            return NorthFork.SyncFlush(true);
        }

        /// <summary>
        /// Flush the device for Phase3
        /// </summary>
        /// <returns></returns>
        private ERR SyncFlushAdd()
        {
            // Flushes the device after phase 3's uploads. The argument false is what distinguishes
            // it from the phase 0 flush.
            return NorthFork.SyncFlush(false);
        }

        /// <summary>
        /// Pull samples from the device
        /// </summary>
        /// <returns></returns>
        private bool SyncSamples()
        {
            // Stays false unless a listing of the samples type is parsed. Per-file problems after
            // that do not change it.
            bool success = false;
            _samplesFromDevice = new List<SpectrumItem>();
            try
            {
                // First gets the listing of sample files. Each listed name is then fetched
                // separately below.
                string sampleContentFromDevice = NorthFork?.SyncGet(SyncCommandType.Samples).Response;
                if (JsonTools.IsValidJsonString(sampleContentFromDevice))
                {
                    SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_SAMPLES);
                    var syncSamplesFile = JsonConvert.DeserializeObject<SyncFile>(sampleContentFromDevice);
                    if (syncSamplesFile != null)
                    {
                        if (syncSamplesFile.FileType == SyncCommandType.Samples)
                        {
                            int index = 0;
                            foreach (SyncName file in syncSamplesFile.SyncNames)
                            {
                                if (NorthFork != null)
                                {
                                    // Files that return no data or do not parse are skipped
                                    // without failing the step.
                                    byte[] sampleData = NorthFork?.SyncGet(SyncCommandType.Samples, file.Name).Data;
                                    if (sampleData != null)
                                    {
                                        // Each sample file holds a JSON array of SpectrumItem
                                        // objects, so one file can add several samples.
                                        var samples = JsonConvert.DeserializeObject<List<SpectrumItem>>(Encoding.UTF8.GetString(sampleData));
                                        if (samples != null)
                                        {
                                            _samplesFromDevice.AddRange(samples);
                                            // Counts only files that yielded samples, so progress
                                            // can stop short of 100%. For example, with 4 files
                                            // and one empty, the last report is " 3 / 4 75%".
                                            index++;
                                            // Percent is truncated by the int cast. For example, 3
                                            // of 8 gives 0.375 × 100 = 37.5, shown as 37.
                                            SyncItemCountChanged.RaiseInvoked(
                                                $" {index} / {syncSamplesFile.SyncNames.Count} " +
                                                $"{(int)((((float)index) / syncSamplesFile.SyncNames.Count) * 100)}%");
                                        }
                                    }
                                }
                            }
                            // The summary reports the number of listed files, not the number of
                            // samples parsed from them.
                            if (syncSamplesFile.SyncNames.Count > 0)
                            {
                                SyncItemChanged.RaiseInvoked(
                                    $"{string.Format(ControllerStrings.SyncSampleAdd, syncSamplesFile.SyncNames.Count)}" +
                                    $",Samples," +
                                    $"{ControllerStrings.FromDevice}");
                            }
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception Syncing Samples from device.", ex); }
            return success;
        }

        /// <summary>
        /// Pull Audit trail from the device.
        /// </summary>
        /// <returns></returns>
        private bool SyncAuditTrail()
        {
            // Recreated on each call, so LoadPhase0IntoDatabase sees only the events from this
            // sync.
            _auditTrailToSync = new List<AuditEvent>();
            // Becomes true only when a listing of the audit-trail type parses. Missing or
            // unparsable event files do not change it.
            var success = false;
            try
            {
                 SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_AUDIT_TRIAL);
                string auditContentFromDevice = NorthFork?.SyncGet(SyncCommandType.AuditTrail).Response;
                if (JsonTools.IsValidJsonString(auditContentFromDevice))
                {
                    var syncAuditFile =
                        JsonConvert.DeserializeObject<SyncFile>(auditContentFromDevice);
                    if (syncAuditFile != null)
                    {
                        if (syncAuditFile.FileType == SyncCommandType.AuditTrail)
                        {

                            int index = 0;
                            // Unlike the sample loop, the counter advances before each fetch, so
                            // progress reaches 100% even when some files return no data.
                            foreach (SyncName file in syncAuditFile.SyncNames)
                            {
                                index++;
                                SyncItemCountChanged.RaiseInvoked($" {index} / {syncAuditFile.SyncNames.Count}  " +
                                                                  $"{(int)((((float)index) / syncAuditFile.SyncNames.Count) * 100)}%");
                                if (NorthFork != null)
                                {
                                    byte[] auditData = NorthFork?.SyncGet(SyncCommandType.AuditTrail, file.Name).Data;
                                    if (auditData != null)
                                    {
                                        // Each audit file holds a single AuditEvent object rather
                                        // than a list.
                                        AuditEvent events =
                                            JsonConvert.DeserializeObject<AuditEvent>(
                                                Encoding.UTF8.GetString(auditData));
                                        if (events != null)
                                        {
                                            _auditTrailToSync.Add(events);
                                        }
                                    }
                                }
                            }
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception Syncing Samples from device.", ex); }
            return success;
        }

        /// <summary>
        /// Sync valid users to the device.
        /// </summary>
        private ERR SyncUsers()
        {
            // Stays free of errors when no users are valid for sync, in which case nothing is
            // sent.
            var err = new ERR();

            //Syncing disabled users coming from the device.
            string contentFromDevice = NorthFork?.SyncGet(SyncCommandType.Users).Response;
            // Device users come first: any listed user with a version above zero is disabled
            // locally before the list of valid users is built below.
            SyncTypeChanged.RaiseInvoked(ControllerStrings.SyncDisabledUsers);
            if (JsonTools.IsValidJsonString(contentFromDevice))
            {
                var syncUserFile = JsonConvert.DeserializeObject<SyncFile>(contentFromDevice);
                if (syncUserFile != null)
                {
                    if (syncUserFile.FileType == SyncCommandType.Users)
                    {
                        int syncUserCount = 0;
                        foreach (SyncName file in syncUserFile.SyncNames)
                        {
                            // int.Parse throws on a version that is not an integer. SyncUsers has
                            // no try block, so the exception ends the sync through MainSync's
                            // catch.
                            if (int.Parse(file.Version) > 0)
                            {
                                // The device name is turned into a Guid through
                                // Sha1Key.GuidFromString before being matched to a local user.
                                _complianceController.UsersController.SyncDisableUser(Sha1Key.GuidFromString(file.Name));
                                syncUserCount++;
                                SyncItemChanged.RaiseInvoked(
                                    $"{ControllerStrings.SyncUserDisabled}," +
                                    $"{file.Name}," +
                                    $"{ControllerStrings.FromDevice}");
                            }
                        }
                    }
                }
            }

            // Read after the disables above, so users disabled from the device's listing are
            // handled by GetSyncValidUsers before the upload list is built.
            _usersToSync = _complianceController.UsersController.GetSyncValidUsers();

            SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_USERS);
            if (_usersToSync != null && _usersToSync.Any())
            {
                // The payload carries the password-policy login-attempt limit. A timeout is added
                // only when automatic logout is enabled.
                var syncPayload = new SyncUserJson() { MaxAttempt = _complianceController.SystemConfigurationController.PasswordConfiguration.LoginAttempts };
                if (_complianceController.SystemConfigurationController.PasswordConfiguration.AutomaticLogoutEnabled)
                    syncPayload.UserTimeOut = (int)_complianceController.SystemConfigurationController.PasswordConfiguration.AutomaticLogoutTime.TotalMinutes;
                // The payload shares the same list object as _usersToSync, so the dash stripping
                // on the next line changes the stored users too.
                syncPayload.Users = _usersToSync;

                syncPayload.Users.ForEach(u => { u.UserGuid = u.UserGuid.Replace("-", ""); });     //FW need Guid without the `---`

                int syncUserCount = 0;

                // This loop only reports progress and names. All users go to the device in one
                // SyncAdd call after it.
                foreach (User user in _usersToSync)
                {
                    syncUserCount++;
                    SyncItemCountChanged.RaiseInvoked($"" +
                        $"{syncUserCount} / {_usersToSync.Count} " +
                        $"{(int)((((float)syncUserCount) / _usersToSync.Count) * 100)}%");
                    SyncItemChanged.RaiseInvoked(
                           $"{ControllerStrings.SyncUserAdd}," +
                        $"{user.UserName}," +
                        $"{ControllerStrings.ToDevice}");
                }

                string payload = JsonConvert.SerializeObject(syncPayload);
                // Sends every user in one JSON payload under the fixed name "user". The device's
                // result becomes the method's result.
                err = NorthFork?.SyncAdd(SyncCommandType.Users, "user", payload);
            }
            return err;
        }

        /// <summary>
        /// Phase 2 step for procedures: lists the device's procedures, deletes device copies not
        /// wanted, and decides which selected procedures to upload. Returns the ERR of the last
        /// device delete, or no error when nothing was deleted.
        /// </summary>
        public ERR SyncQueryOperatingProcedures()
        {
            ERR err = new ERR();
            //Next? Pull off device: operating procedures.
            try
            {
                string contentFromDevice = NorthFork?.SyncGet(SyncCommandType.OperatingProcedures).Response;
                if (JsonTools.IsValidJsonString(contentFromDevice))
                {

                    SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_OP);
                    var syncOperatingProceduresFile =
                        JsonConvert.DeserializeObject<SyncFile>(contentFromDevice);
                    if (syncOperatingProceduresFile != null)
                    {
                        if (syncOperatingProceduresFile.FileType == SyncCommandType.OperatingProcedures)
                        {
                            List<OperatingProcedure> operatingProceduresFromDevice =
                                new List<OperatingProcedure>();

                            //Create operating procedures locally from the files on the device.
                            foreach (SyncName file in syncOperatingProceduresFile.SyncNames)
                            {
                                // Builds stub procedures from the listing alone. The Guid comes
                                // from the file name without its extension, the version from the
                                // listed version, and the name from the description.
                                operatingProceduresFromDevice.Add(new OperatingProcedure()
                                {
                                    Guid = new Guid(Path.GetFileNameWithoutExtension(file.Name)),
                                    Version = int.Parse(file.Version),
                                    Name = file.Description
                                });
                            }

                            // Assigns the same list object, not a copy, so
                            // SyncedOperatingProcedures reflects the selected procedures only once
                            // a valid listing was read.
                            _operatingProceduresOnDevice = _operatingProceduresToSync;

                            // Take the current Operating Procedures and compare to the device.
                            var operatingProceduresToUpload =
                                _operatingProceduresToSync.Where(
                                        op => !operatingProceduresFromDevice.Any(x => x.Guid.Equals(op.Guid))
                                    ).
                                    ToList();

                            // Upload set, part two: procedures on the device with a different
                            // version. For example, local version 3 against device version 2 is
                            // uploaded, and so is local 2 against device 3.
                            operatingProceduresToUpload.AddRange(
                                _operatingProceduresToSync.Where(
                                        op => operatingProceduresFromDevice.Any(x => x.Guid.Equals(op.Guid) &&
                                              !x.Version.Equals(op.Version))
                                    ));

                            //Remove deprecated operating procedures from the device.
                            int count = 0;

                            // A device procedure is deleted when no selected procedure has its
                            // Guid, or when no selected procedure of any Guid has its version. The
                            // second test is not tied to the same procedure.
                            var deprecatedOps = operatingProceduresFromDevice.Where(op =>

                                  !_operatingProceduresToSync.Any(x => x.Guid.Equals(op.Guid))           //Don't match by Guid                      
                                  ||
                                  !_operatingProceduresToSync.Any(x => x.Version.Equals(op.Version))     //Don't match by version        
                              ).ToList();

                            foreach (OperatingProcedure operatingProcedure in deprecatedOps)
                            {
                                count++;
                                SyncItemCountChanged.RaiseInvoked(
                                    $"{count} / {deprecatedOps.Count}" +
                                    $" {(int)((((float)count) / deprecatedOps.Count) * 100)}%");
                                SyncItemChanged.RaiseInvoked(
                                    $"{ControllerStrings.SyncOpDelete}," +
                                    $"{operatingProcedure.Name}," +
                                    $"{ControllerStrings.FromDevice}");
                                // Only the last delete's result survives in err, and a failed
                                // delete does not stop the loop.
                                err = NorthFork.SyncDelete(SyncCommandType.OperatingProcedures,
                                    operatingProcedure.Guid.ToString().Replace("-", ""));
                            }

                            // Set only on a valid listing of the procedures type. Otherwise the
                            // empty list from phase 1 stays, and phase 3 uploads no procedures.
                            _operatingProceduresToUpload = operatingProceduresToUpload;
                        }
                    }
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception Syncing OPs from device.", ex); }
            return err;
        }

        /// <summary>
        /// Sync Phase 2.5 Learn the values of Libraries on the device and prepare others for 
        /// deprecation or download from Device to right hand box.
        /// </summary>
        /// <returns></returns>
        public bool SyncQueryLibraries()
        {
            bool success = false;
            try
            {
                // Starts from every local library, then keeps only those referenced by the
                // identification step of some procedure being synced.
                _allLibrary =
                    _complianceController.LibraryController.LoadAll()
                        .Select(x => x.Library).ToList();
                //Only use libraries that are in a valid op.
                _allLibrary =
                _allLibrary.Where(lib =>
                                  _operatingProceduresToSync.Any(
                                      op =>
                                      op.Identification != null &&
                                      op.Identification.Libraries.Any(n => lib.Id.Equals(n.Id))
                                  )).ToList();
                // Set before the device is queried, so an invalid or unexpected device reply still
                // returns true and falls through to uploading every kept library.
                success = true;
                string contentFromDevice = NorthFork?.SyncGet(SyncCommandType.Libraries).Response;
                // Cleared only when a listing of the libraries type parses. Otherwise every kept
                // library is queued for upload below.
                bool syncAllLibraries = true;

                if (JsonTools.IsValidJsonString(contentFromDevice))
                {
                    SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_LIB);
                    var syncLibraryFile =
                        JsonConvert.DeserializeObject<SyncFile>(contentFromDevice);
                    if (syncLibraryFile != null)
                    {
                        if (syncLibraryFile.FileType == SyncCommandType.Libraries)
                        {
                            syncAllLibraries = false;
                            var libVersionFromDevice = syncLibraryFile.SyncNames
                                .Select(
                                    n => new GuidVersion(n.Name, n.VersionAsInt, n.Description)
                                )
                                .ToList();

                            //Take the libraries to sync, match them against the device, and set them up to upgrade.
                            foreach (Library library in _allLibrary)
                            {
                                // Matches by Id. A library is queued when the device lacks it or
                                // holds an older version. For example, device 2 against local 3 is
                                // queued, while 3 against 3 or 4 against 3 is not.
                                GuidVersion libVersion = libVersionFromDevice.FirstOrDefault(n => n.Id.Equals(library.Id));
                                if (libVersion != null)
                                {
                                    if (libVersion.Version < library.Version)
                                        _librariesToSync.Add(library);
                                }
                                else
                                    _librariesToSync.Add(library);
                            }

                            //Take the device libraries, match them to alib, and remove them from the device.
                            int count = 0;
                            // The same comparison picks deletions: device libraries unknown
                            // locally, or older than the local copy. For example, device 2 against
                            // local 3 is deleted here and re-sent in phase 3.
                            _librariesRemovedFromDevice =
                                libVersionFromDevice.Where(
                                        lib =>
                                            !_allLibrary.Any(x => x.Id.Equals(lib.Id)) ||
                                            _allLibrary.Any(x => x.Id.Equals(lib.Id) && lib.Version < x.Version)
                                    ).ToList();
                            foreach (GuidVersion library in _librariesRemovedFromDevice)
                            {
                                count++;
                                SyncItemCountChanged.RaiseInvoked(
                                    $"{count} / {_librariesRemovedFromDevice.Count}" +
                                    $" {(int)((((float)count) / _librariesRemovedFromDevice.Count) * 100)}%");
                                SyncItemChanged.RaiseInvoked(
                                    $"{ControllerStrings.SyncLibraryDelete}," +
                                    $"{library.Name}," +
                                    $"{ControllerStrings.FromDevice}");
                                // success ends up holding only the last delete's outcome, and the
                                // loop continues after a failed delete.
                                success = !NorthFork.SyncDelete(SyncCommandType.Libraries,
                                    library.Id.ToString().Replace("-", "")).IsAnError;
                            }
                        }
                    }
                }
                //No libraries found on device so we need to sync all the libraries we have and Libraries() query fails 
                //or there werent any libs we needed to sync and there werent any libxmls in the response.
                //This means that there were no libraries
                if (syncAllLibraries)
                {
                    // Appends to _librariesToSync, which phase 1 recreated, so each kept library
                    // is listed once per sync.
                    _allLibrary.ForEach(
                        n =>
                        {
                            _librariesToSync.Add(n);
                        }
                        );
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception Syncing libraries from device.", ex); }
            return success;
        }

        /// <summary>
        /// Sync Phase 2.5 Learn the values of Models on the device and prepare others for 
        /// deprecation or download from Device to right hand box.
        /// </summary>
        /// <returns></returns>
        public bool SyncQueryModels()
        {
            // Follows the same query-delete-queue pattern as SyncQueryLibraries, but the filter
            // uses each procedure's verification training set.
            bool success = false;
            try
            {
                // Kept models are those whose TrainingId matches the TrainingSet of some selected
                // procedure with a verification step.
                _allModels = _complianceController.TrainingSetsController.GetAllDbTrainings();

                //Only use learningSetModels that are in a valid op.
                _allModels = _allModels.Where(lib =>
                                   _operatingProceduresToSync.Any(
                                       op =>
                                      op.Verification != null &&
                                      op.Verification.TrainingSet.Equals(lib.TrainingId)
                                   )).ToList();
                // Set before the device is queried, so an invalid reply still returns true and
                // leads to uploading every kept model.
                success = true;

                string contentFromDevice = NorthFork?.SyncGet(SyncCommandType.Models).Response;
                bool syncAllModels = true;

                if (JsonTools.IsValidJsonString(contentFromDevice))
                {
                    SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_MODELS);
                    var syncModelFile =
                        JsonConvert.DeserializeObject<SyncFile>(contentFromDevice);
                    if (syncModelFile != null)
                    {
                        if (syncModelFile.FileType == SyncCommandType.Models)
                        {
                            syncAllModels = false;
                            var modelVersionFromDevice = syncModelFile.SyncNames
                                .Select(
                                    n => new GuidVersion(n.Name, n.VersionAsInt, n.Description)
                                )
                                .ToList();


                            //Take the models to sync, match them against the device, and set them up to upgrade.
                            foreach (DbTraining model in _allModels)
                            {
                                // A model is queued when the device has no entry with its
                                // TrainingId or the device entry has a lower version.
                                GuidVersion dbGuidVersion = modelVersionFromDevice.FirstOrDefault(n => n.Id.Equals(model.TrainingId));
                                if (dbGuidVersion == null || dbGuidVersion.Version < model.Version)
                                {
                                    // The model's Json is read as a Library only to get
                                    // TrainingSetSampleName. The upload-all branch below sets this
                                    // field the same way.
                                    var library = JsonTools.Deserialize<Library>(model.Json);
                                    _modelsToSync.Add(new TrainingSetPVModel()
                                    {
                                        Name = model.Name,
                                        Id = model.TrainingId,
                                        Version = model.Version,
                                        TrainingSetSampleName = library.TrainingSetSampleName,
                                        JsonModel = model.ModelJson
                                    });
                                }
                            }

                            //Take the device models, match them to models, and remove them from the device.
                            int count = 0;
                            // Deletes device models unknown locally or older than the local copy,
                            // so an outdated model is removed here and re-sent in SyncModels.
                            _modelsRemovedFromDevice =
                                modelVersionFromDevice.Where(
                                        ts => !_allModels.Any(x => x.TrainingId.Equals(ts.Id))
                                        || _allModels.Any(x => x.TrainingId.Equals(ts.Id) && ts.Version < x.Version)
                                    ).ToList();
                            foreach (GuidVersion model in _modelsRemovedFromDevice)
                            {
                                count++;
                                SyncItemCountChanged.RaiseInvoked(
                                    $"{count} / {_modelsRemovedFromDevice.Count}" +
                                    $" {(int)((((float)count) / _modelsRemovedFromDevice.Count) * 100)}%");
                                SyncItemChanged.RaiseInvoked(
                                    $"{ControllerStrings.SyncTrainingDelete}," +
                                    $"{model.Name}," +
                                    $"{ControllerStrings.FromDevice}");
                                // Only the outcome of the last delete is kept in success. Earlier
                                // failed deletes do not stop the loop.
                                success = !NorthFork.SyncDelete(SyncCommandType.Models,
                                    model.Id.ToString().Replace("-", "")).IsAnError;

                            }
                        }
                    }
                }
                //No models found on device so we need to sync all the models we have and Models() query fails 
                //or there werent any models we needed to sync and there werent any libxmls in the response.
                //This means that there were no models
                if (syncAllModels)
                {
                    // Fallback used when no valid models listing was read: every kept model is
                    // queued, built the same way as in the matching branch.
                    _allModels.ForEach(
                        n =>
                        {
                            _modelsToSync.Add(new TrainingSetPVModel()
                            {
                                Name = n.Name,
                                Id = n.TrainingId,
                                Version = n.Version,
                                TrainingSetSampleName = JsonTools.Deserialize<Library>(n.Json).TrainingSetSampleName,
                                JsonModel = n.ModelJson
                            });
                        }
                        );
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception Syncing models from device.", ex); }
            return success;
        }

        /// <summary>
        /// Sync phase: 3
        /// </summary>
        public bool SyncLibraries()
        {
            // Starts true, so with no libraries to send, or only libraries whose BuildInstrument
            // returns null, the method still reports success.
            var success = true;
            var count = 0;
            try
            {

                SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_LIB_UPDATE);
                // Uploads stop at the first failed send, leaving the remaining libraries off the
                // device and making phase 3 fail.
                foreach (var lib in _librariesToSync)
                {
                    count++;
                    SyncItemChanged.RaiseInvoked(
                        $"{ControllerStrings.SyncLibraryAdd}," +
                        $"{lib.Name}," +
                        $"{ControllerStrings.ToDevice}");
                    SyncItemCountChanged.RaiseInvoked(
                        $" {count} of {_librariesToSync.Count} " +
                        $"{(int)((((float)count) / _librariesToSync.Count) * 100)}%");
                    // The library is sent as the byte payload from BuildInstrument. A null result
                    // skips the send and keeps the previous success value.
                    byte[] xml = lib.BuildInstrument();
                    if (xml != null)
                    {
                        // The device name is the library Guid without dashes, 32 hex digits, the
                        // same form the delete calls use.
                        success = !NorthFork.SyncAdd(SyncCommandType.Libraries, lib.Id.ToString().Replace("-", ""), xml).IsAnError;
                    }

                    if (!success)
                        break;
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception uploading Libraries", ex); success = false; }
            return success;
        }

        /// <summary>
        /// Sync phase: 3
        /// </summary>
        /// <returns></returns>
        public ERR SyncOperatingProcedures()
        {
            // Collects the result of the procedure uploads. Any exception replaces it with a
            // DEVICE_ERROR_SYNC_OP error.
            ERR err = new ERR();
            var count = 0;
            try
            {

                SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_OP_UPDATE);
                // The total includes the bad-reference procedures so one progress bar covers both
                // loops. For example, 3 uploads plus 2 skipped gives 5, and after the uploads it
                // reads 3 / 5 60%.
                var size = _operatingProceduresToUpload.Count + _badReferenceOperatingProcedures.Count;
                foreach (var op in _operatingProceduresToUpload)
                {
                    count++;
                    SyncItemChanged.RaiseInvoked(
                        $"{ControllerStrings.SyncOpAdd}," +
                        $"{op.Name}," +
                        $"{ControllerStrings.ToDevice}");
                    SyncItemCountChanged.RaiseInvoked(
                        $" {count} / {size} " +
                        $"{(int)((((float)count) / size) * 100)}%");

                    // Each procedure is serialized whole and sent under its dashless Guid.
                    string json = JsonTools.SerializeNull(op);
                    // The first failed add result is kept. A failure mid-list does not stop the
                    // loop.
                    ERR addErr = NorthFork.SyncAdd(SyncCommandType.OperatingProcedures, op.Guid.ToString().Replace("-", ""), json);
                    if (!err.IsAnError)
                        err = addErr;
                }
                // Procedures with missing references are only reported as not added. Nothing is
                // sent for them.
                foreach (var op in _badReferenceOperatingProcedures)
                {
                    count++;
                    SyncItemChanged.RaiseInvoked(
                        $"{ControllerStrings.SyncOpNotAdded}," +
                        $"{op.Name}," +
                        $"{ControllerStrings.ToDevice}");
                    SyncItemCountChanged.RaiseInvoked(
                        $" {count} / {size} " +
                        $"{(int)((((float)count) / size) * 100)}%");
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Exception uploading Operating Procedures", ex);
                err = new ERR();
                err.SetError(ErrorCodeEnum.INSTRUMENT_HARDWARE_ERROR, ControllerStrings.DEVICE_ERROR_SYNC_OP);
            }
            return err;
        }

        /// <summary>
        /// Syncs models to the North Fork
        /// </summary>
        /// <returns></returns>
        public bool SyncModels()
        {
            // Starts true, so an empty queue reports success without contacting the device.
            var success = true;
            var count = 0;
            try
            {

                SyncTypeChanged.RaiseInvoked(ControllerStrings.DEVICE_SYNC_MODELS);
                foreach (var tm in _modelsToSync)
                {
                    count++;
                    SyncItemChanged.RaiseInvoked(
                        $"{ControllerStrings.SyncTrainingAdd}," +
                        $"{tm.Name}," +
                        $"{ControllerStrings.ToDevice}");
                    SyncItemCountChanged.RaiseInvoked(
                        $" {count} of {_modelsToSync.Count} " +
                        $"{(int)((((float)count) / _modelsToSync.Count) * 100)}%");
                    // Each queued model is sent as its JSON, including the model text and sample
                    // name prepared in SyncQueryModels.
                    string data = JsonConvert.SerializeObject(tm);
                    if (data != null)
                    {
                        // Sent under the dashless TrainingId, the same form used when deleting
                        // models in phase 2.
                        success = !NorthFork.SyncAdd(SyncCommandType.Models, tm.Id.ToString().Replace("-", ""), data).IsAnError;
                    }

                    // The first failed send ends the loop and makes phase 3 report
                    // DEVICE_ERROR_SYNC_MODELS.
                    if (!success)
                        break;
                }
            }
            catch (Exception ex) { SystemLogger.Exception(_logger, "Exception uploading TrainingSetModels", ex); success = false; }
            return success;
        }
        #endregion Sync Functions
    }
}
