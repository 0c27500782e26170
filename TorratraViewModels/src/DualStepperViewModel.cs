/*
 * Holds the state of the dual-stepper settings panel. The constructor copies a DualStepperSettings
 * object into bindable properties and into checkbox and text decorators, and
 * SaveCurrentDualStepperSettings copies that state back into a settings object the caller
 * supplies. Every setter raises PropertyChanged through ViewModelBase so that bound controls
 * refresh. Three checkbox handlers, attached at the end of InitializeUi, link the controls. Spin
 * mode on stepper one forces stepper two into spin mode. A stepper in spin mode has its step
 * fields disabled. Jump-to mode relabels the end fields and clears both spin modes. The Focus Mode
 * checkbox is shown only while spin one or jump-to is checked.
 */
using System.Windows;
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Helpers;
using Torratra.Instruments.Controller;
using WpfComponents.BaseWpfDecorators;

namespace Torratra.ViewModels
{
    public class DualStepperViewModel : ViewModelBase
    {
        #region Private Vars

        /// <summary>
        /// Exposed through IsEnabled. Nothing in this class sets it, so it stays false until a
        /// caller or a binding writes it.
        /// </summary>
        private bool _isEnabled;

        private WpfCheckBoxWithLabelDecorator _dualStepperOnDecorator;
        /// <summary>
        /// Step positions for each stepper, copied to and from DualStepperSettings as plain ints.
        /// No range check and no start-before-end check is made here.
        /// </summary>
        private int _stepperOneStartPosition;

        private int _stepperOneEndPosition;

        private int _stepperTwoStartPosition;

        private int _stepperTwoEndPosition;
        /// <summary>
        /// Laser power and integration time pass through unchanged between the settings object and
        /// the bound properties.
        /// </summary>
        private int _laserPower;

        private double _dualStepperIntegrationTime;
        private WpfCheckBoxWithLabelDecorator _stepperOneSpinDecorator;
        private WpfCheckBoxWithLabelDecorator _stepperTwoSpinDecorator;
        private WpfCheckBoxWithLabelDecorator _jumpToModeDecorator;
        /// <summary>
        /// Flags the view can bind to enable each stepper's start and end step fields. The spin
        /// handlers clear a flag while that stepper's spin mode is on.
        /// </summary>
        private bool _stepperOneStepsEnabled;
        private bool _stepperTwoStepsEnabled;
        private WpfTextDecorator _startPositionOneDecorator;
        private WpfTextDecorator _endPositionOneDecorator;
        private WpfTextDecorator _startPositionTwoDecorator;
        private WpfTextDecorator _endPositionTwoDecorator;
        private WpfTextDecorator _stepperOneLabelDecorator;
        private WpfTextDecorator _stepperTwoLabelDecorator;
        private WpfTextDecorator _dualStepperSettingsLabelDecorator;
        private WpfTextDecorator _integrationTimeTextDecorator;
        private WpfTextDecorator _laserPowerTextDecorator;

        /// <summary>
        /// Checkbox labelled Focus Mode and stored as DualStepperSettings.ContinuousMode. It starts
        /// collapsed, and only the spin-one and jump-to handlers make it visible.
        /// </summary>
        private WpfCheckBoxWithLabelDecorator _dualStepperContinuousMode;
        #endregion

        #region Public Properties
        /// <summary>
        /// The settings object is read once and not kept; SaveCurrentDualStepperSettings takes its
        /// target again. It must be non-null, since InitializeUi dereferences it.
        /// </summary>
        public DualStepperViewModel(DualStepperSettings dualStepperSettings)
        {
            InitializeUi(dualStepperSettings);
        }

        /// <summary>
        /// Each setter below assigns and then raises PropertyChanged with the property's name. It
        /// does this even when the value is unchanged, so bound controls always re-read it.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public WpfCheckBoxWithLabelDecorator DualStepperOnDecorator
        {
            get { return _dualStepperOnDecorator; }
            set { _dualStepperOnDecorator = value; OnPropertyChanged("DualStepperOnDecorator"); }
        }
        public int StepperOneStartPosition
        {
            get { return _stepperOneStartPosition; }
            set { _stepperOneStartPosition = value; OnPropertyChanged("StepperOneStartPosition"); }
        }
        public int StepperTwoStartPosition
        {
            get { return _stepperTwoStartPosition; }
            set { _stepperTwoStartPosition = value; OnPropertyChanged("StepperTwoStartPosition"); }
        }

        public WpfCheckBoxWithLabelDecorator StepperOneSpinDecorator
        {
            get { return _stepperOneSpinDecorator; }
            set { _stepperOneSpinDecorator = value; OnPropertyChanged("StepperOneSpinDecorator"); }
        }

        public WpfCheckBoxWithLabelDecorator StepperTwoSpinDecorator
        {
            get { return _stepperTwoSpinDecorator; }
            set { _stepperTwoSpinDecorator = value; OnPropertyChanged("StepperTwoSpinDecorator"); }
        }

        public WpfCheckBoxWithLabelDecorator JumpToModeDecorator
        {
            get { return _jumpToModeDecorator; }
            set { _jumpToModeDecorator = value; OnPropertyChanged("JumpToModeDecorator"); }
        }

        public int StepperOneEndPosition
        {
            get { return _stepperOneEndPosition; }
            set { _stepperOneEndPosition = value; OnPropertyChanged("StepperOneEndPosition"); }
        }
        public int StepperTwoEndPosition
        {
            get { return _stepperTwoEndPosition; }
            set { _stepperTwoEndPosition = value; OnPropertyChanged("StepperTwoEndPosition"); }
        }
        public bool StepperOneStepsEnabled
        {
            get { return _stepperOneStepsEnabled; }
            set { _stepperOneStepsEnabled = value; OnPropertyChanged("StepperOneStepsEnabled"); }
        }

        public bool StepperTwoStepsEnabled
        {
            get { return _stepperTwoStepsEnabled; }
            set { _stepperTwoStepsEnabled = value; OnPropertyChanged("StepperTwoStepsEnabled"); }
        }

        public WpfTextDecorator StartPositionOneDecorator
        {
            get { return _startPositionOneDecorator; }
            set { _startPositionOneDecorator = value; OnPropertyChanged("StartPositionOneDecorator"); }
        }

        public WpfTextDecorator EndPositionOneDecorator
        {
            get { return _endPositionOneDecorator; }
            set { _endPositionOneDecorator = value; OnPropertyChanged("EndPositionOneDecorator"); }
        }

        public WpfTextDecorator StartPositionTwoDecorator
        {
            get { return _startPositionTwoDecorator; }
            set { _startPositionTwoDecorator = value; OnPropertyChanged("StartPositionTwoDecorator"); }
        }

        public WpfTextDecorator EndPositionTwoDecorator
        {
            get { return _endPositionTwoDecorator; }
            set { _endPositionTwoDecorator = value; OnPropertyChanged("EndPositionTwoDecorator"); }
        }

        public WpfTextDecorator StepperOneLabelDecorator
        {
            get { return _stepperOneLabelDecorator; }
            set { _stepperOneLabelDecorator = value; OnPropertyChanged("StepperOneLabelDecorator"); }
        }

        public WpfTextDecorator StepperTwoLabelDecorator
        {
            get { return _stepperTwoLabelDecorator; }
            set { _stepperTwoLabelDecorator = value; OnPropertyChanged("StepperTwoLabelDecorator"); }
        }

        public WpfTextDecorator DualStepperSettingsLabelDecorator
        {
            get { return _dualStepperSettingsLabelDecorator; }
            set { _dualStepperSettingsLabelDecorator = value; OnPropertyChanged("DualStepperSettingsLabelDecorator"); }
        }

        public WpfTextDecorator IntegrationTimeTextDecorator
        {
            get { return _integrationTimeTextDecorator; }
            set { _integrationTimeTextDecorator = value; OnPropertyChanged("IntegrationTimeTextDecorator"); }
        }
        public double DualStepperIntegrationTime
        {
            get { return _dualStepperIntegrationTime; }
            set { _dualStepperIntegrationTime = value; OnPropertyChanged("DualStepperIntegrationTime"); }
        }

        public WpfCheckBoxWithLabelDecorator DualStepperContinuousMode
        {
            get { return _dualStepperContinuousMode; }
            set { _dualStepperContinuousMode = value; OnPropertyChanged("DualStepperContinuousMode"); }
        }

        public int LaserPower
        {
            get { return _laserPower; }
            set { _laserPower = value; OnPropertyChanged("LaserPower"); }
        }

        public WpfTextDecorator LaserPowerTextDecorator
        {
            get { return _laserPowerTextDecorator; }
            set { _laserPowerTextDecorator = value; OnPropertyChanged("LaserPowerTextDecorator"); }
        }

        #endregion

        /// <summary>
        /// Every decorator is built before any value is loaded, because the load steps write into
        /// CheckBoxDecorator instances that must already exist. Handlers are attached last.
        /// </summary>
        private void InitializeUi(DualStepperSettings dualStepperSettings)
        {
            DualStepperOnDecorator = new WpfCheckBoxWithLabelDecorator()
            {
                TextDecorator = { Text = "Dual Stepper On", FontWeight = FontWeights.SemiBold },
            };

            StepperOneSpinDecorator = new WpfCheckBoxWithLabelDecorator()
            {
                TextDecorator = { Text = "Spin Mode", FontWeight = FontWeights.SemiBold }
            };

            StepperTwoSpinDecorator = new WpfCheckBoxWithLabelDecorator()
            {
                TextDecorator = { Text = "Spin Mode", FontWeight = FontWeights.SemiBold }
            };

            JumpToModeDecorator = new WpfCheckBoxWithLabelDecorator()
            {
                TextDecorator = { Text = "Jump To Mode", FontWeight = FontWeights.SemiBold }
            };

            LaserPowerTextDecorator = new WpfTextDecorator()
            {
                Text = "Laser Power",
                FontWeight = FontWeights.SemiBold
            };

            DualStepperContinuousMode = new WpfCheckBoxWithLabelDecorator()
            {
                TextDecorator = { Text = "Focus Mode", FontWeight = FontWeights.SemiBold }
            };

            // Focus mode starts hidden whatever ContinuousMode was loaded as; only the handlers
            // show it.
            DualStepperContinuousMode.CheckBoxDecorator.Visibility = Visibility.Collapsed;
            DualStepperContinuousMode.TextDecorator.Visibility = Visibility.Collapsed;

            DualStepperSettingsLabelDecorator = new WpfTextDecorator()
            {
                Text = "Dual Stepper Settings",
                FontWeight = FontWeights.Bold,
                FontSize = 14
            };

            IntegrationTimeTextDecorator = new WpfTextDecorator()
            {
                Text = "Integration Time",
                FontWeight = FontWeights.SemiBold
            };

            StartPositionOneDecorator = new WpfTextDecorator()
            {
                Text = "Start Step",
                FontWeight = FontWeights.SemiBold
            };

            EndPositionOneDecorator = new WpfTextDecorator()
            {
                Text = "End Step",
                FontWeight = FontWeights.SemiBold
            };

            StartPositionTwoDecorator = new WpfTextDecorator()
            {
                Text = "Start Step",
                FontWeight = FontWeights.SemiBold
            };
            EndPositionTwoDecorator = new WpfTextDecorator()
            {
                Text = "End Step",
                FontWeight = FontWeights.SemiBold
            };



            StepperOneLabelDecorator = new WpfTextDecorator()
            {
                Text = "Stepper One",
                FontWeight = FontWeights.SemiBold
            };

            // This replaces the SemiBold set in the initializer, so the stepper label ends up
            // Bold; the same happens for stepper two.
            StepperOneLabelDecorator.FontWeight = FontWeights.Bold;


            StepperTwoLabelDecorator = new WpfTextDecorator()
            {
                Text = "Stepper Two",
                FontWeight = FontWeights.SemiBold
            };

            StepperTwoLabelDecorator.FontWeight = FontWeights.Bold;

            // IsChecked is assigned here before any handler is attached, so the linking rules do
            // not run for the loaded values. Loaded spin and jump-to flags change neither step
            // enabling nor focus visibility until the user toggles a box.
            StepperOneStartPosition = dualStepperSettings.StepperOneStartPosition;
            StepperOneEndPosition = dualStepperSettings.StepperOneEndPosition;
            StepperTwoStartPosition = dualStepperSettings.StepperTwoStartPosition;
            StepperTwoEndPosition = dualStepperSettings.StepperTwoEndPosition;
            DualStepperOnDecorator.CheckBoxDecorator.IsChecked = dualStepperSettings.DualStepperOn;
            StepperOneSpinDecorator.CheckBoxDecorator.IsChecked = dualStepperSettings.StepperOneSpinMode;
            StepperTwoSpinDecorator.CheckBoxDecorator.IsChecked = dualStepperSettings.StepperTwoSpinMode;
            JumpToModeDecorator.CheckBoxDecorator.IsChecked = dualStepperSettings.JumpToMode;
            DualStepperIntegrationTime = dualStepperSettings.IntegrationTime;
            DualStepperContinuousMode.CheckBoxDecorator.IsChecked = dualStepperSettings.ContinuousMode;
            LaserPower = dualStepperSettings.LaserPower;
            // Step entry starts enabled for both steppers even if the loaded spin flags are true,
            // because the spin handlers have not run.
            StepperOneStepsEnabled = true;
            StepperTwoStepsEnabled = true;

            // The handlers react to any PropertyChanged from these checkbox decorators, not only
            // to IsChecked. Each one recomputes from the current checkbox state, so running it
            // repeatedly gives the same result. Without these subscriptions the spin and jump-to
            // rules would not apply.
            JumpToModeDecorator.CheckBoxDecorator.PropertyChanged += CheckBoxDecoratorOnPropertyChanged;
            StepperOneSpinDecorator.CheckBoxDecorator.PropertyChanged += SpinOneCheckBoxChanged;
            StepperTwoSpinDecorator.CheckBoxDecorator.PropertyChanged += SpinTwoCheckBoxChanged;
        }

        /// <summary>
        /// Spin mode and step entry exclude each other for stepper two. A checked spin box disables
        /// its step fields, and an unchecked one enables them.
        /// </summary>
        private void SpinTwoCheckBoxChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            StepperTwoStepsEnabled = !StepperTwoSpinDecorator.CheckBoxDecorator.IsChecked;
        }

        /// <summary>
        /// Spin one pulls stepper two into spin mode and locks its checkbox, so spin one cannot be
        /// on while spin two is off. Focus mode is shown while spin one is checked.
        /// </summary>
        private void SpinOneCheckBoxChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (StepperOneSpinDecorator.CheckBoxDecorator.IsChecked)
            {
                // If the decorator raises PropertyChanged for this, SpinTwoCheckBoxChanged runs
                // and also disables stepper two's step fields.
                StepperTwoSpinDecorator.CheckBoxDecorator.IsChecked = true;
                StepperTwoSpinDecorator.CheckBoxDecorator.Enabled = false;

                StepperOneStepsEnabled = false;
                DualStepperContinuousMode.CheckBoxDecorator.Visibility = Visibility.Visible;
                DualStepperContinuousMode.TextDecorator.Visibility = Visibility.Visible;
            }
            else
            {
                // Unchecking spin one unlocks spin two but leaves it checked; the user must clear
                // it separately.
                StepperTwoSpinDecorator.CheckBoxDecorator.Enabled = true;
                StepperOneStepsEnabled = true;
                // Focus mode stays available while jump-to is checked, since jump-to also shows
                // it. Otherwise it is hidden and unchecked, so that a hidden box is not saved as
                // on.
                if (!JumpToModeDecorator.CheckBoxDecorator.IsChecked)
                {
                    DualStepperContinuousMode.CheckBoxDecorator.Visibility = Visibility.Collapsed;
                    DualStepperContinuousMode.TextDecorator.Visibility = Visibility.Collapsed;
                    DualStepperContinuousMode.CheckBoxDecorator.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Jump-to mode relabels the end field as a single target position and turns both spin
        /// modes off. Clearing spin one here runs SpinOneCheckBoxChanged, which leaves focus mode
        /// as it is while jump-to mode is checked.
        /// </summary>
        private void CheckBoxDecoratorOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (JumpToModeDecorator.CheckBoxDecorator.IsChecked)
            {
                EndPositionOneDecorator.Text = "Position";
                EndPositionTwoDecorator.Text = "Position";
                // Trace with spin one on and jump-to checked: clearing spin one runs its handler,
                // which unlocks spin two and re-enables stepper one's steps while keeping focus
                // visible. Clearing spin two then re-enables stepper two's steps, and focus mode
                // is shown.
                StepperOneSpinDecorator.CheckBoxDecorator.IsChecked = false;
                StepperTwoSpinDecorator.CheckBoxDecorator.IsChecked = false;
                DualStepperContinuousMode.CheckBoxDecorator.Visibility = Visibility.Visible;
                DualStepperContinuousMode.TextDecorator.Visibility = Visibility.Visible;
            }
            else
            {
                // Unchecking jump-to hides and clears focus mode without looking at spin one.
                // Focus mode is therefore hidden even if spin one was checked after jump-to was
                // set.
                EndPositionOneDecorator.Text = "End Step";
                EndPositionTwoDecorator.Text = "End Step";
                DualStepperContinuousMode.CheckBoxDecorator.Visibility = Visibility.Collapsed;
                DualStepperContinuousMode.TextDecorator.Visibility = Visibility.Collapsed;
                DualStepperContinuousMode.CheckBoxDecorator.IsChecked = false;
            }
        }

        /// <summary>
        /// Writes the current state into the caller's object in place, field by field, with no
        /// validation. ContinuousMode is read from the focus checkbox whether or not it is visible,
        /// so a value loaded while the box starts hidden is saved back unchanged.
        /// </summary>
        public void SaveCurrentDualStepperSettings(DualStepperSettings dualStepperSettings)
        {

            dualStepperSettings.StepperOneStartPosition = StepperOneStartPosition;
            dualStepperSettings.StepperOneEndPosition = StepperOneEndPosition;
            dualStepperSettings.StepperTwoStartPosition = StepperTwoStartPosition;
            dualStepperSettings.StepperTwoEndPosition = StepperTwoEndPosition;
            dualStepperSettings.DualStepperOn = DualStepperOnDecorator.CheckBoxDecorator.IsChecked;
            dualStepperSettings.StepperOneSpinMode = StepperOneSpinDecorator.CheckBoxDecorator.IsChecked;
            dualStepperSettings.StepperTwoSpinMode = StepperTwoSpinDecorator.CheckBoxDecorator.IsChecked;
            dualStepperSettings.JumpToMode = JumpToModeDecorator.CheckBoxDecorator.IsChecked;
            dualStepperSettings.IntegrationTime = DualStepperIntegrationTime;
            dualStepperSettings.ContinuousMode = DualStepperContinuousMode.CheckBoxDecorator.IsChecked;
            dualStepperSettings.LaserPower = LaserPower;
        }
    }
}
