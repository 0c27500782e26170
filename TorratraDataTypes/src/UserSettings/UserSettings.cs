/*
 * Top-level settings holding auto-save and acquisition sections; the constructor creates both, so
 * a section missing from saved JSON keeps its defaults.
 */
using Newtonsoft.Json;

namespace Torratra.DataTypes.UserSettings
{
    [JsonObject]
    public class UserSettings
    {
        [JsonConstructor]
        public UserSettings()
        {
            Version = "0.0.0.1";
            AutoSaveSettings = new AutoSaveSettings();
            AcquisitionSettings = new AcquisitionSettings();
        }

        public string Version { get; private set; }

        public AutoSaveSettings AutoSaveSettings { get; set; }

        public AcquisitionSettings AcquisitionSettings { get; set; }
    }
}
