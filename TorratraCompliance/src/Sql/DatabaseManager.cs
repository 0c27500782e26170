using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Torratra.Common;
using Torratra.Compliance.ORM.VirtualObjects;
using Torratra.Compliance.SQL;
using Torratra.DataTypes.VirtualObjects.Signatures;

namespace Torratra.Compliance.Sql
{
    /// <summary>
    /// The compliance database: one SQLite file at SqlStrings.DatabaseLocation() and
    /// SqlStrings.DatabaseFileName. The file and its tables are created on first use, and a new
    /// database gets the first administrator account and the default password policy. No
    /// connection stays open between calls, so backup and restore can copy the file.
    /// </summary>
    public class DatabaseManager
    {
        private const string _logger = "Torratra.Compliance.Sql.DatabaseManager";

        private readonly string _fileName;
        private readonly string _connectionString;
        private readonly List<string> _tables = new List<string>();

        /// <summary>
        /// Opens the database file in the common data folder.
        /// </summary>
        public DatabaseManager()
        {
            _fileName = Path.Combine(SqlStrings.DatabaseLocation(), SqlStrings.DatabaseFileName);
            _connectionString = new SqliteConnectionStringBuilder { DataSource = _fileName, Pooling = false }.ToString();
            UsersQuery = new UsersQuery(this);
            EventsQuery = new EventsQuery(this);
            var samples = new SignedTable<DbSample, DbSampleLevelOneSignature, DbSampleLevelTwoSignature>(this, "Samples", nameof(DbSample.SampleId));
            SampleQuery = new SampleQuery(this, samples);
            SampleSignatureQuery = new SampleSignatureQuery(samples.LevelOne, samples.LevelTwo);
            var libraries = new SignedTable<DbLibrary, DbLibraryLevelOneSignature, DbLibraryLevelTwoSignature>(this, "Libraries", nameof(DbLibrary.LibraryId));
            LibraryQuery = new LibraryQuery(this, libraries);
            LibSignatureQuery = new LibSignatureQuery(libraries.LevelOne, libraries.LevelTwo);
            var trainings = new SignedTable<DbTraining, DbTrainingLevelOneSignature, DbTrainingLevelTwoSignature>(this, "TrainingSets", nameof(DbTraining.TrainingId));
            TrainingQuery = new TrainingQuery(this, trainings);
            TrainingSignatureQuery = new TrainingSignatureQuery(trainings.LevelOne, trainings.LevelTwo);
            var ops = new SignedTable<DbOperatingProcedure, DbOpLevelOneSignature, DbOpLevelTwoSignature>(this, "OperatingProcedures", nameof(DbOperatingProcedure.OperatingProcedureId));
            OperatingProcedureQuery = new OperatingProcedureQuery(this, ops);
            OpSignatureQuery = new OpSignatureQuery(ops.LevelOne, ops.LevelTwo);
        }

        /// <summary>
        /// User accounts and the password policy.
        /// </summary>
        public UsersQuery UsersQuery { get; }

        /// <summary>
        /// The audit trail.
        /// </summary>
        public EventsQuery EventsQuery { get; }

        /// <summary>
        /// Samples and their archive.
        /// </summary>
        public SampleQuery SampleQuery { get; }

        /// <summary>
        /// Signatures of samples.
        /// </summary>
        public SampleSignatureQuery SampleSignatureQuery { get; }

        /// <summary>
        /// Libraries and their archive.
        /// </summary>
        public LibraryQuery LibraryQuery { get; }

        /// <summary>
        /// Signatures of libraries.
        /// </summary>
        public LibSignatureQuery LibSignatureQuery { get; }

        /// <summary>
        /// Training sets and their archive.
        /// </summary>
        public TrainingQuery TrainingQuery { get; }

        /// <summary>
        /// Signatures of training sets.
        /// </summary>
        public TrainingSignatureQuery TrainingSignatureQuery { get; }

        /// <summary>
        /// Operating procedures and their archive.
        /// </summary>
        public OperatingProcedureQuery OperatingProcedureQuery { get; }

        /// <summary>
        /// Signatures of operating procedures.
        /// </summary>
        public OpSignatureQuery OpSignatureQuery { get; }

        /// <summary>
        /// Every query commits its own writes when it returns, so nothing is left here to commit.
        /// </summary>
        public void Flush()
        {
        }

        internal void Register(string createTableSql)
        {
            _tables.Add(createTableSql);
        }

        /// <summary>
        /// Runs the work on a new open connection; on an error it logs and returns failed.
        /// </summary>
        internal TResult Run<TResult>(Func<SqliteConnection, TResult> work, TResult failed)
        {
            try
            {
                if (!File.Exists(_fileName))
                {
                    Create();
                }
                using (var connection = new SqliteConnection(_connectionString))
                {
                    connection.Open();
                    return work(connection);
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "Database statement failed", ex);
                return failed;
            }
        }

        private void Create()
        {
            using (var connection = new SqliteConnection(_connectionString))
            {
                connection.Open();
                foreach (var sql in _tables)
                {
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            UsersQuery.CreateFirstAccount();
        }
    }
}
