using System;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Sql;

namespace Controllers
{
    /// <summary>
    /// The one entry to the compliance database. It owns the DatabaseManager and creates the
    /// controllers that share it, and hands the logged-in user on to them.
    /// </summary>
    public class ComplianceController
    {
        private static ComplianceController _complianceController;

        private ComplianceController()
        {
            DatabaseManager = new DatabaseManager();
            EventController = new EventController(DatabaseManager.EventsQuery);
            SignaturesController = new SignaturesController(DatabaseManager);
            SystemConfigurationController = new SystemConfigurationController(DatabaseManager.UsersQuery);
            UsersController = new UsersController(this);
            OpController = new OpController(DatabaseManager, EventController, SignaturesController);
            SampleController = new SampleController(DatabaseManager.SampleQuery, DatabaseManager.SampleSignatureQuery, EventController, SignaturesController);
            CurrentUserChanged();
        }

        /// <summary>
        /// The compliance controller, created at the first call.
        /// </summary>
        public static ComplianceController Singleton()
        {
            if (_complianceController == null)
            {
                _complianceController = new ComplianceController();
            }
            return _complianceController;
        }

        /// <summary>
        /// Whether the compliance controller exists and reaches its database.
        /// </summary>
        public static bool SingletonValid()
        {
            return _complianceController != null && _complianceController.HasValidConnection;
        }

        /// <summary>
        /// The database all controllers work on.
        /// </summary>
        public DatabaseManager DatabaseManager { get; }

        /// <summary>
        /// The audit trail.
        /// </summary>
        public EventController EventController { get; }

        /// <summary>
        /// Credential and rights checks for signing.
        /// </summary>
        public SignaturesController SignaturesController { get; }

        /// <summary>
        /// The user session.
        /// </summary>
        public UsersController UsersController { get; }

        /// <summary>
        /// The password and session policy.
        /// </summary>
        public SystemConfigurationController SystemConfigurationController { get; }

        /// <summary>
        /// Operating procedures.
        /// </summary>
        public OpController OpController { get; }

        /// <summary>
        /// Samples.
        /// </summary>
        public SampleController SampleController { get; }

        /// <summary>
        /// Libraries, for the logged-in user.
        /// </summary>
        public LibraryController LibraryController { get; private set; }

        /// <summary>
        /// Training sets and their verification models, for the logged-in user.
        /// </summary>
        public TrainingSetsController TrainingSetsController { get; private set; }

        /// <summary>
        /// The logged-in user, or null.
        /// </summary>
        public DbUser CurrentUser
        {
            get { return UsersController.CurrentUser; }
        }

        /// <summary>
        /// Whether the database can be read.
        /// </summary>
        public bool HasValidConnection
        {
            get { return DatabaseManager.UsersQuery.GetPasswordConfiguration() != null; }
        }

        /// <summary>
        /// Every activity the source reports restarts the automatic log out time.
        /// </summary>
        public void ResetTimerListener(EventSource source)
        {
            source.Event += (sender, e) => SystemConfigurationController.ResetTimer();
        }

        /// <summary>
        /// Gives the controllers the user who now works with them.
        /// </summary>
        internal void CurrentUserChanged()
        {
            OpController.CurrentUser = CurrentUser;
            SampleController.CurrentUser = CurrentUser;
            // The screens listen to the refresh events, so the new controllers keep them.
            LibraryController = new LibraryController(DatabaseManager, EventController, CurrentUser, SignaturesController)
            {
                RefreshEvent = LibraryController?.RefreshEvent ?? new ThreadedEvent<EventArgs>()
            };
            TrainingSetsController = new TrainingSetsController(DatabaseManager, EventController, CurrentUser, SignaturesController)
            {
                RefreshEvent = TrainingSetsController?.RefreshEvent ?? new ThreadedEvent<EventArgs>()
            };
        }
    }
}
