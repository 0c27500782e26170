using System.Collections.Generic;

namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// The users and login rules sent to the instrument.
    /// </summary>
    public class SyncUserJson
    {
        public int MaxAttempt { get; set; }

        /// <summary>
        /// Automatic logout time in minutes.
        /// </summary>
        public int UserTimeOut { get; set; }

        public List<User> Users { get; set; }
    }
}
