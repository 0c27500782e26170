/*
 * Decides from a processor code, the kind of device interface and the reported MQX and VCOMM
 * firmware versions whether firmware must be updated and which two firmware resources to use. The
 * method starts from a result that means "no update". It replaces that result with a flagged one
 * only when a Linux-type device reports a version below the thresholds for its family. For
 * unmatched codes or interface types it logs a warning and sets UnknownDevice on the error object
 * carried in the result.
 */
using Torratra.Common;
using Torratra.DataTypes;
using Torratra.Instruments.Devices;
using System;

namespace Torratra.Instruments.Firmware
{
    public static class FirmwareUpdateManager
    {
        /// <summary>
        /// Used as the logger name for every warning and exception this class writes.
        /// </summary>
        private const string _logger = "Torratra.Instruments.Firmware.FirmwareUpdateManager";

        /// <summary>
        /// Returns (error, update needed, MQX resource name, VCOMM resource name); every tuple
        /// built here carries the err that was passed in as Item1.
        /// </summary>
        public static Tuple<ERR, bool, string, string> FirmwareVersionManager(ERR err, Version mqxVersion, IOs deviceInterface, int processor, Version vcommVersion = null)
        {
            // Default result with no update and empty names; any path that does not replace it
            // returns exactly this.
            Tuple<ERR, bool, string, string> ret = new Tuple<ERR, bool, string, string>(err, false, string.Empty, string.Empty);

            try
            {
                // Codes 0 and 3, and any code outside 0 to 4, all end in the UnknownDevice warning
                // path.
                switch (processor)
                {
                    case 0:
                    {
                        SystemLogger.Warn(_logger, "FirmwareUpdateManager_Case:00");
                        ret.Item1.SetError(ErrorCodeEnum.UnknownDevice);
                        break;
                    }
                    
                    case 1:
                    {
                        // Profiler is tested only inside this Linux branch, so a Profiler
                        // interface that fails the Linux check falls to the warning below.
                        if (deviceInterface is Linux)
                        {
                            if (deviceInterface is Profiler)
                            {
                                // Either version being too old is enough: MQX 3.3 with VCOMM 0.39
                                // is flagged through the second test. When vcommVersion is left
                                // null, Version's comparison treats null as smaller, so the second
                                // test is false and only the MQX version decides.
                                if (mqxVersion < new Version(3, 3) || vcommVersion < new Version(0, 40))
                                {
                                    ret = new Tuple<ERR, bool, string, string>(err, true, "Torratra.Instruments.Firmware.Profiler.MQX.TorraTra_Vybrid.bin", "Torratra.Instruments.Firmware.Profiler.VCOMM.VCOMM_ProcessorCPP");
                                }
                            }
                            else
                            {
                                // Other Linux devices use a lower MQX threshold but a higher VCOMM
                                // threshold: MQX 2.78 is below 2.79, so it is flagged even with
                                // VCOMM 0.81 or later.
                                if (mqxVersion < new Version(2, 79) || vcommVersion < new Version(0, 81))
                                {
                                    ret = new Tuple<ERR, bool, string, string>(err, true, "Torratra.Instruments.Firmware.MQX_Vybrid.TorraTra_Vybrid.bin", "Torratra.Instruments.Firmware.Linux.VCOMM_ProcessorCPP");
                                }
                            }
                        }
                        else
                        {
                            SystemLogger.Warn(_logger, "FirmwareUpdateManager_Case:01");
                            ret.Item1.SetError(ErrorCodeEnum.UnknownDevice);
                        }
                        break;
                    }

                    case 2:
                    {
                        if (deviceInterface is Mqx)
                        {
                            if (mqxVersion < new Version(2, 35))
                            {
                                ret = new Tuple<ERR, bool, string, string>(err, false, string.Empty, string.Empty);
                            }
                        }
                        else
                        {
                            SystemLogger.Warn(_logger, "FirmwareUpdateManager_Case:02");
                            ret.Item1.SetError(ErrorCodeEnum.UnknownDevice);
                        }
                        break;
                    }

                    case 3:
                    {
                        SystemLogger.Warn(_logger, "FirmwareUpdateManager_Case:03");
                        ret.Item1.SetError(ErrorCodeEnum.UnknownDevice);
                        break;
                    }

                    case 4:
                    {
                        if (deviceInterface is MqxHandheld)
                        {
                            if (mqxVersion < new Version(2, 26))
                            {
                                ret = new Tuple<ERR, bool, string, string>(err, false, string.Empty, string.Empty);
                            }
                        }
                        else
                        {
                            SystemLogger.Warn(_logger, "FirmwareUpdateManager_Case:04");
                            ret.Item1.SetError(ErrorCodeEnum.UnknownDevice);
                        }
                        break;
                    }

                    default:
                    {
                        SystemLogger.Warn(_logger, "FirmwareUpdateManager_Case:'default'");
                        ret.Item1.SetError(ErrorCodeEnum.UnknownDevice);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller receives ret as it stood when
                // the exception was thrown.
                SystemLogger.Exception(_logger, "FirmwareUpdateManager", ex);
            }


            return ret;
        } // End FirmwareVersionManager

    }
}
