using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Torratra.Common;
using Torratra.DataTypes.Signatures;

namespace Torratra.DataTypes.Library
{
    /// <summary>
    /// A versioned set of reference spectra; as a training set it also carries the p-value model
    /// built from its samples.
    /// </summary>
    [Serializable]
    public class Library
    {
        private const string _logger = "Torratra.DataTypes.Library.Library";

        public Library()
        {
            Id = Guid.NewGuid();
            Name = string.Empty;
            Version = 1;
            Samples = new List<LibrarySample>();
            LevelOneSignatures = new List<BaseSignature>();
            LevelTwoSignatures = new List<BaseSignature>();
        }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        public List<LibrarySample> Samples { get; set; }

        /// <summary>
        /// The training set's p-value model as JSON; empty for a plain library.
        /// </summary>
        public string TrainingSetModel { get; set; }

        /// <summary>
        /// The sample name a training set verifies: the name of its first sample.
        /// </summary>
        [XmlIgnore]
        public string TrainingSetSampleName
        {
            get { return Samples?.FirstOrDefault()?.Name ?? string.Empty; }
        }

        public List<BaseSignature> LevelOneSignatures { get; set; }

        public List<BaseSignature> LevelTwoSignatures { get; set; }

        /// <summary>
        /// The library as the XML file the instrument loads; null when it cannot be written.
        /// </summary>
        public byte[] BuildInstrument()
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    new XmlSerializer(typeof(Library)).Serialize(stream, this);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                SystemLogger.Exception(_logger, "BuildInstrument", ex);
                return null;
            }
        }
    }
}
