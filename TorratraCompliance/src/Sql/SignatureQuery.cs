namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// The signature rows of one kind of object. A signature is added unlinked; saving its parent
    /// with the signature in its list links it.
    /// </summary>
    public abstract class SignatureQuery<TOne, TTwo> where TOne : class where TTwo : class
    {
        private readonly Table<TOne> _levelOne;
        private readonly Table<TTwo> _levelTwo;

        internal SignatureQuery(Table<TOne> levelOne, Table<TTwo> levelTwo)
        {
            _levelOne = levelOne;
            _levelTwo = levelTwo;
        }

        /// <summary>
        /// Adds a level one signature row.
        /// </summary>
        public bool AddLevelOne(TOne signature)
        {
            return _levelOne.Insert(signature);
        }

        /// <summary>
        /// Adds a level two signature row.
        /// </summary>
        public bool AddLevelTwo(TTwo signature)
        {
            return _levelTwo.Insert(signature);
        }

        /// <summary>
        /// Deletes a level one signature row.
        /// </summary>
        public bool RemoveLevelOne(TOne signature)
        {
            return _levelOne.DeleteRow(signature);
        }

        /// <summary>
        /// Deletes a level two signature row.
        /// </summary>
        public bool RemoveLevelTwo(TTwo signature)
        {
            return _levelTwo.DeleteRow(signature);
        }
    }
}
