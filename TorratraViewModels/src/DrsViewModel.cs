/*
 * Exposes one DrsSettings object to bindings and raises a change notification after each write. It
 * adds an enabled flag and the two mode names shown in a selector, and maps the selector index to
 * the solid-mode flag.
 */
namespace Torratra.ViewModels
{
    using DataTypes.UserSettings;
    using Helpers;
    using System.Collections.Generic;
    using Visibility = System.Windows.Visibility;

    public class DrsViewModel : ViewModelBase
    {
        #region VARIABLE DECLARATIONS

        private bool _isEnabled;
        private List<string> _profilerModes;

        #endregion VARIABLE DECLARATIONS

        #region CONSTRUCTOR

        public DrsViewModel(DrsSettings settings, bool isEnabled = true)
        {
            IsEnabled = isEnabled;
            Settings = settings;
            // The order of these names matches ModesIndex: index 0 is liquids mode and index 1 is
            // solids mode.
            ProfilerModes = new List<string> { "Liquids Mode", "Solids Mode" };
        }

        #endregion CONSTRUCTOR

        #region PROPERTIES

        /// <summary>
        /// The settings object passed to the constructor is the one every property below reads and
        /// writes.
        /// </summary>
        public DrsSettings Settings { get; private set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsOn
        {
            get { return Settings.IsOn; }
            set
            {
                Settings.IsOn = value;
                OnPropertyChanged("IsOn");
            }
        }

        public int ModesIndex
        {
            get
            {
                // Maps IsSolidMode to a selector index: false gives 0 and true gives 1.
                if (!Settings.IsSolidMode) return 0;
                return 1;
            }
            set
            {
                // Only 1 selects solid mode; 0, or any other index such as -1 from an empty
                // selection, stores liquid mode.
                Settings.IsSolidMode = value == 1;
                OnPropertyChanged("ModesIndex");
            }
        }

        public double IntegrationTime
        {
            // Integration time, sample count and threshold are passed through to Settings without
            // any range check.
            get { return Settings.IntegrationTime; }
            set
            {
                Settings.IntegrationTime = value;
                OnPropertyChanged("IntegrationTime");
            }
        }

        public int NumberSamples
        {
            get { return Settings.NumberSamples; }
            set
            {
                Settings.NumberSamples = value;
                OnPropertyChanged("NumberSamples");
            }
        }

        public double Threshold
        {
            get { return Settings.Threshold; }
            set
            {
                Settings.Threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        public List<string> ProfilerModes
        {
            get { return _profilerModes; }
            set
            {
                _profilerModes = value;
                OnPropertyChanged("ProfilerModes");
            }
        }

        #endregion PROPERTIES
    }
}
