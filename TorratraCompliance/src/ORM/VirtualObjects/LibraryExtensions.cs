using Torratra.Common;
using Torratra.DataTypes.Library;

namespace Torratra.Compliance.ORM.VirtualObjects
{
    /// <summary>
    /// New database rows made from a library or training set.
    /// </summary>
    public static class LibraryExtensions
    {
        /// <summary>
        /// A library row holding the library.
        /// </summary>
        public static DbLibrary ToDbLibrary(this Library library)
        {
            return new DbLibrary { LibraryId = library.Id, ResultTable = library.Samples.Count.ToString() }.SyncLibrary(library);
        }

        /// <summary>
        /// A training set row holding the library and its model.
        /// </summary>
        public static DbTraining ToDbTraining(this Library library)
        {
            return new DbTraining { TrainingId = library.Id, ModelJson = library.TrainingSetModel }.SyncLibrary(library);
        }
    }
}
