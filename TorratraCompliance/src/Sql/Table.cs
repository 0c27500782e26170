using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// One table holding rows of type T: a column for each public read-write property of a plain
    /// type (Guid, string, number, bool, enum, TimeSpan, byte[]); list properties are left out.
    /// A table with a key keeps one row per key; a table with a parent column links its rows to
    /// a parent row. Every statement runs on its own connection and is committed when it returns.
    /// </summary>
    internal class Table<T> where T : class
    {
        private readonly DatabaseManager _db;
        private readonly string _name;
        private readonly string _parentColumn;
        private readonly PropertyInfo _key;
        private readonly PropertyInfo[] _columns;

        public Table(DatabaseManager db, string name, string key = null, string parentColumn = null)
        {
            _db = db;
            _name = name;
            _parentColumn = parentColumn;
            _columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0 && ColumnType(p.PropertyType) != null)
                .ToArray();
            _key = key == null ? null : _columns.Single(p => p.Name == key);
            db.Register(CreateSql());
        }

        /// <summary>
        /// Name of the table.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// The key value of a row.
        /// </summary>
        public object KeyOf(T row)
        {
            return _key.GetValue(row);
        }

        /// <summary>
        /// Rows that meet the condition, which names its values @p0, @p1, ...
        /// </summary>
        public List<T> Select(string where, params object[] values)
        {
            return _db.Run(connection =>
            {
                var rows = new List<T>();
                using (var command = Command(connection, $"SELECT {string.Join(", ", _columns.Select(c => c.Name))} FROM {_name} WHERE {where} ORDER BY rowid", values))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = (T)Activator.CreateInstance(typeof(T), true);
                        for (int i = 0; i < _columns.Length; i++)
                        {
                            _columns[i].SetValue(row, FromDb(reader.GetValue(i), _columns[i].PropertyType));
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            }, new List<T>());
        }

        /// <summary>
        /// Writes the row; in a keyed table it replaces the row of the same key.
        /// </summary>
        public bool Insert(T row, object parentId = null)
        {
            var names = _columns.Select(c => c.Name).ToList();
            var values = _columns.Select(c => c.GetValue(row)).ToList();
            if (_parentColumn != null)
            {
                names.Add(_parentColumn);
                values.Add(parentId);
            }
            var sql = $"INSERT OR REPLACE INTO {_name} ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select((n, i) => "@p" + i))})";
            return Execute(sql, values.ToArray()) == 1;
        }

        /// <summary>
        /// Deletes the rows that meet the condition; true when the statement ran.
        /// </summary>
        public bool Delete(string where, params object[] values)
        {
            return Execute($"DELETE FROM {_name} WHERE {where}", values) >= 0;
        }

        /// <summary>
        /// Deletes the row with the key of the given row; false when there was none.
        /// </summary>
        public bool DeleteRow(T row)
        {
            return Execute($"DELETE FROM {_name} WHERE {_key.Name} = @p0", KeyOf(row)) == 1;
        }

        /// <summary>
        /// Makes exactly the given rows the children of the parent: rows linked to it before and
        /// not given lose the link.
        /// </summary>
        public bool Link(object parentId, IEnumerable<T> children)
        {
            bool result = Execute($"UPDATE {_name} SET {_parentColumn} = NULL WHERE {_parentColumn} = @p0", parentId) >= 0;
            foreach (var child in children)
            {
                result &= Execute($"UPDATE {_name} SET {_parentColumn} = @p0 WHERE {_key.Name} = @p1", parentId, KeyOf(child)) == 1;
            }
            return result;
        }

        /// <summary>
        /// Runs a statement on this table's rows; returns the rows changed, or -1 on failure.
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            return _db.Run(connection =>
            {
                using (var command = Command(connection, sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            }, -1);
        }

        private string CreateSql()
        {
            var columns = _columns.Select(c => $"{c.Name} {ColumnType(c.PropertyType)}{(c == _key ? " PRIMARY KEY" : "")}").ToList();
            if (_parentColumn != null)
            {
                columns.Add(_parentColumn + " TEXT");
            }
            return $"CREATE TABLE IF NOT EXISTS {_name} ({string.Join(", ", columns)})";
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, ToDb(values[i]));
            }
            return command;
        }

        private static string ColumnType(Type type)
        {
            if (type == typeof(string) || type == typeof(Guid))
            {
                return "TEXT";
            }
            if (type == typeof(byte[]))
            {
                return "BLOB";
            }
            if (type == typeof(float) || type == typeof(double))
            {
                return "REAL";
            }
            if (type.IsEnum || type == typeof(int) || type == typeof(long) || type == typeof(bool) || type == typeof(TimeSpan))
            {
                return "INTEGER";
            }
            return null;
        }

        private static object ToDb(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case Guid guid:
                    return guid.ToString();
                case TimeSpan span:
                    return span.Ticks;
                case bool flag:
                    return flag ? 1L : 0L;
                case Enum _:
                    return Convert.ToInt64(value);
                default:
                    return value;
            }
        }

        private static object FromDb(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse((string)value);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.FromTicks((long)value);
            }
            if (type == typeof(bool))
            {
                return (long)value != 0;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (long)value);
            }
            return Convert.ChangeType(value, type);
        }
    }
}
