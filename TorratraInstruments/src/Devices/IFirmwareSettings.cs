/*
 * Contract for firmware settings whose async calls each return an ERR with a string, plus a
 * Response string.
 */
using System;
using System.Threading.Tasks;
using Torratra.DataTypes;

namespace Torratra.Instruments.Devices
{      
    public interface IFirmwareSettings
    {    
        Task<Tuple<ERR, string>> EepromUpdate(ERR err, string arg);
        Task<Tuple<ERR, string>> DeviceModel(ERR err, string arg);        
        string Response { get; set; }
    }   
}
