/*
 * Drives two steppers by index through text commands on the session and returns each raw reply
 * string. Steps and homing wait up to ten seconds, while queries and spin toggles use the
 * inherited QuickTimeout. Raster on and off catch and log any exception instead of passing it on.
 */
using Torratra.DataTypes;
using Torratra.Instruments.Connections;
using System;

namespace Torratra.Instruments.Devices
{
    internal class DualStepper : Mqx, IDualStepperAcquisition
    {
        private IComPortSession _session;
        public DualStepper(IComPortSession session) : base(session)
        {
            // The session is also kept here, and every stepper command goes through this field.
            _session = session;
        }

        public string QueryStepper(int stepper) { return _session.StandardTerminated(string.Format("stepper {0}", stepper), QuickTimeout).Raw; }
        public string SpinStepper(int stepper, bool on) { return _session.StandardTerminated(string.Format("stepper {0} {1}", stepper, on ? "on" : "off"), QuickTimeout).Raw; }
        public string StepStepper(int stepper, int steps) { return _session.StandardTerminated(string.Format("stepper {0} step {1}", stepper, steps), new TimeSpan(0, 0, 0, 10)).Raw; }
        public string HomeStepper(int stepper) { return _session.StandardTerminated(string.Format("stepper {0} home", stepper), new TimeSpan(0, 0, 0, 10)).Raw; }
        /// <summary>
        /// Steps stepper 0 and then stepper 1, each waiting for its own reply; the reply strings
        /// are dropped.
        /// </summary>
        public void JumpToSteppers(int stepsOne, int stepsTwo)
        {
            StepStepper(0, stepsOne);
            StepStepper(1, stepsTwo);
        }
        /// <summary>
        /// Switches each stepper on with its own command, while RasterOff uses the single duo
        /// command. An exception from the second call comes after the first command has already
        /// been sent.
        /// </summary>
        public void RasterOn()
        {
            try
            {
                SpinStepper(0, true);
                SpinStepper(1, true);
            }
            catch (Exception ex)
            {
                ERR err = new ERR(false);
                err.LogException(ex);
            }
        }
        public void RasterOff()
        {
            try
            {
                StepperDuo(false);
            }
            catch (Exception ex)
            {
                ERR err = new ERR(false);
                err.LogException(ex);
            }
        }
        /// <summary>
        /// Both branches send the duo command with a ten-second timeout and return its raw reply.
        /// </summary>
        public string StepperDuo(bool on) { return on ? _session.StandardTerminated("stepper duo on", new TimeSpan(0, 0, 0, 10)).Raw : _session.StandardTerminated("stepper duo off", new TimeSpan(0, 0, 0, 10)).Raw; }
    }
}
