namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// One entry of an instrument's content listing.
    /// </summary>
    public class SyncName
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Version as a number; 0 when it is not one.
        /// </summary>
        public int VersionAsInt
        {
            get
            {
                int version;
                return int.TryParse(Version, out version) ? version : 0;
            }
        }
    }
}
