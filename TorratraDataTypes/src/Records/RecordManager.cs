/*
 * Keeps one shared RecordManager that passes spectrum records to the ISpectrumRecord stores
 * registered through Add, in registration order. A save goes to every store, a load by path and
 * name reads the first store, and a load by Guid reads the second.
 */
using System;
using System.Collections.Generic;

namespace Torratra.DataTypes.Records
{
    public class RecordManager
    {

        private static RecordManager _recordManager;
        private List<ISpectrumRecord> _spectrumRecords;

        public static RecordManager Singleton()
        {
            if (_recordManager == null)
            {
                _recordManager = new RecordManager();
            }

            return _recordManager;
        }

        readonly string _logger = "Torratra.Compliance.Sql.UsersQuery";

        private RecordManager()
        {
            _spectrumRecords = new List<ISpectrumRecord>();
        }

        public void Add(ISpectrumRecord spectrumRecord)
        {
            _spectrumRecords.Add(spectrumRecord);
        }

        public bool SpectrumSave(string path, string name, string data)
        {
            bool result = true;

            // &= runs every Save even after one fails; the result is true only if each returns
            // true, and true with no stores.
            _spectrumRecords.ForEach(n => result &= n.Save(path, name, data));

            return result;
        }

        public string SpectrumLoad(string path, string name)
        {
            // Throws ArgumentOutOfRangeException when no store has been added.
            return _spectrumRecords[0].Load(path, name);
        }

        public string SpectrumLoad(Guid eventId)
        {
            string result = string.Empty;
            // With fewer than two stores, returns an empty string without reading.
            if (_spectrumRecords.Count >= 2)
            {
                result = _spectrumRecords[1].Load(eventId);
            }

            return result;
        }
        
    }
}
