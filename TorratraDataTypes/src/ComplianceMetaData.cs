using System;

namespace Torratra.DataTypes
{
    /// <summary>
    /// When an object was created and last changed, and by whom; times are unix seconds.
    /// </summary>
    [Serializable]
    public class ComplianceMetaData
    {
        public long Created { get; set; }

        public long LastModified { get; set; }

        public User Author { get; set; }
    }
}
