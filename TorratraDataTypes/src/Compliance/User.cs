namespace Torratra.DataTypes
{
    /// <summary>
    /// A user as carried inside objects (author of a sample or procedure) and sent to the
    /// device; UserGuid is the text of the database user id.
    /// </summary>
    [System.Serializable]
    public class User
    {
        public string UserName { get; set; }

        public string FullName { get; set; }

        public string UserGuid { get; set; }

        public int GroupId { get; set; }
    }
}
