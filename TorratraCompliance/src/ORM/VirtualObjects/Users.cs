namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// The user groups that DbUser.GroupId holds; a lower value has more rights.
    /// </summary>
    public class Users
    {
        /// <summary>
        /// Group of a user account.
        /// </summary>
        public enum GroupValue
        {
            Admin = 0,
            LabManager = 1,
            User = 2
        }
    }
}
