/*
 * Holds the acquisition settings of an operating procedure, with a default for every property set
 * in the constructor. Copy then overwrites every property from another instance, the Guid
 * included. After Copy the target therefore takes on the source's identity as well as its
 * settings. Each value is passed through CloneObject except SmartTip, which is assigned directly.
 */
using Torratra.Common;
using System;


namespace Torratra.DataTypes.OperatingProcedures
{
    public class AcquisitionMethod
    {
        public AcquisitionMethod()
        {
            // Each new instance gets its own Guid, which lasts only until Copy replaces it with
            // the source's Guid.
            Guid = Guid.NewGuid();
            Name = "DefaultName";

            Calibrated = true;
            AutoIntegration = false;
            // MaxIntegrationTime still holds the default TimeSpan here. It is handed to
            // Extensions.Zero, and the result becomes the starting value.
            MaxIntegrationTime = Extensions.Zero(MaxIntegrationTime);
            // The default integration time is 200 milliseconds, kept in seconds.
            IntegrationTime = 0.2f;
            LaserPower = 1;
            InternalAverages = 1;
            Reference = true;
            ReferenceOnce = false;
            Count = 1;
            DelayTime = 0;
            DelayAfter = false;
            Raster = true;
            SmartTip = 0;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public bool Calibrated { get; set; }

        public bool AutoIntegration { get; set; }

        public TimeSpan MaxIntegrationTime { get; set; }

        /// <summary>
        /// Integration time in seconds.
        /// </summary>
        public float IntegrationTime { get; set; }

        public int LaserPower { get; set; }

        public int InternalAverages { get; set; }

        public bool Reference { get; set; }

        public bool ReferenceOnce { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// Delay between acquisitions in seconds.
        /// </summary>
        public double DelayTime { get; set; }

        public bool DelayAfter { get; set; }

        public bool Raster { get; set; }

        /// <summary>
        /// Tip code of the attachment the procedure needs; 0 accepts any tip.
        /// </summary>
        public int SmartTip { get; set; }

        /// <summary>
        /// The source must not be null: its first property read would throw a
        /// NullReferenceException. Nothing is returned, because the current instance is overwritten
        /// in place.
        /// </summary>
        public void Copy(AcquisitionMethod oldAcquisitionMethod)
        {
            // The Guid is copied too, so the target is not kept as a separate identity.
            Guid = oldAcquisitionMethod.Guid.CloneObject();
            Name = oldAcquisitionMethod.Name.CloneObject();
            Calibrated = oldAcquisitionMethod.Calibrated.CloneObject();
            AutoIntegration = oldAcquisitionMethod.AutoIntegration.CloneObject();
            MaxIntegrationTime = oldAcquisitionMethod.MaxIntegrationTime.CloneObject();
            IntegrationTime = oldAcquisitionMethod.IntegrationTime.CloneObject();
            LaserPower = oldAcquisitionMethod.LaserPower.CloneObject();
            InternalAverages = oldAcquisitionMethod.InternalAverages.CloneObject();
            Reference = oldAcquisitionMethod.Reference.CloneObject();
            ReferenceOnce = oldAcquisitionMethod.ReferenceOnce.CloneObject();
            Count = oldAcquisitionMethod.Count.CloneObject();
            DelayTime = oldAcquisitionMethod.DelayTime.CloneObject();
            DelayAfter = oldAcquisitionMethod.DelayAfter.CloneObject();
            Raster = oldAcquisitionMethod.Raster.CloneObject();
            // SmartTip is an int, and assigning a value type copies it anyway, so skipping
            // CloneObject gives the same result.
            SmartTip = oldAcquisitionMethod.SmartTip;
        }
    }
}
