/*
 * Mutable set of settings for two steppers and an acquisition: enable and on flags, jump mode and
 * a spin mode per stepper, start and end positions for each stepper, integration time, continuous
 * mode and laser power. Nothing here checks ranges or that a start position lies below its end,
 * and the constructor only seeds defaults.
 */
namespace Torratra.DataTypes
{
    public class DualStepperSettings
    {
        /// <summary>
        /// Defaults: every flag off, both steppers run from position 1 to position 20, integration
        /// time 0.2 and laser power 15.
        /// </summary>
        public DualStepperSettings()
        {
            DualStepperEnabled = false;
            DualStepperOn = false;
            JumpToMode = false;
            StepperOneSpinMode = false;
            StepperTwoSpinMode = false;
            StepperOneStartPosition = 1;
            StepperOneEndPosition = 20;
            StepperTwoStartPosition = 1;
            StepperTwoEndPosition = 20;
            IntegrationTime = 0.2;
            ContinuousMode = false;
            LaserPower = 15;
        }

        public bool DualStepperEnabled
        {
            get;
            set;
        }

        public bool DualStepperOn
        {
            get;
            set;
        }

        public bool JumpToMode
        {
            get;
            set;
        }

        public bool StepperOneSpinMode
        {
            get;
            set;
        }

        public bool StepperTwoSpinMode
        {
            get;
            set;
        }

        public int StepperOneStartPosition
        {
            get;
            set;
        }

        public int StepperOneEndPosition
        {
            get;
            set;
        }

        public int StepperTwoStartPosition
        {
            get;
            set;
        }

        public int StepperTwoEndPosition
        {
            get;
            set;
        }

        public double IntegrationTime
        {
            get;
            set;
        }

        public bool ContinuousMode
        {
            get;
            set;
        }

        public int LaserPower
        {
            get;
            set;
        }
    }
}
