/*
 * Manages spectral sample libraries kept under compliance control: loading, creating, versioned
 * updates, reverts, deletion, import/export and electronic signing at two levels. Most write paths
 * follow one order: build one or more DbEvents, add them through the event controller, copy the
 * library row via Archive using the main event's id, store the row through the library query, then
 * flush the database manager. The shared CurrentComment is read while event details are formatted
 * and is cleared after Update, Create and Revert, so a caller sets it just before one of those
 * calls. Signing serializes the library to JSON, hashes and RSA-signs it with the user's key, then
 * stores a level one or level two signature row linked to the library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Linq;
using Microsoft.Win32;
using Torratra.Compliance;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Resources;
using Torratra.Compliance.Sql;
using Torratra.Compliance.SQL;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.DataTypes.Signatures;
using Torratra.DataTypes.VirtualObjects;
using Torratra.DataTypes.VirtualObjects.Signatures;
using Torratra.Instruments;
using Torratra.Processing;
using Torratra.Records;
using WpfComponents;
using WpfComponents.WpfStrings;
using Library = Torratra.DataTypes.Library.Library;
using LibraryAdapter = Torratra.DataTypes.Library.LibraryAdapter;
using LibrarySample = Torratra.DataTypes.Library.LibrarySample;
using Sample = Torratra.DataTypes.Sample.Sample;

namespace Controllers
{
	public class LibraryController : ILibraryController
	{
		#region DATA_MEMBERS
		/// <summary>
		/// Source name passed to SystemLogger when an exception is logged.
		/// </summary>
		private const string _logger = "Controllers.LibraryController";
		public ThreadedEvent<EventArgs> RefreshEvent = new ThreadedEvent<EventArgs>();

		/// <summary>
		/// Receives every audit event that these methods build; most methods check its Add result
		/// before changing or storing the library.
		/// </summary>
		private readonly EventController _eventController;

		private readonly DatabaseManager _dbManager;
		/// <summary>
		/// Both query objects are taken from the database manager once in the constructor, so they
		/// share its session and are persisted by its Flush.
		/// </summary>
		private readonly LibraryQuery _libraryQuery;
		private readonly LibSignatureQuery _libSignatureQuery;

		private readonly DbUser _currentUser;

		public SignaturesController SignaturesController { get; set; }

		private RecordHandler _rh;
		/// <summary>
		/// Free-text comment placed into create, update, revert and archive event details; it is
		/// reset to empty after each Update, Create or Revert call.
		/// </summary>
		private string _currentComment;
		#endregion

		#region PROPERTIES
		public string CurrentComment
		{
			get { return _currentComment; }
			set { _currentComment = value; }
		}
		#endregion

		public LibraryController(DatabaseManager dbManager, EventController eventController, DbUser currentUser, SignaturesController signaturesController)
		{
			_dbManager = dbManager;
			_eventController = eventController;
			_libraryQuery = _dbManager.LibraryQuery;
			_libSignatureQuery = _dbManager.LibSignatureQuery;

			_currentUser = currentUser;
			SignaturesController = signaturesController;

			_rh = new RecordHandler();
			CurrentComment = string.Empty;
		}

		/// <summary>
		/// Wraps every stored library with the users who signed it at each level; an empty database
		/// gives an empty list.
		/// </summary>
		public List<LibraryAdapter> LoadAll()
		{
			var dbLibs = _libraryQuery.GetAll();
			var libraries = new List<LibraryAdapter>();

			foreach (var lib in dbLibs)
			{
				var levelOne = lib.LevelOneSignatures.Select(x => x.User).ToList();
				var levelTwo = lib.LevelTwoSignatures.Select(x => x.User).ToList();

				libraries.Add(new LibraryAdapter(lib, levelOne, levelTwo));
			}
			return libraries;
		}

		/// <summary>
		/// Expects the id to exist: the signature lists of the fetched row are read without a null
		/// check.
		/// </summary>
		public LibraryAdapter Load(Guid LibraryGuid)
		{
			var dbLib = _libraryQuery.Get(LibraryGuid);

            var levelOne = dbLib.LevelOneSignatures.Select(x => x.User).ToList();
            var levelTwo = dbLib.LevelTwoSignatures.Select(x => x.User).ToList();

            return new LibraryAdapter(dbLib.ToLibrary(), levelOne, levelTwo);
		}

		/// <summary>
		/// Returns null and leaves the library unchanged when a sample with the same SampleId is
		/// already present, so adding twice never gives a duplicate.
		/// </summary>
		public LibrarySample AddSample(Library library, Sample sample)
		{
			LibrarySample librarySample = null;
			if (!library.Samples.Any(n => n.SampleId.Equals(sample.SampleId)))
			{
				librarySample = new LibrarySample(sample);
				// Baseline correction runs only if the Baseline flag is not yet set, and the flag
				// is set along with it, so a sample is never baselined twice; for example,
				// Processed with only Baseline set skips this block.
				if ((librarySample.Processed & ProcessingFlags.Baseline) != ProcessingFlags.Baseline)
				{
					librarySample.Processed |= ProcessingFlags.Baseline;
					librarySample.Intensities = SpectralMath.Baseline(librarySample.Intensities,
						librarySample.IntensitiesCount, 115);
				}
				library.Samples.Add(librarySample);
			}
			return librarySample;
		}

		/// <summary>
		/// Sends the current row to the query's ArchiveLibrary call with the event's id and
		/// CurrentComment; a null row returns false. Only the new event's id is passed on; this
		/// method does not add that event through the event controller.
		/// </summary>
		public bool Archive(DbLibrary lib)
		{
			var result = false;
            if(lib != null)
            {
	            var evt = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_Archived, _currentUser.UserName,
	                               string.Empty,
	                               string.Format(ControllerStrings.ObjectEventDetails, lib.Name, lib.Version,
	                                             lib.LibraryId));
	            result = _libraryQuery.ArchiveLibrary(lib, evt.EventId, CurrentComment);
            	_dbManager.Flush();
            }

			return result;
		}

		/// <summary>
		/// Rebuilds the sample list without the given id instead of removing in place; returns
		/// false and leaves the list as it is when no sample matches.
		/// </summary>
		public bool RemoveSample(Library library, Guid sample)
		{
            var result = library.Samples.Any(n => n.SampleId.Equals(sample));
            if (result)
                library.Samples = library.Samples.Where(n => !n.SampleId.Equals(sample)).ToList();
            return result;
		}

		/// <summary>
		/// Saves an edited library as a new version: compares its samples to the stored JSON, logs
		/// one event per removed or added sample plus one update event, archives the row and stores
		/// the synced row. Returns false when no library with this id is stored.
		/// </summary>
		public bool Update(Library library, EventAction action)
		{
			var result = false;
			var dbLib = _libraryQuery.Get(library.Id);
            if (dbLib != null)
			{
				// Old sample set comes from the JSON stored on the current row, not from the
				// incoming library, so the diff is against what was last saved.
				var existingSamples = JsonTools.Deserialize<Library>(dbLib.Json).Samples;
				var sampleActions = new List<DbEvents>();

                // Samples stored before but missing from the edited library produce removal
                // events; the next loop does the reverse for new samples. Both format their text
                // with the incoming version plus one, as the version is only reassigned at the
                // line after these loops.
                foreach (var sample in existingSamples.Where(existingSample => !library.Samples.Any(newSample => newSample.SampleId.Equals(existingSample.SampleId))).ToList())
				{
                    sampleActions.Add(new DbEvents(EventType.ComplianceEvent, EventAction.SampleRemove, _currentUser.UserName,
													"", string.Format(ControllerStrings.LIBRARY_SAMPLE_DELETED, sample.Name, sample.SampleId, library.Name, library.Version+1)));
				}

                foreach (var sample in library.Samples.Where(existingSample => !existingSamples.Any(newSample => newSample.SampleId.Equals(existingSample.SampleId))).ToList())
				{
                    sampleActions.Add(new DbEvents(EventType.ComplianceEvent, EventAction.LIBRARY_SAMPLE_ADDED, _currentUser.UserName,
													"", string.Format(ControllerStrings.LIBRARY_SAMPLE_ADDED, sample.Name, sample.SampleId, library.Name, library.Version+1)));				
				}

                // New version is one past the highest archived version of this id, not the current
                // row's version; archived versions 1, 2 and 3 give version 4. GetHighestVersion
                // throws when no archived row exists.
                library.Version = GetHighestVersion(library.Id) + 1;
                dbLib = dbLib.SyncLibrary(library);
			    DbEvents updateEvent;
			    // ObjectUpdateWithComment puts CurrentComment into the details; any action other
			    // than the two named is logged as ObjectUpdate.
			    switch (action)
				{
					case EventAction.ObjectUpdateWithComment:
						updateEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_UPDATED, _currentUser.UserName,
												"", string.Format(ControllerStrings.ObjectEventDetailsComment, library.Name, library.Version, CurrentComment, library.Id));
						break;
					case EventAction.OBJECT_UPDATED:
						updateEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_UPDATED, _currentUser.UserName,
										"", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
						break;
					default:
						updateEvent = new DbEvents(EventType.ComplianceEvent, EventAction.ObjectUpdate, _currentUser.UserName,
										"", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
						break;
				}
				result = _eventController.Add(updateEvent);

                // Each Add overwrites result, so after this loop result holds the outcome of the
                // last event added, not of all of them.
                foreach (var sampleAction in sampleActions)
				{
					result = _eventController.Add(sampleAction);
				}

				if (result)
				{
					// ResultTable is set to the sample count as text, for example "12" for twelve
					// samples.
					dbLib.ResultTable = library.Samples.Count.ToString();
					dbLib.EventId = updateEvent.EventId;
					Archive(dbLib);
					result = _libraryQuery.Add(dbLib);
				}
				// Flush and the comment reset run even when an event failed and the row was not
				// stored.
				_dbManager.Flush();
			    CurrentComment = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Stores a library whose id is not yet present, logging one sample-added event per sample
		/// and one main event chosen by the action; returns false when the id already exists.
		/// oldVersion is used only in revert details.
		/// </summary>
		public bool Create(Library library, EventAction action, int oldVersion = 0)
		{
			var result = false;
			if (_libraryQuery.Get(library.Id) == null)
			{
                var sampleActions = library.Samples.Select(sample => new DbEvents(
                                                                                     EventType.ComplianceEvent,
                                                                                     EventAction.LIBRARY_SAMPLE_ADDED,
                                                                                     _currentUser.UserName, "",
                                                                                     string.Format(
                                                                                         ControllerStrings.LIBRARY_SAMPLE_ADDED,
                                                                                         sample.Name, sample.SampleId,
                                                                                         library.Name,
                                                                                         library.Version)))
                                                                                         .ToList();
                DbEvents createEvent;
				// Several actions fold into one logged action: OBJECT_CREATED and USER_IMPORT log
				// OBJECT_CREATED, OBJECT_UPDATED and USER_UPDATE log OBJECT_UPDATED, and unlisted
				// actions log ObjectUpdate.
				switch (action)
				{
					case EventAction.ObjectUpdateWithComment:
						createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_CREATED, _currentUser.UserName,
										"",
										string.Format(ControllerStrings.ObjectEventDetailsComment, library.Name, library.Version, CurrentComment,
													  library.Id));
						break;
                    case EventAction.OBJECT_CREATED:
					case EventAction.USER_IMPORT:
						createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_CREATED, _currentUser.UserName, "",
													string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
						break;
                    case EventAction.OBJECT_UPDATED:
                    case EventAction.USER_UPDATE:
				        createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_UPDATED, _currentUser.UserName,
						                            "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
				        break;
					case EventAction.OBJECT_REVERT:
						// A revert picks the detail format by whether a comment was given; both
						// cite the archived version being restored.
						if (string.IsNullOrEmpty(CurrentComment))
						{
							createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_REVERT, _currentUser.UserName,
												   "", string.Format(ControllerStrings.ObjectRevertEventDetails, library.Name, library.Version, library.Id, oldVersion));
						}
						else
						{
							createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_REVERT, _currentUser.UserName,
												   "", string.Format(ControllerStrings.ObjectRevertEventDetailsComment, library.Name, library.Version, CurrentComment, library.Id, oldVersion));
						}
						break;
					case EventAction.OBJECT_IMPORTED:
						createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_IMPORTED, _currentUser.UserName,
												"", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
						break;
					default:
						createEvent = new DbEvents(EventType.ComplianceEvent, EventAction.ObjectUpdate, _currentUser.UserName,
								"", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
						break;
				}
				result = _eventController.Add(createEvent);

				// As in Update, result keeps only the outcome of the final event Add before the
				// row is stored.
				foreach (var sampleAction in sampleActions)
				{
					result = _eventController.Add(sampleAction);
				}

				if (result)
				{
				    // Archive runs on the new row before it is added, using the create event's id.
				    var dbLib = library.ToDbLibrary();
					dbLib.EventId = createEvent.EventId;
					Archive(dbLib);
					result = _libraryQuery.Add(dbLib);
					_dbManager.Flush();
				}
			    CurrentComment = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Event is logged only after the query reports the delete succeeded; the returned value
		/// then reflects whether the event was added.
		/// </summary>
		public bool Delete(Library library)
		{
			var success = _libraryQuery.Delete(library.Id);
			if (success)
			{
				var evt = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_Deleted, _currentUser.UserName,
									 "", string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
				success = _eventController.Add(evt);
				_dbManager.Flush();
			}

			return success;
		}

		/// <summary>
		/// Group ids act as ranks where lower is stronger: any non-negative group may sign level
		/// one, and only groups 0 and 1 may sign level two. GroupId 2 gives true here and false for
		/// level two; a null user gives false everywhere.
		/// </summary>
		public bool CanSignLevelOne()
		{
			return (_currentUser != null) && (_currentUser.GroupId >= 0);
		}

		public bool CanSignLevelTwo()
		{
			return ((CanSignLevelOne()) && (_currentUser.GroupId < 2));
		}

		public bool CanWithdrawSignatures()
		{
			return CanSignLevelTwo();
		}

		/// <summary>
		/// Same rule as CanSignLevelTwo: a user in group 0 or 1.
		/// </summary>
		public bool CanDelete()
		{
			return (CanSignLevelOne() && (_currentUser.GroupId < 2));
		}

		/// <summary>
		/// Audit event attributed to the current user; returns the event controller's Add result.
		/// </summary>
		public bool AddEvent(EventType eventType, EventAction eventAction, string deviceSerialNum, string details)
		{
			var evt = new DbEvents(eventType, eventAction, _currentUser.UserName, deviceSerialNum, details);
			return _eventController.Add(evt);
		}

		/// <summary>
		/// One library goes through ExportLibrary and its own dialog; several use a single save
		/// dialog whose chosen folder and extension apply to all files. Cancelling returns true,
		/// and an exception is logged and gives false.
		/// </summary>
		public bool Export(List<LibraryAdapter> libraries, bool compliance)
		{
			var result = false;

			try
			{
				if (libraries.Count == 1) result = ExportLibrary(libraries.First().Library, compliance);

				else
				{
					// Compliance mode offers only the protected .lrmp format; otherwise .json is
					// also offered.
					var sfd = new SaveFileDialog { Filter = compliance ? "Protected Library (.lrmp)|*.lrmp" : "Protected Library (.lrmp)|*.lrmp|Library (.json)|*.json", Title = DataTypesStrings.Export, InitialDirectory = Path.GetDirectoryName(RecordHandler.LastSaveFilePath),
                        FileName = string.Format("{0}({1})_Library_{2}", libraries[0].Library.Name, libraries[0].Library.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")), OverwritePrompt = true };

					var dialogResult = sfd.ShowDialog();
					if (dialogResult != null && (bool) dialogResult)
					{
                        var rErr = new ERR(false);
						// Remembers the chosen path so the next dialog opens in the same folder.
						RecordHandler.LastSaveFilePath = sfd.FileName;
						result = true;

						foreach (var library in libraries)
						{
							// Signatures are read fresh from the database into the library object
							// before writing, so the exported file carries its current level one
							// and level two signatures.
							var dbLib = _libraryQuery.Get(library.Library.Id);
							library.Library.LevelOneSignatures = dbLib.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
							library.Library.LevelTwoSignatures = dbLib.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();
						    // Each library gets its own file beside the chosen one, named
						    // name(version)_Library_timestamp plus the chosen extension; the
						    // chosen file name itself is used only for folder and extension.
						    rErr = _rh.Export(library.Library,
						                      Path.Combine(Path.GetDirectoryName(sfd.FileName),
						                                    string.Format("{0}({1})_Library_{2}{3}", library.Library.Name,
						                                                  library.Library.Version,
						                                                  DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss"),
						                                                  Path.GetExtension(sfd.FileName))));
						    if (rErr != null)
						    {
						        var evt = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_EXPORTED, _currentUser.UserName,
						                               string.Empty,
						                               string.Format(ControllerStrings.ObjectEventDetails, library.Library.Name,
						                                             library.Library.Version, library.Library.Id));
						        // result stays true only while every event is added and no export
						        // returned an error; one failure makes the whole call return
						        // false.
						        result &= (_eventController.Add(evt) && !rErr.IsAnError);
						    }
						}
					}
					else result = true;
				}
			}
			catch (Exception ex)
			{
				SystemLogger.Exception(_logger, "Error exporting Library", ex);
			}
			return result;
		}

		/// <summary>
		/// Refreshes signatures from the database, then lets the record handler show the save
		/// dialog and write the file. Null from the handler means the dialog was cancelled and
		/// counts as success; false leaves result false and logs no event.
		/// </summary>
		public bool ExportLibrary(Library library, bool compliance)
		{
			var result = false;

			try
			{
				var dbLib = _libraryQuery.Get(library.Id);
				library.LevelOneSignatures = dbLib.LevelOneSignatures.Select(x => x.ToBaseSignature()).ToList();
				library.LevelTwoSignatures = dbLib.LevelTwoSignatures.Select(x => x.ToBaseSignature()).ToList();

				var exportResult = _rh.Export(library, compliance, string.Format("{0}({1})_Library_{2}", library.Name, library.Version, DateTime.Now.ToString("MM-dd-yyyy_hh-mm-ss")), compliance ? "Protected Library (.lrmp)|*.lrmp" : "Protected Library (.lrmp)|*.lrmp|Library (.json)|*.json");

				if (!exportResult.HasValue)
				{
					result = true;
				}
				else if (exportResult.Value)
				{
					var evt = new DbEvents(EventType.ComplianceEvent, EventAction.OBJECT_EXPORTED, _currentUser.UserName,
										string.Empty, string.Format(ControllerStrings.ObjectEventDetails, library.Name, library.Version, library.Id));
					result = _eventController.Add(evt);
				}
			}
			catch (Exception ex)
			{
				SystemLogger.Exception(_logger, "Error exporting a Library", ex);
			}
			return result;
		}

		/// <summary>
		/// Reads libraries from a user-chosen file without storing them; InsertLibraries does that.
		/// Null means cancelled: an empty list is returned with no error.
		/// </summary>
		public Tuple<List<Library>, ERR> Import(bool compliance)
		{
			var libraries = new List<Library>();
			var rErr = new ERR(false);
			try
			{
			    // Compliance mode accepts only .lrmp; otherwise .lrmp, .json and .lrm files are
			    // accepted.
			    var importResult = _rh.ImportList<Library>(compliance, compliance ? "Protected Library (.lrmp)|*.lrmp" : "Library (.lrmp;.json;.lrm)|*.lrmp;*.json;*.lrm");
                if (!importResult.Item2.HasValue)
				{
					rErr.IsAnError = false;
				}
				else
				{
					if (importResult.Item2.HasValue && importResult.Item2.Value)
					{
						libraries = importResult.Item1;
					}
					else
					{
						// A false result is reported as a wrong file, and the list stays empty.
						rErr.IsAnError = true;
						rErr.ErrorMessage = ControllerStrings.IMPORT_ERROR_INCORRECTFILE;
					}
				}
			}
			catch (Exception ex)
			{
				// After an exception the result is an empty list with IsAnError still false, so
				// the caller cannot tell it apart from a cancel.
				SystemLogger.Exception(_logger, "Error importing a Library", ex);
			}
			return new Tuple<List<Library>, ERR>(libraries, rErr);
		}

		/// <summary>
		/// Stores each imported library unless its id is already live or the archive holds the same
		/// or a later version. Errors mark the shared ERR; when several libraries conflict, each
		/// one overwrites ErrorMessage, so only the last message remains.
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
							results.Item2.ErrorMessage = string.Format(ControllerStrings.IMPORT_LIBRARYEXISTS, library.Name);
						}
						else if (LibraryInArchive(library.Id, library.Version))
						{
							results.Item2.IsAnError = true;
							results.Item2.ErrorMessage = string.Format(ControllerStrings.ImportLibInArchive, library.Name, library.Version);
						}
						else
						{
							// Signatures are copied and cleared before Create, so the created row
							// starts without them; each is then stored as its own row through the
							// signature query and added to the live row, keeping its original id,
							// time, hash and key.
							var levelOneSignatures = new List<BaseSignature>(library.LevelOneSignatures);
							var levelTwoSignatures = new List<BaseSignature>(library.LevelTwoSignatures);
							library.LevelOneSignatures.Clear();
							library.LevelTwoSignatures.Clear();

							var created = Create(library, EventAction.OBJECT_IMPORTED);
							// OR-assignment keeps an earlier error set; a later success never
							// clears it.
							results.Item2.IsAnError |= !created;
							if (created)
							{
								var dbLib = _libraryQuery.Get(library.Id);

								foreach (var signature in levelOneSignatures)
								{
									var sig = new DbLibraryLevelOneSignature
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

									if (_libSignatureQuery.AddLevelOne(sig))
									{
										dbLib.LevelOneSignatures.Add(sig);
									}
								}

								foreach (var signature in levelTwoSignatures)
								{
									var sig = new DbLibraryLevelTwoSignature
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

									if (_libSignatureQuery.AddLevelTwo(sig))
									{
										dbLib.LevelTwoSignatures.Add(sig);
									}
								}

								dbLib.ResultTable = library.Samples.Count.ToString();
								// Saves the row with its re-attached signatures and sample count;
								// a failed save also marks the import as an error.
								results.Item2.IsAnError |= !_libraryQuery.SaveFlush(dbLib);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				SystemLogger.Exception(_logger, "Error importing a Library", ex);
			}
			return results;
		}

		public bool LibraryExists(Guid libraryGuid)
		{
			return _libraryQuery.Exists(libraryGuid);
		}

		/// <summary>
		/// True when any archived copy of this id has a version at or above the given one; with
		/// archived versions 1 to 3, version 3 gives true and version 4 gives false.
		/// </summary>
		public bool LibraryInArchive(Guid libGuid, int libVersion)
		{
			var archivedLibraries = _libraryQuery.GetAllArchivedById(libGuid);
			return archivedLibraries.Where(archiveLib => archiveLib.Version >= libVersion).Any();
		}

		/// <summary>
		/// User id is derived from the user name, and the password is passed only as a hash; on
		/// success the library is reloaded and signed, otherwise the validator's message is shown.
		/// The result of SignLibrary is not reported to the caller.
		/// </summary>
		public void ApplySignature(String UserName, String Reason, String Comment, Guid libGuid, SecureString password, int level, MessageWindows messageWindows)
		{
	
	            Guid userGuid = Sha1Key.GuidFromString(UserName);
	            var ret = SignaturesController.ValidateUserForSigningLibrary(UserName, libGuid, Sha1Key.GetHash(password), level);

	            if (ret.Successful)
	            {	            	
	                var lib = Load(libGuid);
	                var user = ComplianceController.Singleton().UsersController.GetUser(userGuid);
	                SignLibrary(lib, level, Reason, Comment, user);
	            }
	            else
	            {
	                messageWindows.CymenexMessageOkay(WpfDialogStrings.Info, ret.Message, "");	               
	            }		
		}

		/// <summary>
		/// Credentials are checked by user id and password hash; a null user means they were
		/// rejected, and a failed withdrawal shows its own message.
		/// </summary>
		public void WithdrawSignatures(string UserName, string Reason, string Comment, Guid libGuid, SecureString password, MessageWindows messageWindows)
		{

		        
	            Guid userGuid = Sha1Key.GuidFromString(UserName);
	            var user = SignaturesController.ValidateUserToWithdrawSignatures(userGuid, Sha1Key.GetHash(password));

	            if (user!=null)
	            {
	                if(!WithdrawAllSignatures(libGuid, user, Reason, Comment))
	                {
	                	messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.WithdrawFailed, "");
	                }

	            }
	            else
	            {
	                messageWindows.CymenexMessageOkay(ComplianceWpfStrings.Info, ComplianceWpfStrings.InvalidCredentials,"");
	            }	
		}

		/// <summary>
		/// Signs a SHA-1 hash of the library's JSON serialization with the user's RSA parameters;
		/// any change to the library alters the JSON and so the hash. A level other than 1 or 2
		/// signs nothing and returns false.
		/// </summary>
		public bool SignLibrary(LibraryAdapter lib, int level, String reason, String comment, DbUser user)
		{
			var result = false;

            switch (level)
            {
                case 1:
                    {
                        var signedHashValue = Rsa.SignData(Sha1Key.ComputeHash(JsonTools.Serialize(lib.Library)), user.RsaXmlParameters);
                        result = SignLevelOne(lib, reason, comment, user, signedHashValue);
                    }
                    break;
                case 2:
                    {
                        var signedHashValue = Rsa.SignData(Sha1Key.ComputeHash(JsonTools.Serialize(lib.Library)), user.RsaXmlParameters);
                        result = SignLevelTwo(lib, reason, comment, user, signedHashValue);
                    }
                    break;
            }
			return result;
		}

		private bool SignLevelOne(LibraryAdapter lib, string reason, string comment, DbUser user, byte[] signedHashValue)
		{
			var result = false;
			//create signature
			var evt = new DbEvents(EventType.ComplianceEvent, EventAction.LIBRARY_SIG_LEVEL_ONE, user.UserName, string.Empty,
									string.Format(ControllerStrings.ObjectSigned, lib.Library.Name, reason , comment, lib.Library.Version, lib.Library.Id));

			// Stores only the public part of the user's RSA key with the signature, alongside the
			// event id and signed hash.
			var sig = new DbLibraryLevelOneSignature(evt.EventId, user.UserId, user.UserName, reason, comment, signedHashValue, Rsa.GetPublicProperties(user.RsaXmlParameters));
			var dbLib = _libraryQuery.Get(lib.Library.Id);

			// Row is changed and saved only when both the event and the signature row were added;
			// because of short-circuiting, a failed event add skips the signature add.
			if (_eventController.Add(evt) && _libSignatureQuery.AddLevelOne(sig))
			{
				dbLib.LevelOneSignatures.Add(sig);
				result = _libraryQuery.SaveFlush(dbLib);
				_dbManager.Flush();
			}

			return result;
		}

		/// <summary>
		/// Same steps as SignLevelOne, with level two event, signature type and collections.
		/// </summary>
		private bool SignLevelTwo(LibraryAdapter lib, string reason, string comment, DbUser user, byte[] signedHashValue)
		{
			var result = false;
			//create signature
			var evt = new DbEvents(EventType.ComplianceEvent, EventAction.LIBRARY_SIG_LEVEL_TWO, user.UserName, string.Empty, 
									string.Format(ControllerStrings.ObjectSigned, lib.Library.Name, reason, comment, lib.Library.Version, lib.Library.Id));
			
			var sig = new DbLibraryLevelTwoSignature(evt.EventId, user.UserId, user.UserName, reason, comment, signedHashValue, Rsa.GetPublicProperties(user.RsaXmlParameters));

			var dbLib = _libraryQuery.Get(lib.Library.Id);

			if (_eventController.Add(evt) && _libSignatureQuery.AddLevelTwo(sig))
			{
				dbLib.LevelTwoSignatures.Add(sig);
				result = _libraryQuery.SaveFlush(dbLib);
				_dbManager.Flush();
			}
			return result;
		}

		/// <summary>
		/// Removes every signature at both levels, logging one withdrawal event per signature with
		/// its level, time, signer, reason and comment. Returns true when there are none; otherwise
		/// false if any save or signature removal failed.
		/// </summary>
		public bool WithdrawAllSignatures(Guid libGuid, DbUser user, string reason, string comment)
		{
		    var result = true;
			var dbLib = _libraryQuery.Get(libGuid);
			// Loops run over copies, since the live collections are changed inside the loops.
			var levelOneList = new List<DbLibraryLevelOneSignature>(dbLib.LevelOneSignatures);
			var levelTwoList = new List<DbLibraryLevelTwoSignature>(dbLib.LevelTwoSignatures);

			foreach (var sig in levelOneList)
			{
				// A signature is skipped when it cannot be removed from the collection or its
				// event is not added; a skipped one leaves result unchanged.
				if (!dbLib.LevelOneSignatures.Remove(sig)) continue;
				if (!_eventController.Add(new DbEvents(EventType.ComplianceEvent, EventAction.LIBRARY_SIG_WITHDRAW, user.UserName, string.Empty,
				                                       string.Format(ControllerStrings.ObjectSigWithdraw, dbLib.Name, reason,
				                                                     comment, sig.Level, new GlobalDateTime(sig.Created),
				                                                     sig.UserName, sig.Reason,
				                                                     sig.Comment)))) continue;

				result &= _libraryQuery.SaveFlush(dbLib);
				result &= _libSignatureQuery.RemoveLevelOne(sig);
			}
			foreach (var sig in levelTwoList)
			{
				if (!dbLib.LevelTwoSignatures.Remove(sig)) continue;
				if (!_eventController.Add(new DbEvents(EventType.ComplianceEvent, EventAction.LIBRARY_SIG_WITHDRAW, user.UserName, string.Empty,
				                                       string.Format(ControllerStrings.ObjectSigWithdraw, dbLib.Name, reason,
				                                                     comment, sig.Level, new GlobalDateTime(sig.Created),
				                                                     sig.UserName, sig.Reason,
				                                                     sig.Comment)))) continue;

				result &= _libraryQuery.SaveFlush(dbLib);
				result &= _libSignatureQuery.RemoveLevelTwo(sig);
			}
			return result;
		}

		/// <summary>
		/// Level one signatures come first in the returned list, then level two.
		/// </summary>
		public List<DbBaseSignature> GetAllSignatures(Guid libGuid)
		{
			var dbLib = _libraryQuery.Get(libGuid);
			var signatures = new List<DbBaseSignature>(dbLib.LevelOneSignatures);
			signatures.AddRange(new List<DbBaseSignature>(dbLib.LevelTwoSignatures));

			return signatures;
		}

		/// <summary>
		/// Archived libraries of all ids, sorted by name.
		/// </summary>
		public List<DbArchiveLibrary> GetAllArchived()
		{
			return _libraryQuery.GetAllArchived().OrderBy(x => x.Name).ToList();
		}

		/// <summary>
		/// Sorts archived rows of this id by version and takes the last; throws when there are
		/// none.
		/// </summary>
		public int GetHighestVersion(Guid libraryGuid)
		{
			return _libraryQuery.GetAllArchivedById(libraryGuid).OrderBy(x => x.Version).Last().Version;
		}

		/// <summary>
		/// Restores an archived copy as a new version. A live library with any signature blocks the
		/// revert and returns false; otherwise the live row is deleted and the copy created as its
		/// version plus one, so live version 5 gives a restored version 6 citing the archived
		/// version.
		/// </summary>
		public bool Revert(DbArchiveLibrary archiveDbLib)
		{
			var result = true;
			var library = JsonTools.Deserialize<Library>(archiveDbLib.Json);
			var dbLib = _libraryQuery.Get(library.Id);

			if (dbLib != null)
			{
				if (!dbLib.LevelOneSignatures.Any() && !dbLib.LevelTwoSignatures.Any())
				{
					library.Version = dbLib.Version + 1;
					// Short-circuiting skips Create when the delete fails.
					result = _libraryQuery.Delete(library.Id)
						&& Create(library, EventAction.OBJECT_REVERT, archiveDbLib.Version);
				}
				else
				{
					result = false;
				}
			}
			else
			{
				// With no live row, the version is one past the highest archived version; result
				// stays true here and does not reflect the Create call.
				library.Version = GetHighestVersion(library.Id) + 1;
				Create(library, EventAction.OBJECT_REVERT, archiveDbLib.Version);
			}
		    CurrentComment = string.Empty;
			return result;
		}
	}
}
