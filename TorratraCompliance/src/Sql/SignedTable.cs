using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// The current rows of one kind of object (one row per id), each with its level one and level
    /// two signatures, which are rows of their own tables linked to it by ParentId.
    /// </summary>
    internal class SignedTable<TRow, TOne, TTwo> where TRow : class where TOne : class where TTwo : class
    {
        private readonly string _key;
        private readonly PropertyInfo _levelOneList = typeof(TRow).GetProperty("LevelOneSignatures");
        private readonly PropertyInfo _levelTwoList = typeof(TRow).GetProperty("LevelTwoSignatures");

        public SignedTable(DatabaseManager db, string name, string key)
        {
            _key = key;
            Rows = new Table<TRow>(db, name, key);
            LevelOne = new Table<TOne>(db, typeof(TOne).Name, "SignatureId", "ParentId");
            LevelTwo = new Table<TTwo>(db, typeof(TTwo).Name, "SignatureId", "ParentId");
        }

        public Table<TRow> Rows { get; }

        public Table<TOne> LevelOne { get; }

        public Table<TTwo> LevelTwo { get; }

        /// <summary>
        /// The rows that meet the condition, with their signatures.
        /// </summary>
        public List<TRow> Select(string where, params object[] values)
        {
            var rows = Rows.Select(where, values);
            foreach (var row in rows)
            {
                var id = Rows.KeyOf(row);
                _levelOneList.SetValue(row, LevelOne.Select("ParentId = @p0", id));
                _levelTwoList.SetValue(row, LevelTwo.Select("ParentId = @p0", id));
            }
            return rows;
        }

        /// <summary>
        /// The row with that id, with its signatures, or null.
        /// </summary>
        public TRow Get(object id)
        {
            return Select(_key + " = @p0", id).FirstOrDefault();
        }

        /// <summary>
        /// Writes the row, replacing the one with its id, and links to it exactly the signatures
        /// of its lists.
        /// </summary>
        public bool Save(TRow row)
        {
            var id = Rows.KeyOf(row);
            return Rows.Insert(row)
                && LevelOne.Link(id, (IEnumerable<TOne>)_levelOneList.GetValue(row))
                && LevelTwo.Link(id, (IEnumerable<TTwo>)_levelTwoList.GetValue(row));
        }

        /// <summary>
        /// Deletes the row with that id; its signatures lose their link. False when no row was
        /// deleted.
        /// </summary>
        public bool Delete(object id)
        {
            return Rows.Execute($"DELETE FROM {Rows.Name} WHERE {_key} = @p0", id) > 0
                & LevelOne.Link(id, new TOne[0])
                & LevelTwo.Link(id, new TTwo[0]);
        }
    }
}
