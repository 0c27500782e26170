namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// One row of the sync summary: what was done, to which item, and in which direction.
    /// </summary>
    public class SyncGridItem
    {
        public SyncGridItem(string action, string name, string direction)
        {
            Action = action;
            Name = name;
            Direction = direction;
        }

        public string Action { get; }

        public string Name { get; }

        public string Direction { get; }
    }
}
