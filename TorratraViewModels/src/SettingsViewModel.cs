/*
 * Backs the settings window. Two nested view models edit auto-save and acquisition settings, and
 * the outer class holds window-state flags and writes everything to disk. Each nested view model
 * is built from the result of Copy on a fresh settings object rather than from the UserSettings
 * sections themselves, and SaveAllSettings copies their contents back into _settings before
 * serializing it as JSON to the path given by DataLocations. Nested properties forward to their
 * settings object and raise a change notification. The defaults commands reset that object and
 * refresh every binding at once, and the acquisition setters keep continuous and multi acquisition
 * from being on together.
 */
namespace Torratra.ViewModels
{
    #region NAMESPACE

    using Torratra.Helpers;
    using Torratra.Common;
    using Torratra.DataTypes.UserSettings;
    using Torratra.Records;
    using System.Collections.Generic;
    using System.Windows;

    #endregion NAMESPACE

    public class SettingsViewModel : ViewModelBase
    {
        #region VARIABLE DECLARATIONS

        private UserSettings _settings;
        private bool _settingsInterfaceEnabled;
        private bool _progressBarIndeterminate;
        private Visibility _exampleVisibility;

        #endregion VARIABLE DECLARATIONS

        #region CONSTRUCTOR

        /// <summary>
        ///     Constructor for settings view model.
        /// </summary>
        /// <param name="settings">Settings object.</param>
        public SettingsViewModel(UserSettings settings)
        {
            // _settings is kept for SaveAllSettings, the only code here that writes its sections
            // back.
            _settings = settings;
            _settingsInterfaceEnabled = true;
            _exampleVisibility = Visibility.Visible;
            // Both tabs start enabled and get objects returned by Copy on fresh instances, filled
            // from the stored sections.
            AutoSaveSettingsVm = new AutoSaveSettingsViewModel(true, new AutoSaveSettings().Copy(_settings.AutoSaveSettings));
            AcquisitionSettingsVm = new AcquisitionSettingsViewModel(true, new AcquisitionSettings().Copy(_settings.AcquisitionSettings));
        }

        #endregion CONSTRUCTOR

        #region SUBCLASSES

        /// <summary>
        /// Forwards each auto-save field to Settings and raises that field's own change name;
        /// resetting to defaults and picking a directory are bound as commands.
        /// </summary>
        public class AutoSaveSettingsViewModel : ViewModelBase
        {
            #region VARIABLE DECLARATIONS

            private bool _isEnabled;
            private List<string> _fileTypes;

            #endregion VARIABLE DECLARATIONS

            #region CONSTRUCTOR

            public AutoSaveSettingsViewModel(bool isEnabled, AutoSaveSettings settings)
            {
                IsEnabled = isEnabled;
                Settings = settings;
                // No CanExecute predicate is passed, so neither command is gated by state here.
                SetAutoSaveDefaultsCommand = new RelayCommand<object>(SetAutoSaveDefaults);
                ChooseDirectoryCommand = new RelayCommand<object>(ChooseDirectory);
            }

            #endregion CONSTRUCTOR

            #region PROPERTIES

            /// <summary>
            ///     Access to settings object.
            /// </summary>
            public AutoSaveSettings Settings { get; private set; }

            /// <summary>
            ///     If the auto save settings are enabled or not.
            /// </summary>
            public bool IsEnabled
            {
                // IsEnabled only stores and notifies; it does not touch Settings.
                get { return _isEnabled; }
                set
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }

            /// <summary>
            ///     AutoSavePrefix property (text box).
            /// </summary>
            public string AutoSavePrefix
            {
                // This property and the ones below read and write Settings directly, so Settings
                // must be assigned before the view binds to them.
                get { return Settings.Prefix; }
                set
                {
                    Settings.Prefix = value;
                    OnPropertyChanged("AutoSavePrefix");
                }
            }

            /// <summary>
            ///     AutoSaveOnChecked property (radio button).
            /// </summary>
            public bool AutoSaveOnChecked
            {
                get { return Settings.AutoSaveOn; }
                set
                {
                    Settings.AutoSaveOn = value;
                    OnPropertyChanged("AutoSaveOnChecked");
                }
            }

            /// <summary>
            ///     AutoSavePostfix property (combo box).
            /// </summary>
            public int AutoSavePostfix
            {
                get { return Settings.Postfix; }
                set
                {
                    Settings.Postfix = value;
                    OnPropertyChanged("AutoSavePostfix");
                }
            }

            /// <summary>
            ///     AutoSaveFileType property (combo box).
            /// </summary>
            public string AutoSaveFileType
            {
                get { return Settings.FileType; }
                set
                {
                    Settings.FileType = value;
                    OnPropertyChanged("AutoSaveFileType");
                }
            }

            /// <summary>
            ///     AutoSaveZerosPadding property (combo box).
            /// </summary>
            public int AutoSaveZerosPadding
            {
                get { return Settings.ZerosPadding; }
                set
                {
                    Settings.ZerosPadding = value;
                    OnPropertyChanged("AutoSaveZerosPadding");
                }
            }

            /// <summary>
            ///     AutoSaveDirectory property (text box).
            /// </summary>
            public string AutoSaveDirectory
            {
                get { return Settings.SaveDirectory; }
                set
                {
                    Settings.SaveDirectory = value;
                    OnPropertyChanged("AutoSaveDirectory");
                }
            }

            public List<string> FileTypes
            {
                get
                {
                    // The list is built on first read with four entries, RMN, SPC, ASCII and *ALL;
                    // a later set replaces it and notifies bindings.
                    return _fileTypes ?? (_fileTypes = new List<string>()
                    {
                        "RMN",
                        "SPC",
                        "ASCII",
                        "*ALL"
                    });
                }
                set
                {
                    _fileTypes = value;
                    OnPropertyChanged("FileTypes");
                }
            }

            #endregion PROPERTIES

            #region COMMANDS BINDINGS

            public RelayCommand<object> SetAutoSaveDefaultsCommand { get; set; }
            public RelayCommand<object> ChooseDirectoryCommand { get; set; }

            #endregion COMMANDS BINDINGS

            #region COMMANDS

            private void SetAutoSaveDefaults(object param)
            {
                // Copy is called on Settings with a fresh AutoSaveSettings and its result is
                // discarded, so the reset relies on Copy filling Settings itself. The null name
                // then signals, as INotifyPropertyChanged defines, that all properties changed, so
                // every field on the tab rereads.
                Settings.Copy(new AutoSaveSettings());
                OnPropertyChanged(null);
            }

            private void ChooseDirectory(object param)
            {
                // Assigning through the property rather than Settings raises the AutoSaveDirectory
                // notification, so the bound text box updates.
                AutoSaveDirectory = RecordHandler.ChooseDirectoryDialog();
            }

            #endregion COMMANDS
        }

        /// <summary>
        /// Wraps AcquisitionSettings for the acquisition tab; most properties pass values through,
        /// and only ContinuousMode and MultiMode change each other.
        /// </summary>
        public class AcquisitionSettingsViewModel : ViewModelBase
        {
            #region VARIABLE DECLARATIONS

            private bool _isEnabled;

            #endregion VARIABLE DECLARATIONS

            #region CONSTRUCTOR

            public AcquisitionSettingsViewModel(bool isEnabled, AcquisitionSettings acquisitionSettings)
            {
                IsEnabled = isEnabled;
                AcquisitionSettings = acquisitionSettings;
                SetAcquisitionSettingsDefaultsCommand = new RelayCommand<object>(SetAcquisitionSettingsDefaults);
            }

            #endregion CONSTRUCTOR

            #region PROPERTIES

            public bool IsEnabled
            {
                get { return _isEnabled; }
                set
                {
                    _isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }

            public AcquisitionSettings AcquisitionSettings { get; private set; }

            #endregion PROPERTIES

            #region COMMANDS BINDINGS

            public RelayCommand<object> SetAcquisitionSettingsDefaultsCommand { get; set; }

            #endregion COMMANDS BINDINGS

            #region COMMANDS

            private void SetAcquisitionSettingsDefaults(object param)
            {
                // As on the auto-save tab, the held object is reset from a fresh instance and the
                // null name refreshes all bindings, the mode flags included.
                AcquisitionSettings.Copy(new AcquisitionSettings());
                OnPropertyChanged(null);
            }

            #endregion COMMANDS

            #region SETTINGS

            public double IntegrationTime
            {
                // Integration time and the other numeric values below are stored without range
                // checks.
                get { return AcquisitionSettings.IntegrationTime; }
                set
                {
                    AcquisitionSettings.IntegrationTime = value;
                    OnPropertyChanged("IntegrationTime");
                }
            }

            public bool AcquisitionPaneExpanded
            {
                // The pane's expanded state is kept in AcquisitionSettings, so it is saved along
                // with the acquisition values.
                get { return AcquisitionSettings.AcquisitionPaneExpanded; }
                set
                {
                    AcquisitionSettings.AcquisitionPaneExpanded = value;
                    OnPropertyChanged("AcquisitionPaneExpanded");
                }
            }

            public bool Referencing
            {
                get { return AcquisitionSettings.Referencing; }
                set
                {
                    AcquisitionSettings.Referencing = value;
                    OnPropertyChanged("Referencing");
                }
            }

            public bool ReferencingOnce
            {
                // Referencing and ReferencingOnce are independent flags; setting one never changes
                // the other.
                get { return AcquisitionSettings.ReferenceOnce; }
                set
                {
                    AcquisitionSettings.ReferenceOnce = value;
                    OnPropertyChanged("ReferencingOnce");
                }
            }

            public bool Baseline
            {
                get { return AcquisitionSettings.Baseline; }
                set
                {
                    AcquisitionSettings.Baseline = value;
                    OnPropertyChanged("Baseline");
                }
            }

            public bool KeepSpectra
            {
                get { return AcquisitionSettings.KeepSpectra; }
                set
                {
                    AcquisitionSettings.KeepSpectra = value;
                    OnPropertyChanged("KeepSpectra");
                }
            }

            public bool Matching
            {
                get { return AcquisitionSettings.Matching; }
                set
                {
                    AcquisitionSettings.Matching = value;
                    OnPropertyChanged("Matching");
                }
            }

            public bool ContinuousMode
            {
                get { return AcquisitionSettings.ContinuousMode; }
                set
                {
                    AcquisitionSettings.ContinuousMode = value;
                    // If continuous and multi are both on after the store, the multi flags are
                    // cleared on the settings object directly, not through the MultiMode setter,
                    // so that setter's own check does not run again. For example, MultiMode true
                    // followed by ContinuousMode = true leaves only ContinuousMode on, with
                    // MultiDelayMode also false. Setting false changes nothing else.
                    if (ContinuousMode && MultiMode)
                    {
                        AcquisitionSettings.MultiMode = false;
                        OnNamedPropertyChanged("MultiMode");
                        AcquisitionSettings.MultiDelayMode = false;
                        OnNamedPropertyChanged("MultiDelayMode");
                    }
                    OnPropertyChanged("ContinuousMode");
                }
            }

            public bool MultiMode
            {
                get { return AcquisitionSettings.MultiMode; }
                set
                {
                    AcquisitionSettings.MultiMode = value;
                    // The reverse rule clears only ContinuousMode and leaves MultiDelayMode as it
                    // was; turning MultiMode off never switches continuous back on.
                    if (MultiMode && ContinuousMode)
                    {
                        AcquisitionSettings.ContinuousMode = false;
                        OnNamedPropertyChanged("ContinuousMode");
                    }
                    OnPropertyChanged("MultiMode");
                }
            }

            public bool MultiDelayMode
            {
                get { return AcquisitionSettings.MultiDelayMode; }
                set
                {
                    // MultiDelayMode is not checked against ContinuousMode here; only the
                    // ContinuousMode setter ever clears it.
                    AcquisitionSettings.MultiDelayMode = value;
                    OnPropertyChanged("MultiDelayMode");
                }
            }

            public int MultiCount
            {
                get { return AcquisitionSettings.MultiCount; }
                set
                {
                    // MultiCount and MultiDelayTime are stored even while MultiMode is off.
                    AcquisitionSettings.MultiCount = value;
                    OnPropertyChanged("MultiCount");
                }
            }

            public double MultiDelayTime
            {
                get { return AcquisitionSettings.MultiDelayTime; }
                set
                {
                    AcquisitionSettings.MultiDelayTime = value;
                    OnPropertyChanged("MultiDelayTime");
                }
            }

            public bool AutoIntegration
            {
                get { return AcquisitionSettings.AutoIntegration; }
                set
                {
                    AcquisitionSettings.AutoIntegration = value;
                    OnPropertyChanged("AutoIntegration");
                }
            }

            public bool RasterPower
            {
                get { return AcquisitionSettings.RasterPower; }
                set
                {
                    // RasterPower and LaserPower are separate settings; neither setter changes the
                    // other.
                    AcquisitionSettings.RasterPower = value;
                    OnPropertyChanged("RasterPower");
                }
            }

            public int LaserPower
            {
                get { return AcquisitionSettings.LaserPower; }
                set
                {
                    AcquisitionSettings.LaserPower = value;
                    OnPropertyChanged("LaserPower");
                }
            }

            #endregion SETTINGS
        }

        #endregion SUBCLASSES

        #region SETTINGS BINDINGS

        /// <summary>
        /// The settings window binds to these two view models, and SaveAllSettings reads their
        /// objects back.
        /// </summary>
        public AutoSaveSettingsViewModel AutoSaveSettingsVm { get; private set; }
        public AcquisitionSettingsViewModel AcquisitionSettingsVm { get; private set; }

        #endregion SETTINGS BINDINGS

        #region PROPERTIES

        /// <summary>
        ///     Used to disable setting window when error occurs.
        /// </summary>
        public bool SettingsInterfaceEnabled
        {
            get { return _settingsInterfaceEnabled; }
            set
            {
                // Each of these flag setters returns early when the value is unchanged, so
                // repeating a set raises no notification.
                if (_settingsInterfaceEnabled == value) return;
                _settingsInterfaceEnabled = value;
                OnPropertyChanged("SettingsInterfaceEnabled");
            }
        }

        /// <summary>
        ///     Used to indicate busy state.
        /// </summary>
        public bool ProgressBarIndeterminate
        {
            get { return _progressBarIndeterminate; }
            set
            {
                // ProgressBarIndeterminate starts false, the field default, since the constructor
                // does not set it.
                if (_progressBarIndeterminate == value) return;
                _progressBarIndeterminate = value;
                OnPropertyChanged("ProgressBarIndeterminate");
            }
        }

        /// <summary>
        ///     Used to show examples visibility.
        /// </summary>
        public Visibility ExampleVisibility
        {
            get { return _exampleVisibility; }
            set
            {
                if (_exampleVisibility == value) return;
                _exampleVisibility = value;
                OnPropertyChanged("ExampleVisibility");
            }
        }

        #endregion PROPERTIES

        #region COMMANDS

        /// <summary>
        ///     Saves all settings to the user settings file.
        /// </summary>
        public void SaveAllSettings()
        {
            // Set all tab vms to the settings file. If new tabs are added here, in the settings window,
            // and in UserSettings then here is one more job
            _settings.AutoSaveSettings.Copy(AutoSaveSettingsVm.Settings);
            // The whole _settings object is then written, including any sections this view model
            // does not edit.
            _settings.AcquisitionSettings.Copy(AcquisitionSettingsVm.AcquisitionSettings);

            // DataLocations is loaded on every save to get the path of the user settings file.
            var dataLocations = DataLocations.Load();
            JsonTools.SerializeFile(_settings, dataLocations.UserSettings);
        }

        #endregion COMMANDS
    }
}
