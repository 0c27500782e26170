using System;

namespace Torratra.DataTypes.VirtualObjects
{
    /// <summary>
    /// Archive row: one saved version of a sample, with the event that saved it and the save
    /// comment.
    /// </summary>
    public class DbArchiveSample
    {
        public Guid SampleId { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// The object of this version as JSON.
        /// </summary>
        public string Json { get; set; }

        public Guid EventId { get; set; }

        public string Comment { get; set; }
    }
}
