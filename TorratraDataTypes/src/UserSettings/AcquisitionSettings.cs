// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedMember.Global
#pragma warning disable 1591

using Newtonsoft.Json;

namespace Torratra.DataTypes.UserSettings
{
    /// <summary>
    /// Json.NET serializes every public property; Version has a private setter and no JsonProperty,
    /// so it is written out but not read back and keeps its constructor value after loading.
    /// </summary>
    [JsonObject]
    public class AcquisitionSettings
    {
        /// <summary>
        /// Json.NET builds objects through this constructor, so any property missing from saved
        /// JSON keeps the default set here, e.g. IntegrationTime 1.0 and MultiCount 2.
        /// </summary>
        [JsonConstructor]
        public AcquisitionSettings()
        {
            Version = "0.0.0.1";
            AcquisitionPaneExpanded = false;
            IntegrationTime = 1.0;
            Calibrated = true;
            Referencing = true;
            ReferenceOnce = false;
            Baseline = false;
            KeepSpectra = true;
            Matching = false;
            ContinuousMode = false;
            MultiDelayMode = false;
            MultiMode = false;
            MultiDelayTime = 0.1;
            AutoIntegration = false;
            RasterPower = true;
            LaserPower = 5;
            MultiCount = 2;
        }

        /// <summary>
        /// Overwrites all seventeen properties, Version included, from the argument and returns
        /// this for chaining; every property is a value type or string, so no mutable object ends
        /// up shared with the source.
        /// </summary>
        public AcquisitionSettings Copy(AcquisitionSettings acquisitionSettings)
        {
            Version = acquisitionSettings.Version;
            AcquisitionPaneExpanded = acquisitionSettings.AcquisitionPaneExpanded;
            IntegrationTime = acquisitionSettings.IntegrationTime;
            Calibrated = acquisitionSettings.Calibrated;
            Referencing = acquisitionSettings.Referencing;
            ReferenceOnce = acquisitionSettings.ReferenceOnce;
            Baseline = acquisitionSettings.Baseline;
            KeepSpectra = acquisitionSettings.KeepSpectra;
            ContinuousMode = acquisitionSettings.ContinuousMode;
            MultiMode = acquisitionSettings.MultiMode;
            MultiDelayMode = acquisitionSettings.MultiDelayMode;
            MultiDelayTime = acquisitionSettings.MultiDelayTime;
            AutoIntegration = acquisitionSettings.AutoIntegration;
            RasterPower = acquisitionSettings.RasterPower;
            LaserPower = acquisitionSettings.LaserPower;
            Matching = acquisitionSettings.Matching;
            MultiCount = acquisitionSettings.MultiCount;

            return this;
        }
        public string Version { get; private set; }
        public bool AcquisitionPaneExpanded { get; set; }
        public double IntegrationTime { get; set; }
        public bool Calibrated { get; set; }
        public bool Referencing { get; set; }
        public bool ReferenceOnce { get; set; }
        public bool Baseline { get; set; }
        public bool KeepSpectra { get; set; }
        public bool Matching { get; set; }
        public bool ContinuousMode { get; set; }
        public bool MultiMode { get; set; }
        /// <summary>
        /// Default 2; no lower bound is checked here.
        /// </summary>
        public int MultiCount { get; set; }
        public bool MultiDelayMode { get; set; }
        public double MultiDelayTime { get; set; }
        public bool AutoIntegration { get; set; }
        /// <summary>
        /// A bool here, separate from the four-valued RasterPower enum of the same name.
        /// </summary>
        public bool RasterPower { get; set; }
        /// <summary>
        /// Plain int, default 5; no range is enforced here.
        /// </summary>
        public int LaserPower { get; set; }
    }
}
