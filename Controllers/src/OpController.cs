using Microsoft.Win32;
using Newtonsoft.Json;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.Compliance.Sql;
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Records;
using Torratra.DataTypes.Signatures;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;
using Torratra.Records;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using WpfComponents;
using WpfComponents.WpfStrings;

namespace Controllers
{
    public class OpController : OpRecordBase
    {
        private const string _logger = "Controllers.OpController";
        // Private data members.
        private readonly DatabaseManager _dbManager;
        private readonly OperatingProcedureQuery _opQuery;
        private readonly OpSignatureQuery _opSignatureQuery;
        private readonly EventController _eventController;
        private DbOperatingProcedure _currentDbOp;
        private string _currentComment;
        private OperatingProcedure _currentOperatingProcedure;
        // Record Handler for Importing and Exporting Op.
        private RecordHandler _rh;

        public ThreadedEvent<EventArgs> RefreshEvent = new ThreadedEvent<EventArgs>();

        /// <summary>
        /// Controller that allows access to Operating Procedures.
        /// </summary>
        /// <param name="dbManager"></param>
        /// <param name="eventController"></param>
        /// <param name="signaturesController"></param>
        public OpController(DatabaseManager dbManager, EventController eventController, SignaturesController signaturesController)
        {
            // Set Instances.
            _dbManager = dbManager;
            _opQuery = _dbManager.OperatingProcedureQuery;
            _eventController = eventController;
            _opSignatureQuery = _dbManager.OpSignatureQuery;
            SignaturesController = signaturesController;
            _rh = new RecordHandler();
            // Default to empty comments on first initialization.
            CurrentComment = string.Empty;
        }

        /// <summary>
        /// Signatures Controller used by the Op Controller. ComplianceController must be responsible for
        /// ensuring the Sig and Op Controllers share the same instance of the Signatures Controller.
        /// </summary>
        public SignaturesController SignaturesController { get; set; }

        /// <summary>
        /// Current User. Very important to ensure that this is set by anything using the Controller.
        /// </summary>
        internal DbUser CurrentUser { get; set; }

        /// <summary>
        /// The current comment associated with carrying out some action within the compliance database.
        /// </summary>
        public string CurrentComment { get => _currentComment; set => _currentComment = value; }

        /// <summary>
        /// Load Operating Procedure from database as opA to be used by any widget.
        /// </summary>
        /// <param name="opGuid"></param>
        /// <param name="version"></param>
        /// <param name="createNew"></param>
        /// <returns></returns>
        public override OpAdapter Load(Guid opGuid, int version, bool createNew)
        {
            // Create lists for lazily loaded signatures.
            List<Guid> ls1 = new List<Guid>(), ls2 = new List<Guid>();
            // If we are creating a new Operating Procedure, create a new object not from the database.
            // Otherwise, load it from the database, and create lists of its signatures.
            if (createNew)
            {
                _currentDbOp = new DbOperatingProcedure();
            }
            else
            {
                _currentDbOp = _opQuery.GetFromGuidAndVersion(opGuid, version);
                ls1 = _currentDbOp.LevelOneSignatures.Select(x => x.User).ToList();
                ls2 = _currentDbOp.LevelTwoSignatures.Select(x => x.User).ToList();
            }
            // Load into an OpAdapter object.
            return AsObject(_currentDbOp.Json, ls1, ls2, _currentDbOp.Sync);
        }

        /// <summary>
        /// Add an Operating Procedure to the database.
        /// </summary>
        /// <param name="op"></param>
        /// <param name="action"></param>
        /// <param name="oldVersion"></param>
        /// <returns></returns>
        public bool Add(DbOperatingProcedure op, EventAction action, int oldVersion = 0)
        {
            bool result = false;
            // Determine event action.
            DbEvents e;
            switch (action)
            {
                // Event for when the Operating Procedure is saved with signing.
                case EventAction.OperatingProcedureSavedWithSigning:
                    e = new DbEvents(EventType.Object, EventAction.OperatingProcedureSaved, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetailsComment, op.Name, op.Version, CurrentComment, op.OperatingProcedureId));
                    break;
                // Event for when the Operating Procedure is saved normally, or edited on its screen.
                case EventAction.OperatingProcedureSaved:
                case EventAction.UPDATE:
                    if (string.IsNullOrEmpty(CurrentComment))
                    {
                        e = new DbEvents(EventType.Object, EventAction.OperatingProcedureSaved, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.OperatingProcedureId));
                    }
                    else
                    {
                        e = new DbEvents(EventType.Object, EventAction.OperatingProcedureSaved, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetailsComment, op.Name, op.Version, CurrentComment, op.OperatingProcedureId));
                    }
                    break;
                // Event for when signing of the Operating Procedure is withdrawn.
                case EventAction.OperatingProcedureWithdrawSigning:
                    if (string.IsNullOrEmpty(CurrentComment))
                    {
                        e = new DbEvents(EventType.Object, EventAction.OperatingProcedureWithdrawSigning, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.OperatingProcedureId));
                    }
                    else
                    {
                        e = new DbEvents(EventType.Object, EventAction.OperatingProcedureWithdrawSigning, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetailsComment, op.Name, op.Version, CurrentComment, op.OperatingProcedureId));
                    }
                    break;
                case EventAction.OperatingProcedureReverted:
                    if (string.IsNullOrEmpty(CurrentComment))
                    {
                        e = new DbEvents(EventType.Object, EventAction.OperatingProcedureReverted, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectRevertEventDetails, op.Name, op.Version, op.OperatingProcedureId, oldVersion));
                    }
                    else
                    {
                        e = new DbEvents(EventType.Object, EventAction.OperatingProcedureReverted, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectRevertEventDetailsComment, op.Name, op.Version, CurrentComment, op.OperatingProcedureId, oldVersion));
                    }
                    break;
                // If Operating Procedure is being imported, change the event action.
                case EventAction.OperatingProcedureImported:
                    e = new DbEvents(EventType.Object, EventAction.OperatingProcedureImported, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.OperatingProcedureId));
                    break;
                // Default to Created event.
                default:
                    e = new DbEvents(EventType.Object, EventAction.OperatingProcedureCreated, CurrentUser.UserName, "", string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.OperatingProcedureId));
                    break;
            }
            // If Eventing succeds.
            // Add the the Operating Procedure.
            if (_eventController.Add(e))
            {
                // Assign event tracking.
                op.EventId = e.EventId;
                op.Created = e.Created;
                // Add old object to archive.
                Archive(op);
                // Add op to database.
                result = _opQuery.Add(op);
                _dbManager.Flush();
            }
            // Return the final result.
            CurrentComment = string.Empty;
            return result;
        }

        /// <summary>
        /// Sets default Operating Procedure to sync or unsunc with host device.
        /// </summary>
        /// <param name="sync"></param>
        public void SetOperatingProcedureToSync(bool sync)
        {
            DbEvents e = new DbEvents(EventType.Object, sync ? EventAction.OperatingProcedureSyncOn : EventAction.OperatingProcedureSyncOff, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, _currentDbOp.Name, _currentDbOp.Version, _currentDbOp.OperatingProcedureId));
            // If Eventing is added.
            if (_eventController.Add(e))
            {
                // Update the Operating Procedure Sync value along with the Operating Procedure itself.
                _opQuery.UpdateSync(_currentDbOp.OperatingProcedureId, _currentDbOp.Version, sync);
                // Flush the changes.
                _dbManager.Flush();
            }
        }

        /// <summary>
        /// This function allows implementing programs to edit the Operating Procedure stored within the OpController without
        /// requiring them to get a copy every time. All updates will require the SaveWidget function and a number of other
        /// steps that are taken care of in the background in db.
        /// </summary>
        /// <param name="op"></param>
        public void UpdateControllerOperatingProcedure(OperatingProcedure op)
        {
            // Set new OP and create a new database OP.
            _currentOperatingProcedure = op;
            _currentDbOp = new DbOperatingProcedure();
            // Update current control op with new OP and version number and set sync to true.
            // Update creation date as well.
            _currentDbOp.Json = AsText(op);
            _currentDbOp.Version = op.Version;
            _currentDbOp.Created = op.ComplianceMetaData.Created;
            _currentDbOp.Name = op.Name;
            _currentDbOp.Sync = true;
            // Update Op ID.
            _currentDbOp.Data.OperatingProcedureId = (_currentDbOp.OperatingProcedureId = op.Guid);
            // Clear Current User Signatures Cache.
            _currentDbOp.LevelOneSignatures = new List<DbOpLevelOneSignature>();
            _currentDbOp.LevelTwoSignatures = new List<DbOpLevelTwoSignature>();
        }

        /// <summary>
        /// Saves the current Operating Procedure in the OpController to the database.
        /// </summary>
        /// <returns></returns>
        public override bool SaveCurrent(EventAction action, int oldVersion = 0)
        {
            // Increment version, and update data.
            _currentOperatingProcedure.Version = _currentDbOp.Version = GetHighestVersion(_currentDbOp.OperatingProcedureId) + 1;
            _currentDbOp.Json = AsText(_currentOperatingProcedure);
            // Save to database.
            return Add(_currentDbOp, action, oldVersion);
        }

        /// <summary>
        /// Check to see if the Operating Procedure exists in the active Operating Procedures.
        /// </summary>
        /// <param name="opGuid"></param>
        /// <returns></returns>
        public override bool OperatingProcedureExists(Guid opGuid)
        {
            return _opQuery.GetFromOpGuid(opGuid).Any();
        }

        /// <summary>
        /// Check to see if an op is in the archive.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="opVersion"></param>
        /// <returns></returns>
        public bool OpInArchive(Guid opGuid, int opVersion)
        {
            // Returns any archived opVersions where the OPguid matches, and the opversion is their or higher.
            return _opQuery.GetArchivedFromOpGuid(opGuid).Where(archiveOp => archiveOp.Version >= opVersion).Any();
        }

        /// <summary>
        /// Moves an entire Operating Procedure from the active _db.OP table to the Archive table.
        /// </summary>
        /// <param name="opGuid"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public override bool Archive(Guid opGuid, int version)
        {
            bool result = false;
            // Check if op Exists in the op Table, and is the correct version.
            DbOperatingProcedure archiveDbOp = _opQuery.GetFromGuidAndVersion(opGuid, version);
            if (archiveDbOp != null)
            {
                // Create Archive Event.
                DbEvents e = new DbEvents(EventType.Object, EventAction.OperatingProcedureArchived, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, archiveDbOp.Name, archiveDbOp.Version, archiveDbOp.OperatingProcedureId));
                // Delete Op and move to Template Table, add archive record.
                if (_eventController.Add(e))
                {
                    result = _opQuery.DeleteOperatingProcedure(archiveDbOp);
                    _dbManager.Flush();
                }
            }
            return result;
        }

        /// <summary>
        /// Archive an Op.
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool Archive(DbOperatingProcedure op)
        {
            bool result = false;
            if (op != null)
            {
                // Create Archive Event.
                DbEvents e = new DbEvents(EventType.Object, EventAction.OperatingProcedureArchived, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.OperatingProcedureId));
                // Delete Op and move to Template Table, add archive record.
                result = _opQuery.ArchiveOperatingProcedure(op, e.EventId, CurrentComment);
                _dbManager.Flush();
            }
            return result;
        }

        /// <summary>
        /// Retrieve all the opAdapters in the database. Note that this is a
        /// light load so signatures are not loaded until you edit the op.
        /// </summary>
        /// <returns></returns>
        public override List<OpAdapter> GetAll()
        {
            // Get all active Operating Procedures.
            List<DbOperatingProcedure> allOps = _opQuery.GetAll();
            // Lazy Load Operating Procedures.
            List<OpAdapter> toReturn = new List<OpAdapter>();
            // Lazy load with default sets.
            foreach (DbOperatingProcedure op in allOps)
            {
                // Create lists for lazily loaded signatures.
                List<Guid> ls1 = op.LevelOneSignatures.Select(x => x.User).ToList();
                List<Guid> ls2 = op.LevelTwoSignatures.Select(x => x.User).ToList();
                // Add lazy loaded op.
                toReturn.Add(LazyLoad(op, ls1, ls2, op.Sync));
            }
            return toReturn;
        }

        /// <summary>
        /// Handles the entire signing process of the op. The user has entered their information, and clicked 'Apply Signature.'
        /// Their credentials have been inputted in the prompt for authentication. At this point, the op is ready to be signed.
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Reason"></param>
        /// <param name="Comment"></param>
        /// <param name="opGuid"></param>
        /// <param name="opVersion"></param>
        /// <param name="password"></param>
        /// <param name="level"></param>
        /// <param name="messageWindows"></param>
        public void ApplySignature(string UserName, string Reason, string Comment, Guid opGuid, int opVersion, SecureString password, int level, MessageWindows messageWindows)
        {
            // Validate that the user can sign the op at that level.
            RetVal rVal = SignaturesController.ValidateUserForSigningOp(UserName, opGuid, opVersion, Sha1Key.GetHash(password), level);
            // If validation succeeds, sign the Op.
            if (rVal.Successful)
            {
                OpAdapter opA = ComplianceController.Singleton().OpController.Load(opGuid, opVersion, false);
                DbUser user = ComplianceController.Singleton().UsersController.GetUser(Sha1Key.GuidFromString(UserName));
                SignOperatingProcedure(opA, level, Reason, Comment, user);
            }
            // Otherwise.
            else
            {
                messageWindows.CymenexMessageOkay(WpfDialogStrings.Info, rVal.Message, "");
            }
        }

        /// <summary>
        /// Withdraw all signatures on an op.
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="Reason"></param>
        /// <param name="Comment"></param>
        /// <param name="opGuid"></param>
        /// <param name="opVersion"></param>
        /// <param name="password"></param>
        /// <param name="messageWindows"></param>
        public void WithdrawSignatures(string UserName, string Reason, string Comment, Guid opGuid, int opVersion, SecureString password, MessageWindows messageWindows)
        {
            DbUser validation = ComplianceController.Singleton().SignaturesController.ValidateUserToWithdrawSignatures(Sha1Key.GuidFromString(UserName), Sha1Key.GetHash(password));

            if (validation != null)
            {
                WithdrawAllSignatures(opGuid, opVersion, validation.UserName, Reason, Comment);
            }
            else
            {
                messageWindows.CymenexMessageOkay(ComplianceWpfStrings.InvalidCredentials, ComplianceWpfStrings.WithdrawFailed, "");
            }
        }

        /// <summary>
        /// Signs the currently loaded Operating Procedure by retrieving the selected users information from the database, and
        /// using their info to add signatures. If the user already exists in a different level, it will move them over to this
        /// level.
        /// </summary>
        public bool SignOperatingProcedure(OpAdapter opA, int level, string reason, string comment, DbUser user)
        {
            bool result = false;
            switch (level)
            {
                case 1:
                    // Hash the entire Op and sign Hashed value.
                    byte[] signedHashValue = Rsa.SignData(Sha1Key.ComputeHash(AsText(opA.Op)), user.RsaXmlParameters);
                    result = SignLevelOne(opA, reason, comment, user, signedHashValue);
                    break;
                case 2:
                    // Hash the entire Op and sign Hashed value.
                    signedHashValue = Rsa.SignData(Sha1Key.ComputeHash(AsText(opA.Op)), user.RsaXmlParameters);
                    result = SignLevelTwo(opA, reason, comment, user, signedHashValue);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Sign an Op with a level one signature.
        /// </summary>
        /// <param name="opA"></param>
        /// <param name="reason"></param>
        /// <param name="comment"></param>
        /// <param name="user"></param>
        /// <param name="signedHashValue"></param>
        /// <returns></returns>
        private bool SignLevelOne(OpAdapter opA, string reason, string comment, DbUser user, byte[] signedHashValue)
        {
            bool result = false;
            // Add event for signing.
            DbEvents e = new DbEvents(EventType.Object, EventAction.LevelOneSignatureApplied, user.UserName, string.Empty, string.Format(ControllerStrings.ObjectSigned, opA.Name, reason, comment, opA.Version, opA.Op.Guid));
            // Create Signature.
            DbOpLevelOneSignature signature = new DbOpLevelOneSignature(e.EventId, user.UserId, user.UserName, reason, comment, signedHashValue, Rsa.GetPublicProperties(user.RsaXmlParameters));
            // Retrieve original Db Op.
            DbOperatingProcedure dOP = _opQuery.GetFromGuidAndVersion(opA.Op.Guid, opA.Version);
            // Event eprform operations.
            if (_eventController.Add(e))
            {
                // Add to database.
                if (_opSignatureQuery.AddLevelOne(signature))
                {
                    // Update the DbOP.
                    dOP.LevelOneSignatures.Add(signature);
                    // Save the signed op to the database.
                    result = _opQuery.SaveFlush(dOP);
                    // Flush all changes.
                    _dbManager.Flush();
                }
            }
            return result;
        }

        /// <summary>
        /// Sign an Op with a level two signature.
        /// </summary>
        /// <param name="opA"></param>
        /// <param name="reason"></param>
        /// <param name="comment"></param>
        /// <param name="user"></param>
        /// <param name="signedHashValue"></param>
        /// <returns></returns>
        private bool SignLevelTwo(OpAdapter opA, string reason, string comment, DbUser user, byte[] signedHashValue)
        {
            bool result = false;
            // Add event for signing.
            DbEvents e = new DbEvents(EventType.Object, EventAction.LevelTwoSignatureApplied, user.UserName, string.Empty, string.Format(ControllerStrings.ObjectSigned, opA.Name, reason, comment, opA.Version, opA.Op.Guid));
            // Create Signature.
            DbOpLevelTwoSignature signature = new DbOpLevelTwoSignature(e.EventId, user.UserId, user.UserName, reason, comment, signedHashValue, Rsa.GetPublicProperties(user.RsaXmlParameters));
            // Retrieve original Db Op.
            DbOperatingProcedure dOP = _opQuery.GetFromGuidAndVersion(opA.Op.Guid, opA.Version);
            // Event eprform operations.
            if (_eventController.Add(e))
            {
                // Add to database.
                if (_opSignatureQuery.AddLevelTwo(signature))
                {
                    // Update the DbOP.
                    dOP.LevelTwoSignatures.Add(signature);
                    // Save the signed op to the database.
                    result = _opQuery.SaveFlush(dOP);
                    // Flush all changes.
                    _dbManager.Flush();
                }
            }
            return result;
        }

        /// <summary>
        /// Removes signatures from Operating Procedure.
        /// </summary>
        public bool WithdrawAllSignatures(Guid opGuid, int opVersion, string userName, string reason, string comment)
        {
            // Result - all or nothing.
            bool result = true;
            // Remove signatures from Operating Procedure and update database.
            DbOperatingProcedure op = _opQuery.GetFromGuidAndVersion(opGuid, opVersion);
            // Clone lists.
            List<DbOpLevelOneSignature> listOne = new List<DbOpLevelOneSignature>(op.LevelOneSignatures);
            List<DbOpLevelTwoSignature> listTwo = new List<DbOpLevelTwoSignature>(op.LevelTwoSignatures);
            // Iterate through list one.
            foreach (DbOpLevelOneSignature signature in listOne)
            {
                // Remove from lists.
                bool removal = op.LevelOneSignatures.Remove(signature);
                // Create the event for each signature removed.
                if (removal && _eventController.Add(new DbEvents(EventType.Object, EventAction.AllSignaturesWithdrawn, userName, string.Empty, string.Format(ControllerStrings.ObjectSigWithdraw, op.Name, reason, comment, signature.Level, new GlobalDateTime(signature.Created), signature.UserName, signature.Reason, signature.Comment))))
                {
                    result &= _opQuery.SaveFlush(op);
                    result &= _opSignatureQuery.RemoveLevelOne(signature);
                    _dbManager.Flush();
                }
            }
            // Perform the same operation for list 2.
            foreach (DbOpLevelTwoSignature signature in listTwo)
            {
                // Remove from lists.
                bool removal = op.LevelTwoSignatures.Remove(signature);
                // Create the event for each signature removed.
                if (removal && _eventController.Add(new DbEvents(EventType.Object, EventAction.AllSignaturesWithdrawn, userName, string.Empty, string.Format(ControllerStrings.ObjectSigWithdraw, op.Name, reason, comment, signature.Level, new GlobalDateTime(signature.Created), signature.UserName, signature.Reason, signature.Comment))))
                {
                    result &= _opQuery.SaveFlush(op);
                    result &= _opSignatureQuery.RemoveLevelTwo(signature);
                    _dbManager.Flush();
                }
            }
            return result;
        }

        /// <summary>
        /// Function to retrieve all signatures in Operating Procedure.
        /// </summary>
        /// <param name="opGuid"></param>
        /// <returns></returns>
        public List<DbBaseSignature> GetAllSignatures(Guid opGuid, int version)
        {
            DbOperatingProcedure op = _opQuery.GetFromGuidAndVersion(opGuid, version);
            List<DbBaseSignature> toReturn = new List<DbBaseSignature>(op.LevelOneSignatures);
            toReturn.AddRange(new List<DbBaseSignature>(op.LevelTwoSignatures));
            return toReturn;
        }

        /// <summary>
        /// Get all ops in the archive table.
        /// </summary>
        /// <returns></returns>
        public List<DbArchivedOp> GetAllArchived()
        {
            List<DbArchivedOp> list = _opQuery.GetAllArchived();
            return list.OrderBy(x => x.Name).ToList();
        }

        /// <summary>
        /// Export List of Operating Procedures
        /// NOTE: cannot export archived ops unless migrated to db Op table first.
        /// </summary>
        /// <param name="ops"></param>
        /// <param name="compliance"></param>
        public bool Export(List<OpAdapter> ops, bool compliance)
        {
            // The result of the function.
            bool result = false;

            try
            {
                // If it is simply one op, save normally.
                if (ops.Count == 1)
                {
                    result = ExportOp(ops.First(), compliance);
                }
                // Otherwise, name the file accordingly and save the op.
                else
                {
                    // Save as dialog.
                    SaveFileDialog opSaveFileDialog = new SaveFileDialog()
                    {
                        Filter = compliance ? "Protected Operating Procedure (.ormp)|*.ormp;" : "Operating Procedure (.ormp;.json)|*.ormp;*.json",
                        Title = DataTypesStrings.Export,
                        InitialDirectory = Path.GetDirectoryName(RecordHandler.LastSaveFilePath),
                        FileName = string.Format("{0}({1})_OperatingProcedure_{2}", ops[0].Name, ops[0].Op.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")),
                        OverwritePrompt = true
                    };
                    var dialogResult = opSaveFileDialog.ShowDialog();
                    // If the file is succesfully saved, save the other ops with a similar naming convention.
                    if (dialogResult.Value)
                    {
                        // Create error to return when the op cannot be saved.
                        ERR err = new ERR(false);
                        // Set last save file path manually.
                        RecordHandler.LastSaveFilePath = opSaveFileDialog.FileName;
                        result = true;
                        // Iterate through all Ops.
                        foreach (OpAdapter op in ops)
                        {
                            // Retrieve Native Db Op for signature info.
                            DbOperatingProcedure dbOp = _opQuery.GetFromGuidAndVersion(op.Op.Guid, op.Op.Version);
                            // Add signatures.
                            op.Op.LevelOneSignatures = dbOp.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
                            op.Op.LevelTwoSignatures = dbOp.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();
                            // Export automatically.
                            // Do not prompt dialog.
                            err = _rh.Export(op.Op, Path.Combine(Path.GetDirectoryName(opSaveFileDialog.FileName), string.Format("{0}({1})_OperatingProcedure_{2}{3}", op.Name, op.Op.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss"), Path.GetExtension(opSaveFileDialog.FileName))));
                            // If successful.
                            // Write Event.
                            if (err != null)
                            {
                                DbEvents e = new DbEvents(EventType.Object, EventAction.OperatingProcedureExported, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.Op.Guid));
                                result &= _eventController.Add(e) && !err.IsAnError;
                            }
                        }
                    }
                    // A cancelled dialog is not a failure.
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Print Exception to Log
                SystemLogger.Exception(_logger, "Error exporting an Operating Procedure", ex);
            }
            // Return the final result.
            return result;
        }

        /// <summary>
        /// Export an Operating Procedure.
        /// </summary>
        /// <param name="op"></param>
        /// <param name="compliance"></param>
        public bool ExportOp(OpAdapter op, bool compliance)
        {
            // The result of the function.
            bool result = false;
            // Retrieve Native Db Op for signature info.
            DbOperatingProcedure dbOp = _opQuery.GetFromGuidAndVersion(op.Op.Guid, op.Op.Version);
            // Add signatures.
            op.Op.LevelOneSignatures = dbOp.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
            op.Op.LevelTwoSignatures = dbOp.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();
            // Save Op.
            bool? exportResult = _rh.Export(op.Op, compliance, string.Format("{0}({1})_OperatingProcedure_{2}", op.Name, op.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")), compliance ? "Protected Operating Procedure (.ormp)|*.ormp;" : "Operating Procedure (.ormp;.json)|*.ormp;*.json");
            if (exportResult == null)
            {
                result = true;
            }
            else if (exportResult.Value)
            {
                DbEvents e = new DbEvents(EventType.Object, EventAction.OperatingProcedureExported, CurrentUser.UserName, string.Empty, string.Format(ControllerStrings.ObjectEventDetails, op.Name, op.Version, op.Op.Guid));
                result = _eventController.Add(e);
            }
            return result;
        }

        /// <summary>
        /// Import Operating Procedure.
        /// </summary>
        /// <param name="compliance"></param>
        /// <returns></returns>
        public Tuple<List<OperatingProcedure>, ERR> Import(bool compliance)
        {
            List<OperatingProcedure> ops = new List<OperatingProcedure>();
            ERR error = new ERR(false);
            try
            {
                // Create Filter string.
                string filter = compliance ? "Protected Operating Procedure (.ormp)|*.ormp;" : "Protected Operating Procedure (.ormp)|*.ormp|Operating Procedure (.json)|*.json";
                // Import File.
                Tuple<List<OperatingProcedure>, bool?> importResult = _rh.ImportList<OperatingProcedure>(compliance, filter);
                // If Import is cancelled.
                if (importResult.Item2 == null)
                {
                    error.IsAnError = false;
                }
                // If it is of the wrong format.
                else if (importResult.Item2 == false)
                {
                    error.IsAnError = true;
                    error.ErrorMessage = ControllerStrings.IMPORT_ERROR_INCORRECTFILE;
                }
                // On success.
                else
                {
                    // Import.
                    ops = importResult.Item1;
                }
            }
            catch (Exception ex)
            {
                // Print Exception to Log
                SystemLogger.Exception(_logger, "Error importing an Operating Procedure", ex);
            }
            return new Tuple<List<OperatingProcedure>, ERR>(ops, error);
        }

        /// <summary>
        /// Inserts operating procedures and signatures into Database.
        /// </summary>
        /// <param name="results"></param>
        public Tuple<List<OperatingProcedure>, ERR> InsertOperatingProcedures(Tuple<List<OperatingProcedure>, ERR> results)
        {
            try
            {
                // Ensure Import was successful.
                if (results.Item1 != null)
                {
                    // Iterate through ops.
                    foreach (OperatingProcedure op in results.Item1)
                    {
                        // Check to ensure op does not exist.
                        if (OperatingProcedureExists(op.Guid))
                        {
                            results.Item2.IsAnError = true;
                            results.Item2.ErrorMessage = string.Format(ControllerStrings.IMPORT_OPERATINGPROCEDUREEXISTS, op.Name);
                        }
                        else if (OpInArchive(op.Guid, op.Version))
                        {
                            results.Item2.IsAnError = true;
                            results.Item2.ErrorMessage = string.Format(ControllerStrings.ImportOpInArchive, op.Name, op.Version);
                        }
                        // Otherwise, import op.
                        else
                        {
                            // Save signatures
                            List<BaseSignature> listOne = new List<BaseSignature>(op.LevelOneSignatures);
                            List<BaseSignature> listTwo = new List<BaseSignature>(op.LevelTwoSignatures);
                            // Remove signatures.
                            op.LevelOneSignatures.Clear();
                            op.LevelTwoSignatures.Clear();
                            // Create op.
                            DbOperatingProcedure dop = new DbOperatingProcedure(op.Guid, op.Version, op.Name, JsonConvert.SerializeObject(op));
                            // Add to database.
                            bool added = Add(dop, EventAction.OperatingProcedureImported, 0);
                            results.Item2.IsAnError |= !added;

                            // If the op is added, add Signatures.
                            if (added)
                            {
                                // Add first level signatures.
                                foreach (var sig in listOne)
                                {
                                    DbOpLevelOneSignature levelOne = new DbOpLevelOneSignature()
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
                                    // Add signature.
                                    if (_opSignatureQuery.AddLevelOne(levelOne))
                                    {
                                        dop.LevelOneSignatures.Add(levelOne);
                                    }
                                }
                                // Add second level signatures.
                                foreach (var sig in listTwo)
                                {
                                    DbOpLevelTwoSignature levelTwo = new DbOpLevelTwoSignature()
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
                                    // Add signature.
                                    if (_opSignatureQuery.AddLevelTwo(levelTwo))
                                    {
                                        dop.LevelTwoSignatures.Add(levelTwo);
                                    }
                                }
                                // Update database.
                                results.Item2.IsAnError |= !(_opQuery.SaveFlush(dop));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Print Exception to Log
                SystemLogger.Exception(_logger, "Error importing an Operating Procedure", ex);
            }
            return results;
        }

        /// <summary>
        /// Get the highest version number recognized for this particular operating procedure.
        /// </summary>
        /// <param name="objectId"></param>
        /// <returns></returns>
        public int GetHighestVersion(Guid opGuid)
        {
            List<DbArchivedOp> opArchives = GetAllArchived().Where(x => JsonTools.Deserialize<OperatingProcedure>(x.Json).Guid == opGuid).OrderBy(x => x.Version).ToList();
            if (!opArchives.Any())
            {
                return 0;
            }
            else
            {
                return opArchives.Last().Version;
            }
        }

        /// <summary>
        /// Handles signature validation and clearance before starting revert process.
        /// </summary>
        /// <param name="archiveDbOp"></param>
        public bool Revert(DbArchivedOp archiveDbOp)
        {
            // Result of signature checking.
            bool reverted = true;
            // Deserialize the archived op.
            OperatingProcedure archiveOp = JsonTools.Deserialize<OperatingProcedure>(archiveDbOp.Json);
            // First check to see if an Op already exists with the same op Guid and version.
            DbOperatingProcedure activeDbOp = _opQuery.GetFromOpGuid(archiveOp.Guid).FirstOrDefault();
            // To not mix data, if even one Op has no signatures while the other does, they cannot be Reverted into one another.
            if (activeDbOp != null)
            {
                // If there are no signatures.
                if (!activeDbOp.LevelOneSignatures.Any() && !activeDbOp.LevelTwoSignatures.Any())
                {
                    // The Op has no signatures, safely delete it.
                    _opQuery.DeleteOperatingProcedure(activeDbOp);
                    _dbManager.Flush();
                    // Update.
                    UpdateControllerOperatingProcedure(archiveOp);
                    // Save under a new event numver; this is to avoid having two events associated with one operating procedure objectID.
                    reverted = SaveCurrent(EventAction.OperatingProcedureReverted, archiveDbOp.Version);
                }
                else
                {
                    reverted = false;
                }
            }
            else
            {
                // Simply load and save.
                // Set different version
                archiveOp.Version = GetHighestVersion(archiveOp.Guid) + 1;
                UpdateControllerOperatingProcedure(archiveOp);
                reverted = SaveCurrent(EventAction.OperatingProcedureReverted, archiveDbOp.Version);
            }
            CurrentComment = string.Empty;
            return reverted;
        }

        /// <summary>
        /// Create a report of an Operating Procedure.
        /// </summary>
        /// <param name="signatures"></param>
        /// <param name="op"></param>
        public void GenerateReport(List<SignatureAdapter> signatures, OperatingProcedure op)
        {
            ReportGenerator generator = new ReportGenerator();
            RecordHandler handler = new RecordHandler();
            // Prompt save dialog.
            var savePath = string.Format("{0}_{1}-{2}_{3}_{4}", op.Name, OPStrings.Version, op.Version, OPStrings.OperatingProcedure, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss"));
            if (handler.SaveReportDialog(new ERR(false), savePath).IsAnError)
            {
                return;
            }
            // Call pdf generator to save the pdf.
            generator.PdfOperatingProcedureReport(op, RecordHandler.LastSaveFilePath, new User() { UserName = ComplianceController.Singleton().CurrentUser.UserName, FullName = ComplianceController.Singleton().CurrentUser.FullName }, signatures);
        }

        /// <summary>
        /// Ensure referenced libraries, and training sets exist on the device.
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public bool ReferencesExist(OperatingProcedure op, List<Guid> licensedOnDevice)
        {
            // Defaulting to true because if nothing exits, its safe to say the op references nothing there.
            bool toReturn = true;
            // Check if training set exists.
            if (op.Verification != null)
            {
                toReturn = TrainingReferenceExist(op.Verification.TrainingSet);
            }
            // Check if each lib exists.
            if (op.Identification != null)
            {
                foreach (GuidVersion gV in op.Identification.Libraries)
                {
                    // Or here.
                    toReturn &= ComplianceController.Singleton().LibraryController.LibraryExists(gV.Id) || licensedOnDevice.Contains(gV.Id);
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Ensure a library reference exists.
        /// </summary>
        /// <param name="libGuid"></param>
        /// <returns></returns>
        public bool LibReferenceExist(Guid libGuid)
        {
            // Bypass for a built-in library.
            if (libGuid == new Guid("9B1B0056-7996-4607-AD86-795383F92ADC"))
            {
                return true;
            }
            return ComplianceController.Singleton().LibraryController.LibraryExists(libGuid);
        }

        /// <summary>
        /// Ensure a traning ref exists.
        /// </summary>
        /// <param name="trainGuid"></param>
        /// <returns></returns>
        public bool TrainingReferenceExist(Guid trainGuid)
        {
            return ComplianceController.Singleton().TrainingSetsController.LibraryExists(trainGuid);
        }
    }
}
