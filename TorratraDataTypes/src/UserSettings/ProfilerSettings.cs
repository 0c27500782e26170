/*
 * Models profiler configuration as ProfilerSettings holding a list of ProfilerExperiment objects
 * plus a current one, each experiment holding its options and an ordered list of
 * ProfilerExperimentPosition entries. ProfilerExperiment.Copy and ProfilerExperimentPosition.Copy
 * pass each scalar through DeepClone.CloneObject and rebuild every position as a new object, so a
 * copied experiment shares no positions with its source. ProfilerSettings.Copy instead assigns the
 * Experiments list and CurrentExperiment by reference, leaving both instances pointing at the same
 * objects.
 */
using Torratra.Common;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Torratra.DataTypes.UserSettings
{
    [JsonObject]
    public class ProfilerExperiment
    {
        [JsonConstructor]
        public ProfilerExperiment()
        {
            Version = "0.0.0.1";
            Name = "Default";
            ReferenceEvery = false;
            ReferenceOnce = false;
            Positions = new List<ProfilerExperimentPosition>();
            LaserPower = 5;
            Threshold = 0.85;
            Calibrated = true;
            StaticIntegrationTime = 1.0;
            AboveBelow = false;
            AdvancedAboveBelow = false;
            Averages = 1;
        }
        public string Version { get; private set; }
        public string Name { get; set; }
        public bool ReferenceEvery { get; set; }
        public bool ReferenceOnce { get; set; }
        public List<ProfilerExperimentPosition> Positions { get; set; }
        public int LaserPower { get; set; }
        public double Threshold { get; set; }
        public double StaticIntegrationTime { get; set; }
        public bool AboveBelow { get; set; }
        public bool Calibrated { get; set; }
        public int Averages { get; set; }
        public bool AdvancedAboveBelow { get; set; }

        /// <summary>
        /// Returns nothing, unlike the other Copy methods, so it cannot be chained.
        /// </summary>
        public void Copy(ProfilerExperiment oldExperiment)
        {
            AboveBelow = DeepClone.CloneObject(oldExperiment.AboveBelow);
            LaserPower = DeepClone.CloneObject(oldExperiment.LaserPower);
            Name = DeepClone.CloneObject(oldExperiment.Name);
            ReferenceEvery = DeepClone.CloneObject(oldExperiment.ReferenceEvery);
            ReferenceOnce = DeepClone.CloneObject(oldExperiment.ReferenceOnce);
            StaticIntegrationTime = DeepClone.CloneObject(oldExperiment.StaticIntegrationTime);
            Threshold = DeepClone.CloneObject(oldExperiment.Threshold);
            Version = DeepClone.CloneObject(oldExperiment.Version);
            Calibrated = DeepClone.CloneObject(oldExperiment.Calibrated);
            AboveBelow = DeepClone.CloneObject(oldExperiment.AboveBelow);
            AdvancedAboveBelow = DeepClone.CloneObject(oldExperiment.AdvancedAboveBelow);
            Averages = DeepClone.CloneObject(oldExperiment.Averages);

            // Clearing first makes this experiment hold exactly the source's positions in the same
            // order, rather than appending to existing ones.
            Positions.Clear();
            foreach (var position in oldExperiment.Positions)
            {
                var newPosition = new ProfilerExperimentPosition();
                newPosition.Copy(position);
                Positions.Add(newPosition);
            }
        }
    }
    public class ProfilerExperimentPosition
    {
        /// <summary>
        /// The class has no JsonObject attribute; Json.NET still serializes its public properties
        /// and builds it through this constructor.
        /// </summary>
        [JsonConstructor]
        public ProfilerExperimentPosition()
        {
            PositionNumber = 0;
            Gimbal = 20;
            IntegrationTime = 1.0;
        }

        public int PositionNumber { get; set; }

        public int Gimbal { get; set; }

        public double IntegrationTime { get; set; }

        public ProfilerExperimentPosition Copy(ProfilerExperimentPosition oldPosition)
        {
            PositionNumber = DeepClone.CloneObject(oldPosition.PositionNumber);
            Gimbal = DeepClone.CloneObject(oldPosition.Gimbal);
            IntegrationTime = DeepClone.CloneObject(oldPosition.IntegrationTime);
            return this;
        }
    }
    [JsonObject]
    public class ProfilerSettings
    {
        [JsonConstructor]
        public ProfilerSettings()
        {
            Version = "0.0.0.1";
            IsOn = false;
            Experiments = new List<ProfilerExperiment>();
        }
        public string Version { get; private set; }
        public bool IsOn { get; set; }
        public List<ProfilerExperiment> Experiments { get; set; }
        /// <summary>
        /// Not set by the constructor, so it is null until assigned; after a Json.NET load with
        /// default settings it is a separate object from any equal entry in Experiments.
        /// </summary>
        public ProfilerExperiment CurrentExperiment { get; set; }

        public ProfilerSettings Copy(ProfilerSettings settings)
        {
            Version = settings.Version;
            IsOn = settings.IsOn;
            // The list itself is shared, so adding or removing experiments on either instance
            // changes both.
            Experiments = settings.Experiments;
            CurrentExperiment = settings.CurrentExperiment;
            return this;
        }
    }
}
