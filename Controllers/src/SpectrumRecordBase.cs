using System;
using Torratra.Common;
using Torratra.DataTypes.Sample;

namespace Controllers
{
    /// <summary>
    /// Base of the sample store: saving and loading a sample, and the JSON its database row holds.
    /// </summary>
    public abstract class SpectrumRecordBase
    {
        /// <summary>
        /// Saves the sample as its next version: new, imported or reverted to an older version.
        /// </summary>
        public abstract bool Save(Sample sample, bool isImport = false, bool isRevert = false, int oldVersion = 0);

        /// <summary>
        /// Loads the current version of a sample.
        /// </summary>
        public abstract SampleAdapter Load(Guid sampleId);

        /// <summary>
        /// The object as the JSON a database row holds.
        /// </summary>
        protected string AsText(object item)
        {
            return JsonTools.Serialize(item);
        }
    }
}
