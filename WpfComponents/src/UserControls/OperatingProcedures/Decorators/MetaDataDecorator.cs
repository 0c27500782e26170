/*
 * Holds the save options of a MetaData record as bindable properties, each of whose setters stores
 * the value and then raises OnPropertyChanged, even when the value has not changed. Both
 * constructors fill the fields through SetSettings. GetSettings turns the current state back into
 * a fresh MetaData, so the view edits this object while callers read and write MetaData.
 */
using Torratra.DataTypes;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Helpers;

namespace WpfComponents.UserControls.OperatingProcedures.Decorators
{
    public class MetaDataDecorator : ViewModelBase
    {
        private bool _encrypt;
        private bool _autoSaveOn;
        private bool _dateTimeStampOn;
        private string _prefix;
        private int _postfixCounter;
        private bool _saveAsSingleFile;
        private FileTypes _fileTypes;

        /// <summary>
        /// Starts from the values a newly constructed MetaData carries, so every field is set
        /// before any binding reads it.
        /// </summary>
        public MetaDataDecorator()
        {
            SetSettings(new MetaData());
        }

        public MetaDataDecorator(MetaData metaData)
        {
            SetSettings(metaData);
        }

        #region Properties Exposed to View

        public bool Encrypt
        {
            get => _encrypt;
            set
            {
                _encrypt = value;
                OnPropertyChanged(nameof(Encrypt));
            }
        }

        public bool AutoSaveOn
        {
            get => _autoSaveOn;
            set
            {
                _autoSaveOn = value;
                OnPropertyChanged(nameof(AutoSaveOn));
            }
        }

        public bool DateTimeStampOn
        {
            get => _dateTimeStampOn;
            set
            {
                _dateTimeStampOn = value;
                OnPropertyChanged(nameof(DateTimeStampOn));
            }
        }

        public string Prefix
        {
            get => _prefix;
            set
            {
                _prefix = value;
                OnPropertyChanged(nameof(Prefix));
            }
        }
        public int PostfixCounter
        {
            get => _postfixCounter;
            set
            {
                _postfixCounter = value;
                OnPropertyChanged(nameof(PostfixCounter));
            }
        }

        public bool SaveAsSingleFile
        {
            get => _saveAsSingleFile;
            set
            {
                _saveAsSingleFile = value;
                OnPropertyChanged(nameof(SaveAsSingleFile));
            }
        }

        public FileTypes FileTypes
        {
            get => _fileTypes;
            set
            {
                _fileTypes = value;
                OnPropertyChanged(nameof(FileTypes));
            }
        }

        #endregion

        #region Settings API Methods

        /// <summary>
        /// Copies every field through its property, so the view is notified of each one in turn. A
        /// null argument is ignored and leaves the current values in place; when the second
        /// constructor is given null, the fields keep their C# defaults of false, null and zero.
        /// </summary>
        public void SetSettings(MetaData metaData)
        {
            if (metaData != null)
            {
                Encrypt = metaData.Encrypt;
                AutoSaveOn = metaData.AutoSaveOn;
                DateTimeStampOn = metaData.DateTimeStampOn;
                Prefix = metaData.Prefix;
                PostfixCounter = metaData.PostfixCounter;
                SaveAsSingleFile = metaData.SaveAsSingleFile;
                FileTypes = metaData.FileTypes;
            }
        }

        /// <summary>
        /// Builds a new MetaData on each call from the current property values, the inverse of
        /// SetSettings, so passing the result back to SetSettings leaves all seven values as they
        /// were.
        /// </summary>
        public MetaData GetSettings()
        {
            var metaData = new MetaData
            {
                Encrypt = Encrypt,
                AutoSaveOn = AutoSaveOn,
                DateTimeStampOn = DateTimeStampOn,
                Prefix = Prefix,
                PostfixCounter = PostfixCounter,
                SaveAsSingleFile = SaveAsSingleFile,
                FileTypes = FileTypes,
            };

            return metaData;
        }

        #endregion


    }
}
