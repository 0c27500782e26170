using System.Collections.Generic;
using Torratra.Common;
using Torratra.DataTypes.UserSettings;
using Torratra.Helpers;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The specialized devices window: the DRS, profiler and dual stepper settings, saved together
    /// to DataLocations' specialized devices file.
    /// </summary>
    public class SpecializedDevicesViewModel : ViewModelBase
    {
        private readonly SpecializedDevicesSettings _settings;

        public SpecializedDevicesViewModel(SpecializedDevicesSettings settings)
        {
            _settings = settings;
            DrsVm = new DrsViewModel(settings.DrsSettings);
            ProfilerVm = new ProfilerViewModel(settings.ProfilerSettings);
            DualStepperVm = new DualStepperViewModel(settings.DualStepperSettings);
        }

        public DrsViewModel DrsVm { get; }
        public ProfilerViewModel ProfilerVm { get; }
        public DualStepperViewModel DualStepperVm { get; }

        /// <summary>
        /// Enables the settings of the device named by key ("drs" or "profiler") and disables the
        /// other's.
        /// </summary>
        public void ActivateSpecialDevice(object key)
        {
            DrsVm.IsEnabled = "drs".Equals(key);
            ProfilerVm.IsEnabled = "profiler".Equals(key);
        }

        /// <summary>
        /// The DRS and profiler views edit the settings directly; the dual stepper's screen values
        /// are copied in first.
        /// </summary>
        public void SaveAll()
        {
            DualStepperVm.SaveCurrentDualStepperSettings(_settings.DualStepperSettings);
            JsonTools.SerializeFile(_settings, DataLocations.Load().SpecializedDevicesSettings);
        }
    }

    /// <summary>
    /// The profiler's saved experiments.
    /// </summary>
    public class ProfilerViewModel : ViewModelBase
    {
        private readonly ProfilerSettings _settings;
        private bool _isEnabled;

        public ProfilerViewModel(ProfilerSettings settings)
        {
            _settings = settings;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// The saved experiments, for the user to choose the current one.
        /// </summary>
        public List<ProfilerExperiment> Experiments => new List<ProfilerExperiment>(_settings.Experiments);

        /// <summary>
        /// The experiment that Delete Experiment removes.
        /// </summary>
        public ProfilerExperiment CurrentExperiment
        {
            get { return _settings.CurrentExperiment; }
            set
            {
                _settings.CurrentExperiment = value;
                OnPropertyChanged(nameof(CurrentExperiment));
            }
        }

        /// <summary>
        /// Deletes the current experiment; the first remaining one becomes current.
        /// </summary>
        public void DeleteExperiment(object param)
        {
            _settings.Experiments.Remove(_settings.CurrentExperiment);
            CurrentExperiment = _settings.Experiments.Count > 0 ? _settings.Experiments[0] : null;
            OnPropertyChanged(nameof(Experiments));
        }
    }
}
