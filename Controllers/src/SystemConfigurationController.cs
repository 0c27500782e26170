using System;
using System.Timers;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.Sql;

namespace Controllers
{
    /// <summary>
    /// The password and session policy kept in the database, and the inactivity timer that logs
    /// an idle user out when the policy asks for it.
    /// </summary>
    public class SystemConfigurationController
    {
        private readonly UsersQuery _usersQuery;
        private LogOffTimer _logOffTimer;

        /// <summary>
        /// Reads and writes the policy of the database.
        /// </summary>
        public SystemConfigurationController(UsersQuery usersQuery)
        {
            _usersQuery = usersQuery;
        }

        /// <summary>
        /// The policy in force, read from the database.
        /// </summary>
        public PasswordConfiguration PasswordConfiguration
        {
            get { return _usersQuery.GetPasswordConfiguration(); }
        }

        /// <summary>
        /// Stores the policy; it holds from the next log in.
        /// </summary>
        public bool SetPasswordConfiguration(PasswordConfiguration passwordConfiguration)
        {
            return _usersQuery.SavePasswordConfiguration(passwordConfiguration);
        }

        /// <summary>
        /// Restarts the inactivity time; called on every activity of the user.
        /// </summary>
        public void ResetTimer()
        {
            _logOffTimer?.ResetTime();
        }

        /// <summary>
        /// Starts the inactivity timer when the policy enables the automatic log out.
        /// </summary>
        internal void StartTimer(ElapsedEventHandler timeUp)
        {
            StopTimer();
            var configuration = PasswordConfiguration;
            if (configuration != null && configuration.AutomaticLogoutEnabled)
            {
                _logOffTimer = new LogOffTimer(configuration.AutomaticLogoutTime);
                _logOffTimer.Timer.AutoReset = false;
                _logOffTimer.Timer.Elapsed += timeUp;
            }
        }

        /// <summary>
        /// Stops the inactivity timer.
        /// </summary>
        internal void StopTimer()
        {
            _logOffTimer?.Dispose();
            _logOffTimer = null;
        }
    }
}
