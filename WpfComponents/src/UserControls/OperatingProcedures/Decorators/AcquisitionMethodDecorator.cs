/*
 * Holds the settings of an AcquisitionMethod as properties that raise change notifications, so a
 * view can bind to them and edit them. SetAcquisitionSettings copies values in, and
 * GetAcquisitionMethod builds a new AcquisitionMethod from the current values. Two flags are
 * derived on load and never saved themselves: MultiAcquisition comes from Count, and Delay comes
 * from DelayTime. When saving, Delay decides whether DelayTime is written, and toggling
 * MultiAcquisition rewrites Count.
 */
using System;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Helpers;

namespace WpfComponents.UserControls.OperatingProcedures.Decorators
{
    public class AcquisitionMethodDecorator : ViewModelBase
    {
        public AcquisitionMethodDecorator()
        {
            // Loading a fresh AcquisitionMethod means the field initializers below are overwritten
            // at construction by that type's own values.
            SetAcquisitionSettings(new AcquisitionMethod());
        }
        public AcquisitionMethodDecorator(AcquisitionMethod acquisitionMethod)
        {
            SetAcquisitionSettings(acquisitionMethod);
        }

        /// <summary>
        /// A null argument throws a NullReferenceException on the first property read, before any
        /// field changes.
        /// </summary>
        public void SetAcquisitionSettings(AcquisitionMethod acquisitionMethod)
        {
            AutoIntegration = acquisitionMethod.AutoIntegration;
            IntegrationTime = acquisitionMethod.IntegrationTime;
            LaserPower = acquisitionMethod.LaserPower;
            Reference = acquisitionMethod.Reference;
            // The MultiAcquisition setter also sets Count to 2 or 1, so Count must be assigned
            // after this line to keep the real value.
            MultiAcquisition = acquisitionMethod.Count > 1 ? true : false;
            // The tolerance treats near-zero delays as off: for DelayTime 0.0000005, Delay becomes
            // false, so GetAcquisitionMethod would save 0 even though DelayTime still holds the
            // small value.
            Delay = Math.Abs(acquisitionMethod.DelayTime) < 0.000001 ? false : true;
            DelayTime = acquisitionMethod.DelayTime;
            Raster = acquisitionMethod.Raster;
            Count = acquisitionMethod.Count;            
        }
        public AcquisitionMethod GetAcquisitionMethod()
        {
            AcquisitionMethod am = new AcquisitionMethod();
            am.AutoIntegration = AutoIntegration;
            // The value narrows from double to float here, so digits beyond float precision are
            // dropped on save.
            am.IntegrationTime = (float)IntegrationTime;
            am.LaserPower = LaserPower;
            am.Reference = Reference;
            // DelayTime is saved as zero when Delay is off.
            am.DelayTime = Delay ? (float)DelayTime : 0f;
            am.Raster = Raster;
            am.Count = Count;
            return am;
        }

        private bool _autoIntegration;
        public bool AutoIntegration
        {
            get { return _autoIntegration; }
            set
            {
                _autoIntegration = value;
                OnPropertyChanged("AutoIntegration");
            }
        }

        private double _integrationTime = 0.02;
        public double IntegrationTime
        {
            get { return _integrationTime; }
            set
            {
                _integrationTime = value;
                OnPropertyChanged("IntegrationTime");
            }
        }

        private int _laserPower = 5;
        public int LaserPower
        {
            get { return _laserPower; }
            set
            {
                _laserPower = value;
                OnPropertyChanged("LaserPower");
            }
        }

        private bool _reference;
        public bool Reference
        {
            get { return _reference; }
            set
            {
                _reference = value;
                OnPropertyChanged("Reference");
            }
        }

        private bool _multiAcquisition;
        public bool MultiAcquisition
        {
            get { return _multiAcquisition; }
            set
            {
                _multiAcquisition = value;
                // Turning multi-acquisition on or off resets Count. For example, a loaded Count of
                // 5 becomes 2 when the flag is set to true again.
                Count = _multiAcquisition ? 2 : 1;
                OnPropertyChanged("MultiAcquisition");
            }
        }

        private bool _delay;
        public bool Delay
        {
            get { return _delay; }
            set
            {
                _delay = value;
                OnPropertyChanged("Delay");
            }
        }

        private double _delayTime;
        public double DelayTime
        {
            get { return _delayTime; }
            set
            {
                _delayTime = value;
                OnPropertyChanged("DelayTime");
            }
        }

        private bool _raster;
        public bool Raster
        {
            get { return _raster; }
            set
            {
                _raster = value;
                OnPropertyChanged("Raster");
            }
        }

        private int _count;
        public int Count
        {
            get { return _count; }
            set
            {
                _count = value;
                OnPropertyChanged("Count");
            }
        }
    }
}
