/*
 * Holds the DrsSettings options, starting off with IntegrationTime 0.2, NumberSamples 50 and
 * Threshold 0.8; Json.NET builds it through the constructor, so fields missing from saved JSON
 * keep those values.
 */
using System;
using Newtonsoft.Json;

namespace Torratra.DataTypes.UserSettings
{
    [JsonObject]
    public class DrsSettings
    {
        [JsonConstructor]
        public DrsSettings()
        {
            Version = "0.0.0.1";
            IsOn = false;
            IntegrationTime = 0.2;
            NumberSamples = 50;
            Threshold = 0.8;
            IsSolidMode = false;
        }
        public string Version { get; private set; }
        public bool IsOn { get; set; }
        public double IntegrationTime { get; set; }
        public int NumberSamples { get; set; }
        public double Threshold { get; set; }
        public bool IsSolidMode { get; set; }

        /// <summary>
        /// Overwrites all six properties from the argument, Version included, and returns this.
        /// </summary>
        public DrsSettings Copy(DrsSettings settings)
        {
            Version = settings.Version;
            IsOn = settings.IsOn;
            IntegrationTime = settings.IntegrationTime;
            NumberSamples = settings.NumberSamples;
            Threshold = settings.Threshold;
            IsSolidMode = settings.IsSolidMode;
            return this;
        }
    }
}
