using System;

namespace Torratra.DataTypes.DeviceFactoryInformation
{
    /// <summary>
    /// A training set's p-value model as sent to the instrument.
    /// </summary>
    public class TrainingSetPVModel
    {
        public string Name { get; set; }

        public Guid Id { get; set; }

        public int Version { get; set; }

        public string JsonModel { get; set; }

        public string TrainingSetSampleName { get; set; }
    }
}
