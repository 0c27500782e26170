/*
 * Declares stepper control where each call picks a stepper by integer: run and direction return
 * ERR directly, homing and stepping return it through a Task, and StepperInfo returns raster data.
 */
using System.Threading.Tasks;
using Torratra.DataTypes;
using Torratra.DataTypes.DeviceFactoryInformation;
using Torratra.Instruments.BridgeDevices.State_Objects;

namespace Torratra.Instruments.Devices
{
    public interface ILineScanStepper
    {
        Torratra.DataTypes.DeviceFactoryInformation.Raster StepperInfo();
        ERR StepperRun(int stepperSelection, bool onOff);
        Task<ERR> StepperHome(int stepperSelection);
        ERR StepperDirection(int stepperSelection, int direction);
        Task<ERR> StepperStep(int stepperSelection, int steps);
    }
}
