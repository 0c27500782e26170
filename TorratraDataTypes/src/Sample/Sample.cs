using System;
using System.Collections.Generic;
using System.Linq;
using Torratra.Common;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.DataTypes.Signatures;
using VelvivelPredictionFramework.DataTypes;

namespace Torratra.DataTypes.Sample
{
    /// <summary>
    /// A measured sample as kept in the compliance database: its spectrum, the procedure and
    /// instrument it was taken with, its identification and verification results and its
    /// signatures. Times are unix seconds.
    /// </summary>
    public class Sample : ISample
    {
        /// <summary>
        /// Version of the sample's stored form, shown in export file names.
        /// </summary>
        public const int CurrentJsonVersion = 1;

        public Sample()
        {
            SampleId = Guid.NewGuid();
            Name = string.Empty;
            Version = 1;
            JsonVersion = CurrentJsonVersion;
            Intensities = new List<float>();
            Results = new List<SampleResult>();
            long now = new GlobalDateTime(true).UnixTime;
            ComplianceMetaData = new ComplianceMetaData { Created = now, LastModified = now };
            SampleMetaData = new SampleMetaData();
            SampleSpectrometerData = new SampleSpectrometerData();
            SampleVersionData = new VersionData();
            LevelOneSignatures = new List<BaseSignature>();
            LevelTwoSignatures = new List<BaseSignature>();
        }

        public Guid SampleId { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        public int JsonVersion { get; set; }

        public List<float> Intensities { get; set; }

        public int FirstWavenumber { get; set; }

        /// <summary>
        /// Identification matches, best first.
        /// </summary>
        public List<SampleResult> Results { get; set; }

        /// <summary>
        /// P-value of the verification against a training set; null when not verified.
        /// </summary>
        public double? PValueResult { get; set; }

        public ComplianceMetaData ComplianceMetaData { get; set; }

        public SampleMetaData SampleMetaData { get; set; }

        public SampleSpectrometerData SampleSpectrometerData { get; set; }

        public VersionData SampleVersionData { get; set; }

        /// <summary>
        /// The acquisition settings the sample was taken with.
        /// </summary>
        public OperatingProcedure OperatingProcedure { get; set; }

        public SmartTip SmartTip { get; set; }

        public List<BaseSignature> LevelOneSignatures { get; set; }

        public List<BaseSignature> LevelTwoSignatures { get; set; }

        /// <summary>
        /// The sample as a spectrum for charts, processing and spectrum files.
        /// </summary>
        public SpectrumItem ToSpectrumItem()
        {
            var item = new SpectrumItem
            {
                Name = Name,
                FirstWavenumber = FirstWavenumber,
                Intensities = new List<float>(Intensities ?? new List<float>()),
                AcquireDateTime = new GlobalDateTime(ComplianceMetaData?.Created ?? 0).ToDateTime().DateTime
            };
            if (SampleMetaData != null)
            {
                item.LotId = SampleMetaData.LotId;
                item.Comment = SampleMetaData.Comment;
                item.RefIntensities = SampleMetaData.ReferenceIntensities == null ? new List<float>() : new List<float>(SampleMetaData.ReferenceIntensities);
            }
            if (SampleSpectrometerData != null)
            {
                item.SerialNum = SampleSpectrometerData.SerialNumber;
                item.LastCalDateTime = new GlobalDateTime(SampleSpectrometerData.LastCalibrationDateTime).ToDateTime().DateTime;
                item.LdTemp = SampleSpectrometerData.LaserTemperature;
                item.ITemp = SampleSpectrometerData.ImagerTemperature;
                item.PcbTemp = SampleSpectrometerData.PcbTemperature;
            }
            item.FirmwareVersion = SampleVersionData?.MqxFoxCreekVersion;
            AcquisitionMethod method = OperatingProcedure?.AcquisitionMethod;
            if (method != null)
            {
                item.IntTime = method.IntegrationTime;
                item.LaserPwr = method.LaserPower;
                item.LaserPwrLevel = method.LaserPower;
                item.Averages = method.InternalAverages;
                item.AutoInt = method.AutoIntegration;
                item.Calibrated = method.Calibrated;
                item.Referencing = method.Reference;
            }
            item.Baselined = OperatingProcedure?.PostProcessing?.Baseline ?? false;
            if (Results != null && Results.Any())
            {
                item.MatchScore = Results[0].ResultScore;
                item.SourceLibrary = Results[0].SourceLibraryName;
            }
            return item;
        }
    }

    /// <summary>
    /// What the user recorded about a sample, and the reference spectrum taken with it.
    /// </summary>
    public class SampleMetaData
    {
        public string LotId { get; set; }

        public string Comment { get; set; }

        public List<float> ReferenceIntensities { get; set; }
    }

    /// <summary>
    /// The instrument a sample was taken on; temperatures in degrees Celsius, the calibration
    /// time in unix seconds.
    /// </summary>
    public class SampleSpectrometerData
    {
        public string SerialNumber { get; set; }

        public string Model { get; set; }

        public long LastCalibrationDateTime { get; set; }

        public float LaserTemperature { get; set; }

        public float ImagerTemperature { get; set; }

        public float PcbTemperature { get; set; }
    }
}
