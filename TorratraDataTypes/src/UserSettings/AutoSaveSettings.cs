/*
 * Holds auto-save options with defaults set by the constructor, which Json.NET also uses, so
 * fields absent from saved JSON keep those defaults. Copy overwrites every property from another
 * instance and returns this for chaining.
 */
using System;
using System.Windows;
using Newtonsoft.Json;

#pragma warning disable 1591

namespace Torratra.DataTypes.UserSettings
{
    [JsonObject]
    public class AutoSaveSettings
    {
        string _version;

        [JsonConstructor]
        public AutoSaveSettings()
        {
            Version = "0.0.0.1";
            Prefix = "Spectrum_";
            AutoSaveOn = false;
            Postfix = 1;
            ZerosPadding = 3;
            // Resolved when the object is built, so the default is the running user's Documents
            // folder and differs between users and machines.
            SaveDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            FileType = ".rmn";
        }


        public AutoSaveSettings Copy(AutoSaveSettings autoSaveSettings)
        {
            Version = autoSaveSettings.Version;
            Prefix = autoSaveSettings.Prefix;
            AutoSaveOn = autoSaveSettings.AutoSaveOn;
            Postfix = autoSaveSettings.Postfix;
            ZerosPadding = autoSaveSettings.ZerosPadding;
            SaveDirectory = autoSaveSettings.SaveDirectory;
            FileType = autoSaveSettings.FileType;
            return this;
        }

        /// <summary>
        /// Private setter without JsonProperty, so Json.NET writes Version but does not restore it
        /// on load.
        /// </summary>
        public string Version
        {
            get => _version;
            private set => _version = value;
        }
        public string Prefix { get; set; }
        public bool AutoSaveOn { get; set; }
        public int Postfix { get; set; }
        public int ZerosPadding { get; set; }
        public string SaveDirectory { get; set; }
        public string FileType { get; set; }

    }
}
