/*
 * Bundles DrsSettings, ProfilerSettings and DualStepperSettings, each freshly built by the
 * constructor. DualStepperSettings is JsonIgnore, so it is never saved and comes back as a new
 * default object after loading.
 */
using System;
using Newtonsoft.Json;

namespace Torratra.DataTypes.UserSettings
{
    [JsonObject]
    public class SpecializedDevicesSettings
    {
        [JsonConstructor]
        public SpecializedDevicesSettings()
        {
            Version = new Version(0,0, 0, 1);
            DrsSettings = new DrsSettings();
            ProfilerSettings = new ProfilerSettings();
            DualStepperSettings = new DualStepperSettings();
        }
        public Version Version { get; private set; }
        public DrsSettings DrsSettings { get; set; }
        public ProfilerSettings ProfilerSettings { get; set; }
        [JsonIgnore]
        public DualStepperSettings DualStepperSettings { get; set; }
    }
}
