using System;
using System.Collections.Generic;
using System.Linq;

namespace Torratra.DataTypes.Library
{
    /// <summary>
    /// A library or training set as listed and shown, with the ids of its signers.
    /// </summary>
    public class LibraryAdapter
    {
        public LibraryAdapter(Library library, List<Guid> levelOneSigners, List<Guid> levelTwoSigners)
        {
            Library = library;
            LevelOneSigners = levelOneSigners ?? new List<Guid>();
            LevelTwoSigners = levelTwoSigners ?? new List<Guid>();
        }

        public Library Library { get; }

        public List<Guid> LevelOneSigners { get; }

        public List<Guid> LevelTwoSigners { get; }

        public string Name
        {
            get { return Library.Name; }
        }

        public int Version
        {
            get { return Library.Version; }
        }

        /// <summary>
        /// The level-one signers' ids as text.
        /// </summary>
        public List<string> LevelOneIdStrings
        {
            get { return LevelOneSigners.Select(x => x.ToString()).ToList(); }
        }

        /// <summary>
        /// The level-two signers' ids as text.
        /// </summary>
        public List<string> LevelTwoIdStrings
        {
            get { return LevelTwoSigners.Select(x => x.ToString()).ToList(); }
        }
    }
}
