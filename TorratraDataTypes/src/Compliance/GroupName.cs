namespace Torratra.DataTypes
{
    /// <summary>
    /// User group limits compared with a user's GroupId, where a lower id has more rights:
    /// any id from User up may sign level one, only ids below Approver may sign level two.
    /// </summary>
    public enum GroupName
    {
        User = 0,
        Approver = 2
    }
}
