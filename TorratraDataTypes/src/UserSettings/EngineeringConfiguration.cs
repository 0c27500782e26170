/*
 * Feature-availability flags, all false until set. With OptIn serialization only JsonProperty
 * members are saved, and that attribute lets Json.NET restore Version despite its private setter.
 */
using Newtonsoft.Json;

namespace Torratra.DataTypes.UserSettings
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EngineeringConfiguration
    {
        public EngineeringConfiguration()
        {
            Version = "0.0.0.1";
        }

        [JsonProperty]
        public string Version { get; private set; }

        [JsonProperty]
        public bool TerminalAvailable { get; set; }

        [JsonProperty]
        public bool QualityControlAvailable { get; set; }

        [JsonProperty]
        public bool ProductionAvailable { get; set; }

        [JsonProperty]
        public bool RandDAvailable { get; set; }

        [JsonProperty]
        public bool AdvancedGuiAvailable { get; set; }
    }
}
