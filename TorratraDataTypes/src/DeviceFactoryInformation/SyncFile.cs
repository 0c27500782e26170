using System.Collections.Generic;

namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// An instrument's listing of one kind of content.
    /// </summary>
    public class SyncFile
    {
        public SyncCommandType FileType { get; set; }

        public List<SyncName> SyncNames { get; set; }
    }
}
