/*
 * Serializable set of four file-format flags. A new instance selects only Raman, with Spc, Ascii
 * and UseAll off, and nothing here keeps the flags consistent with each other.
 */
namespace Torratra.DataTypes
{
    [System.Serializable]
    public class FileTypes
    {
        public FileTypes()
        {
            Raman = true;
            Spc = false;
            Ascii = false;
            UseAll = false;
        }

        public bool Raman
        {
            get;
            set;
        }

        public bool Spc
        {
            get;
            set;
        }

        public bool Ascii
        {
            get;
            set;
        }

        public bool UseAll
        {
            get;
            set;
        }
    }
}
