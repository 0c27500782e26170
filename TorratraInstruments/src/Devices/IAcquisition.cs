/*
 * Contract for running an acquisition on a device: laser control, setting up, starting and ending
 * a measurement, and device facts such as serial number, wavelength and laser powers. Its async
 * calls take an ERR and return a Task of ERR.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torratra.DataTypes;

namespace Torratra.Instruments.Devices
{
    public interface IAcquisition
    {        
                
        Task<ERR> LaserPowerOn(ERR err);
        Task<ERR> TerminateAcquisition(ERR err);
        Task<ERR> StartAcquisition(ERR err,bool matching);
        Task<ERR> InitiateAcquisition(ERR err, int laserPower, string rasterPower, bool referencing,
            bool calibrated, bool baselined, bool autoIntegration, int averages, int methodNumber, double integrationTime, double maxAutoIntegrationTime);

        int FirstWavenumber { get; set; }
        string SerialNumber { get; set; }        
        int Wavelength { get; set; }        
        List<int> Laserpwrs { get; set; }
        bool ReferenceFirst { get; set; }
        bool Continuous { get; set; }
        Task<ERR> LaserPowerOff(ERR arg);

        ERR RaserOff();

        Task<ERR> InterlockStatus(ERR arg);
    }
}
