using System;

namespace Torratra.DataTypes.OperatingProcedures
{
    /// <summary>
    /// Reference to one version of a library.
    /// </summary>
    [Serializable]
    public class GuidVersion
    {
        public GuidVersion()
        {
        }

        public GuidVersion(Guid id, int version)
        {
            Id = id;
            Version = version;
        }

        /// <summary>
        /// From an instrument listing, where the id is given as text; the text must be a Guid.
        /// </summary>
        public GuidVersion(string id, int version, string name)
        {
            Id = new Guid(id);
            Version = version;
            Name = name;
        }

        public Guid Id { get; set; }

        public int Version { get; set; }

        public string Name { get; set; }
    }
}
