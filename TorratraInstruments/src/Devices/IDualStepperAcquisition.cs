/*
 * Contract for stepper and raster control; steppers are picked by an int index, and each stepper
 * call returns a string.
 */
namespace Torratra.Instruments.Devices
{    
    public interface IDualStepperAcquisition
    {        
        string StepperDuo(bool on);
        string HomeStepper(int stepper);
        string StepStepper(int stepper, int position);
        string SpinStepper(int stepper, bool on);
        string QueryStepper(int stepper);
        void RasterOn();
        void RasterOff();
    }
}
