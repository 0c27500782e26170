/*
 * Lets the password and session policy held in a PasswordConfiguration be edited, saved, and
 * audited with an event for each setting that changed. InitUi copies the stored values into
 * bindable properties and checkbox decorators, falling back to fixed defaults when no
 * configuration was passed. The IDataErrorInfo indexer rejects zero or negative numbers for the
 * bound fields. SavePasswordConfiguration first calls NotifyOnChange, which uses the *Changed
 * helpers to compare the still-unchanged configuration with the edited values and adds events
 * through the event controller. It then writes the edited values back and hands the object to the
 * system configuration controller.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Torratra.Compliance;
using Torratra.Compliance.Resources;
using Controllers;
using Torratra.Helpers;
using Torratra.DataTypes;
using WpfComponents.BaseWpfDecorators;
using EventType = Torratra.DataTypes.EventType;
using WpfComponents;
using Torratra.Compliance.ORM.VirtualObjects;

namespace ComplianceWpf.ViewModels
{
    /// <summary>
    /// Implements IDataErrorInfo so WPF bindings that validate on data errors can show OUT_OF_RANGE
    /// beside the numeric inputs.
    /// </summary>
    public class PasswordConfigurationViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// The object being edited; InitUi and the change checks read it, then
        /// SavePasswordConfiguration overwrites it field by field.
        /// </summary>
        private PasswordConfiguration _passwordConfiguration;
        /// <summary>
        /// Backing fields for the numeric inputs: minimum password length, expiration in whole days
        /// and automatic logoff in whole minutes.
        /// </summary>
        private int _passwordLength;
        private int _passwordExpiration;
        private int _automaticLogoffTime;
        private SystemConfigurationController _systemConfigurationController;
        private WpfTextDecorator _passwordLengthDecorator;
        private WpfCheckBoxWithLabelDecorator _specialCharactersDecorator;
        private WpfCheckBoxWithLabelDecorator _passwordExpirationDecorator;
        /// <summary>
        /// Backs SaveCommentDecorator.
        /// </summary>
        private WpfCheckBoxWithLabelDecorator _saveCommentRequired;
        private WpfTextDecorator _expirationLabel;
        private WpfTextDecorator _logoffTimeLabel;
        private WpfCheckBoxWithLabelDecorator _automaticLogoffDecorator;
        private int _loginAttempts;
        private WpfTextDecorator _loginAttemptLengthDecorator;

        /// <summary>
        /// InitUi runs here, so the decorators and numeric values reflect the configuration given
        /// at construction.
        /// </summary>
        public PasswordConfigurationViewModel(SystemConfigurationController systemConfigurationController, PasswordConfiguration passwordConfiguration)
        {
            _systemConfigurationController = systemConfigurationController;
            _passwordConfiguration = passwordConfiguration;
            InitUi();
        }

        /// <summary>
        /// Looked up from the singleton on every access rather than stored.
        /// </summary>
        private EventController _eventController => ComplianceController.Singleton().EventController;


        /// <summary>
        /// The string passed to OnPropertyChanged in each setter must match the property name,
        /// because bindings and the validation indexer identify the field by that name.
        /// </summary>
        public int PasswordLength
        {
            get { return _passwordLength; }
            set
            {
                _passwordLength = value;
                OnPropertyChanged("PasswordLength");
            }
        }

        public int LoginAttempts
        {
            get { return _loginAttempts; }
            set
            {
                _loginAttempts = value;
                OnPropertyChanged("LoginAttempts");
            }
        }

        public int PasswordExpiration
        {
            get { return _passwordExpiration; }
            set
            {
                _passwordExpiration = value;
                OnPropertyChanged("PasswordExpiration");
            }
        }

        public WpfCheckBoxWithLabelDecorator PasswordExpirationDecorator
        {
            get { return _passwordExpirationDecorator; }
            set
            {
                _passwordExpirationDecorator = value;
                OnPropertyChanged("PasswordExpirationDecorator");
            }
        }

        public WpfTextDecorator PasswordLengthDecorator
        {
            get { return _passwordLengthDecorator; }
            set
            {
                _passwordLengthDecorator = value;
                OnPropertyChanged("PasswordLengthDecorator");
            }
        }

        public WpfTextDecorator LoginAttemptLengthDecorator
        {
            get { return _loginAttemptLengthDecorator; }
            set
            {
                _loginAttemptLengthDecorator = value;
                OnPropertyChanged("LoginAttemptLengthDecorator");
            }
        }

        public WpfCheckBoxWithLabelDecorator SpecialCharactersDecorator
        {
            get { return _specialCharactersDecorator; }
            set
            {
                _specialCharactersDecorator = value;
                OnPropertyChanged("SpecialCharactersDecorator");
            }
        }


        public WpfTextDecorator ExpirationLabel
        {
            get { return _expirationLabel; }
            set
            {
                _expirationLabel = value;
                OnPropertyChanged("ExpirationLabel");
            }
        }

        public WpfTextDecorator LogoffTimeLabel
        {
            get { return _logoffTimeLabel; }
            set
            {
                _logoffTimeLabel = value;
                OnPropertyChanged("LogoffTimeLabel");
            }
        }

        public WpfCheckBoxWithLabelDecorator AutomaticLogoffDecorator
        {
            get { return _automaticLogoffDecorator; }
            set
            {
                _automaticLogoffDecorator = value;
                OnPropertyChanged("AutomaticLogoffDecorator");
            }
        }

        public int AutomaticLogoffTime
        {
            get { return _automaticLogoffTime; }
            set
            {
                _automaticLogoffTime = value;
                OnPropertyChanged("AutomaticLogoffTime");
            }
        }

        public WpfCheckBoxWithLabelDecorator SaveCommentDecorator
        {
            get { return _saveCommentRequired; }
            set
            {
                _saveCommentRequired = value;
                OnPropertyChanged("SaveCommentDecorator");
            }
        }

        public string Error
        {
            // The object-level error is always empty; all validation goes through the per-property
            // indexer.
            get { return string.Empty; }
        }

        /// <summary>
        /// Validation hook for the bound numeric fields. Zero or a negative value returns
        /// OUT_OF_RANGE; a non-numeric entry is rejected by the binding's conversion
        /// instead.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string result = string.Empty;

                // Names not checked here return an empty string, which WPF treats as valid; the
                // checks reject only values below 1, with no upper bound.
                if (propertyName == "PasswordExpiration")
                {
                    if (PasswordExpiration <= 0)
                    {
                        result = ComplianceWpfStrings.OUT_OF_RANGE;
                    }
                }

                if (propertyName == "LoginAttempts")
                {
                    if (LoginAttempts <= 0)
                    {
                        result = ComplianceWpfStrings.OUT_OF_RANGE;
                    }
                }

                if (propertyName == "PasswordLength")
                {
                    if (PasswordLength <= 0)
                    {
                        result = ComplianceWpfStrings.OUT_OF_RANGE;
                    }
                }

                if (propertyName == "AutomaticLogoffTime")
                {
                    if (AutomaticLogoffTime <= 0)
                    {
                        result = ComplianceWpfStrings.OUT_OF_RANGE;
                    }
                }

                return result;
            }
        }

        private void InitUi()
        {
            LogoffTimeLabel = new WpfTextDecorator() { Text = ComplianceWpfStrings.Minutes, FontWeight = FontWeights.SemiBold };
            ExpirationLabel = new WpfTextDecorator() { Text = ComplianceWpfStrings.Days, FontWeight = FontWeights.SemiBold };
            PasswordLengthDecorator = new WpfTextDecorator() { Text = ComplianceWpfStrings.PasswordLength, FontWeight = FontWeights.SemiBold };
            LoginAttemptLengthDecorator = new WpfTextDecorator() { Text = ComplianceWpfStrings.LoginAttempts, FontWeight = FontWeights.SemiBold };
            AutomaticLogoffDecorator = new WpfCheckBoxWithLabelDecorator() { TextDecorator = { Text = ComplianceWpfStrings.AutomaticLogoff, FontWeight = FontWeights.SemiBold } };
            SpecialCharactersDecorator = new WpfCheckBoxWithLabelDecorator() { TextDecorator = { Text = ComplianceWpfStrings.SpecialCharacterRequired, FontWeight = FontWeights.SemiBold } };
            PasswordExpirationDecorator = new WpfCheckBoxWithLabelDecorator() { TextDecorator = { Text = ComplianceWpfStrings.PasswordExpires, FontWeight = FontWeights.SemiBold } };
            SaveCommentDecorator = new WpfCheckBoxWithLabelDecorator() { TextDecorator = { Text = ComplianceWpfStrings.SaveCommentRequired, FontWeight = FontWeights.SemiBold } };

            // Each default applies only when no configuration was passed: logoff off, 10 minutes,
            // length 6, 3 attempts, 365 days, and special characters, expiration and save comment
            // off.
            AutomaticLogoffDecorator.CheckBoxDecorator.IsChecked = _passwordConfiguration?.AutomaticLogoutEnabled ?? false;
            // The cast truncates fractional minutes: a stored 90 seconds gives TotalMinutes 1.5
            // and shows as 1.
            AutomaticLogoffTime = (int?)(_passwordConfiguration?.AutomaticLogoutTime.TotalMinutes) ?? 10;
            PasswordLength = _passwordConfiguration?.RequiredPasswordLength ?? 6;
            LoginAttempts = _passwordConfiguration?.LoginAttempts ?? 3;
            // Days takes only the whole-day part: a stored 36 hours shows as 1.
            PasswordExpiration = _passwordConfiguration?.PasswordExpirationTimeSpan.Days ?? 365;
            // Checkbox states have no separate bound property; SavePasswordConfiguration reads
            // them back from the decorators.
            SpecialCharactersDecorator.CheckBoxDecorator.IsChecked = _passwordConfiguration?.SpecialCharactersEnforced ?? false;
            PasswordExpirationDecorator.CheckBoxDecorator.IsChecked = _passwordConfiguration?.PasswordExpirationEnforced ?? false;
            SaveCommentDecorator.CheckBoxDecorator.IsChecked = _passwordConfiguration?.SaveCommentEnforced ?? false;
        }

        public bool SavePasswordConfiguration()
        {
            // Must run before the assignments below, because it detects changes by comparing
            // _passwordConfiguration with the edited values; once those are copied in, no
            // comparison would find anything to record.
            NotifyOnChange();

            // No range check happens here, so a value the indexer flags as OUT_OF_RANGE is still
            // written; 90 days becomes a span of 90.00:00:00.
            _passwordConfiguration.PasswordExpirationTimeSpan = new TimeSpan(PasswordExpiration, 0, 0, 0);
            _passwordConfiguration.PasswordExpirationEnforced = PasswordExpirationDecorator.CheckBoxDecorator.IsChecked;
            _passwordConfiguration.SpecialCharactersEnforced = SpecialCharactersDecorator.CheckBoxDecorator.IsChecked;
            _passwordConfiguration.RequiredPasswordLength = PasswordLength;
            _passwordConfiguration.AutomaticLogoutEnabled = AutomaticLogoffDecorator.CheckBoxDecorator.IsChecked;
            // Whole minutes only; 10 becomes 00:10:00, matching the comparison in
            // AutomatedLogoutChanged.
            _passwordConfiguration.AutomaticLogoutTime = new TimeSpan(0, 0, AutomaticLogoffTime, 0);
            _passwordConfiguration.LoginAttempts = LoginAttempts;
            _passwordConfiguration.SaveCommentEnforced = SaveCommentDecorator.CheckBoxDecorator.IsChecked;

            // Returns whatever the controller reports; the audit events above have already been
            // added whether or not this succeeds.
            return _systemConfigurationController.SetPasswordConfiguration(_passwordConfiguration);
        }

        private void NotifyOnChange()
        {
            // Each block adds at most one event per setting, except automatic logoff, which can
            // add two; every event names the singleton's current user.
            if (PasswordExpirationEnforceChanged())
            {
                // Unchecked records the unenforced event even when only the day count changed.
                // Checked records the enforced event with the new and old day counts, for example
                // 90 and 365 when shortening from a year.
                if (!PasswordExpirationDecorator.CheckBoxDecorator.IsChecked)
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_EXPIRATION_UNENFORCED));
                }
                else
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, String.Format(DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_EXPIRATION_ENFORCED, new TimeSpan(PasswordExpiration, 0, 0, 0).TotalDays, _passwordConfiguration.PasswordExpirationTimeSpan.TotalDays)));
                }
            }
            // Only a flip of the checkbox counts, and the event text carries no values.
            if (SpecialCharactersEnforceChanged())
            {
                if (!SpecialCharactersDecorator.CheckBoxDecorator.IsChecked)
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_SPECIALCHARACTERS_UNENFORCED));
                }
                else
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, String.Format("{0}", DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_SPECIALCHARACTERS_ENFORCED)));
                }
            }

            // Unlike the other settings, the save-comment toggle is recorded as a compliance
            // configuration update rather than an admin setting change.
            if (SaveCommentRequirementChanged())
            {
                if (!SaveCommentDecorator.CheckBoxDecorator.IsChecked)
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.COMPLIANCE_CONFIGURATION_UPDATE, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, DataTypesStrings.SaveRequirementDisabled));
                }
                else
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.COMPLIANCE_CONFIGURATION_UPDATE, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, String.Format("{0}", DataTypesStrings.SaveRequirementEnabled)));
                }
            }
            // Format arguments are the new value, then the old: raising the length from 6 to 8
            // passes 8 and 6.
            if (_passwordConfiguration.RequiredPasswordLength != PasswordLength)
            {
                _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, String.Format(DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_PASSWORDLENGTHCHANGED, PasswordLength, _passwordConfiguration.RequiredPasswordLength)));
            }

            // Same new-then-old order as the length message.
            if (_passwordConfiguration.LoginAttempts != LoginAttempts)
            {
                _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, String.Format(DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_LOGINEVENTSCHANGED, LoginAttempts, _passwordConfiguration.LoginAttempts)));
            }

            // While the box is unchecked, any change, including a time-only edit, records the
            // unenforced event.
            if (AutomatedLogoutChanged())
            {
                if (!AutomaticLogoffDecorator.CheckBoxDecorator.IsChecked)
                {
                    _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_AUTOMATICLOGOUT_UNENFORCED));
                }
                else
                {
                    // The enforced event is added only when logoff was previously off; inside this
                    // else the first condition is always true.
                    if (AutomaticLogoffDecorator.CheckBoxDecorator.IsChecked && !_passwordConfiguration.AutomaticLogoutEnabled)
                    {
                        _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, DataTypesStrings.COMPLIANCE_PASSWORD_REQUIREMENTS_AUTOMATICLOGOUT_ENFORCED));
                    }
                    // The int minutes are compared with the stored double TotalMinutes. This
                    // message's arguments run old then new, the reverse of the length and attempts
                    // messages: enabling logoff and moving 10 to 15 adds the enforced event and
                    // one with 10 and 15.
                    if (AutomaticLogoffTime != _passwordConfiguration.AutomaticLogoutTime.TotalMinutes)
                    {
                        _eventController.Add(new DbEvents(EventType.COMPLIANCE, EventAction.ADMIN_SETTING_CHANGED, ComplianceController.Singleton().CurrentUser.UserName, String.Empty, String.Format(DataTypesStrings.AutoLogoutTimeChanged, _passwordConfiguration.AutomaticLogoutTime.TotalMinutes, AutomaticLogoffTime)));
                    }
                }
            }
        }

        /// <summary>
        /// ^ binds tighter than ||, so this is true when the enforcement flag flipped or the day
        /// span differs; a stored 30.5 days shown as 30 also counts as changed.
        /// </summary>
        private bool PasswordExpirationEnforceChanged()
        {
            return _passwordConfiguration.PasswordExpirationEnforced ^ PasswordExpirationDecorator.CheckBoxDecorator.IsChecked ||
                _passwordConfiguration.PasswordExpirationTimeSpan != new TimeSpan(PasswordExpiration, 0, 0, 0);
        }

        private bool SpecialCharactersEnforceChanged()
        {
            // XOR of the stored flag and the checkbox, true only when they differ.
            return _passwordConfiguration.SpecialCharactersEnforced ^ SpecialCharactersDecorator.CheckBoxDecorator.IsChecked;
        }

        private bool SaveCommentRequirementChanged()
        {
            return _passwordConfiguration.SaveCommentEnforced ^ SaveCommentDecorator.CheckBoxDecorator.IsChecked;
        }

        private bool AutomatedLogoutChanged()
        {
            // True when logoff was toggled or the whole-minute span differs from the stored one,
            // so a stored 10.5 minutes shown as 10 counts as changed even if untouched.
            return _passwordConfiguration.AutomaticLogoutEnabled ^ AutomaticLogoffDecorator.CheckBoxDecorator.IsChecked ||
                   _passwordConfiguration.AutomaticLogoutTime != new TimeSpan(0,0, AutomaticLogoffTime, 0);

        }
    }
}
