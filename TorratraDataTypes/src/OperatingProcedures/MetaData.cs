/*
 * Holds how acquired results are saved: encryption, auto save, date stamp, file name prefix and
 * counter, single-file saving, location and file types. The constructor fills in defaults, and
 * Copy overwrites every property from another instance through CloneObject.
 */
using Torratra.Common;
using Torratra.DataTypes;

namespace Torratra.DataTypes.OperatingProcedures
{
    public class MetaData
    {
        public MetaData()
        {
            Encrypt = false;
            AutoSaveOn = false;
            DateTimeStampOn = false;
            // The default prefix ends in an underscore, so whatever follows it in a file name is
            // set apart from it.
            Prefix = "DefaultName_";
            PostfixCounter = 1;
            SaveAsSingleFile = false;
            // The escaped backslash makes this the two-character path C: followed by one
            // backslash, which is the drive root.
            SaveLocation = "C:\\";
            FileTypes = new FileTypes();
        }

        public bool Encrypt { get; set; }

        public bool AutoSaveOn { get; set; }

        public bool DateTimeStampOn { get; set; }

        public string Prefix { get; set; }

        public int PostfixCounter { get; set; }

        public bool SaveAsSingleFile { get; set; }

        public string SaveLocation { get; set; }

        public FileTypes FileTypes { get; set; }

        /// <summary>
        /// The source must not be null. FileTypes goes through CloneObject with no null check,
        /// unlike the optional members of other types.
        /// </summary>
        public void Copy(MetaData oldMetaData)
        {
            Encrypt = oldMetaData.Encrypt.CloneObject();
            AutoSaveOn = oldMetaData.AutoSaveOn.CloneObject();
            DateTimeStampOn = oldMetaData.DateTimeStampOn.CloneObject();
            Prefix = oldMetaData.Prefix.CloneObject();
            PostfixCounter = oldMetaData.PostfixCounter.CloneObject();
            SaveAsSingleFile = oldMetaData.SaveAsSingleFile.CloneObject();
            SaveLocation = oldMetaData.SaveLocation.CloneObject();
            FileTypes = oldMetaData.FileTypes.CloneObject();
        }
    }
}
