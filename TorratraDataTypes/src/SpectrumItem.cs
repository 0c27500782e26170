/*
 * Observable record of one acquired or loaded spectrum: its intensity values, the instrument
 * settings and readings it was taken with, sample identifiers, reference and display data, and
 * library matches in Correlations. Almost every setter raises PropertyChanged, and the item can
 * point back to the SpectrumGroup that holds it. Instances come from three constructors, one of
 * which copies another item, or from explicit conversions from number lists. Implicit conversions
 * turn an item back into number lists, and ToSample maps it onto a compliance Sample. Intensities
 * and Correlations are created lazily, so their getters never return null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torratra.Common;

namespace Torratra.DataTypes
{
    public sealed class SpectrumItem : INotifyPropertyChanged
    {
        private string _name;
        private DateTime _acquireDateTime;
        private string _serialNum;

        private string _batchId;
        private string _lotId;
        private string _casId;
        private string _comment;
        private List<float> _intensities;
        private List<float> _refIntensities;

        private float _matchScore;
        private ObservableCollection<CorrelationItem> _correlations;

        private double _intTime;
        private int _firstWavenumber;
        private bool _autoInt;
        private bool _referencing;
        private bool _calibrated;
        private List<double> _calParameters;
        private bool _baselined;
        private float _gaussSigma;
        private float _gaussThreshold;
        private int _laserPwr;
        private int _wavelength;
        private float _ldTemp;
        private float _pcbTemp;
        private int _averages;
        private int _bins;
        private DateTime _lastCalDateTime;
        private string _path;

        private string _sourceLibrary;
        private List<float> _displayIntensities;
        private bool _checked;
        private bool _local;
        private bool _protected;
        private SpectrumGroup _parent;
        private int _id;
        private string _firmwareVersion;
        private int _resolutionFactor;
        private float _itemp;

        /// <summary>
        /// Name goes through the sanitizing setter before Parent is assigned, so the parent is not
        /// marked Modified. Passing parent only sets the back-reference; the item is not added to
        /// the group's Spectra. RefIntensities and CalParameters stay null, and a resolutionfactor
        /// below 1 becomes 1.
        /// </summary>
        public SpectrumItem(int itemId = -1, SpectrumGroup parent = null, int resolutionfactor = 1)
        {
            Id = itemId;
            Name = "Spectrum";
            Path = "N/A";
            Parent = parent;

            ResolutionFactor = resolutionfactor;

            _correlations = new ObservableCollection<CorrelationItem>();
            DisplayIntensities = new List<float>();
            Intensities = new List<float>();
        }

        /// <summary>
        /// Copies every property and puts lists into new List instances, so later edits to one
        /// item's lists do not affect the other. Correlations gets a new collection that holds the
        /// same CorrelationItem objects. Parent is shared but the copy is not added to it, and Id
        /// is copied, so two items can carry the same Id.
        /// </summary>
        public SpectrumItem(SpectrumItem oldSpectrum)
        {
            // With a null source nothing is assigned. DisplayIntensities, RefIntensities and
            // CalParameters then remain null, while Intensities and Correlations read as empty
            // through their lazy getters.
            if (oldSpectrum != null)
            {
                Parent = oldSpectrum.Parent;
                IsChecked = false;

                Protected = oldSpectrum.Protected;
                Local = oldSpectrum.Local;

                // Parent is already set at this point, so assigning Name marks Parent.Modified
                // true whenever the source has a parent. A blank source name arrives as "Spectra"
                // through its getter.
                Name = oldSpectrum.Name;
                IntTime = oldSpectrum.IntTime;
                SerialNum = oldSpectrum.SerialNum; ;
                FirmwareVersion = oldSpectrum.FirmwareVersion; ;
                AcquireDateTime = oldSpectrum.AcquireDateTime;
                Path = oldSpectrum.Path;
                // A null Comment on the source becomes an empty string here.
                Comment = oldSpectrum.Comment;
                FirstWavenumber = oldSpectrum.FirstWavenumber;
                ResolutionFactor = oldSpectrum.ResolutionFactor < 1 ? 1 : oldSpectrum.ResolutionFactor;

                Intensities = oldSpectrum.Intensities != null &&
                              oldSpectrum.Intensities.Any()
                    ? new List<float>(oldSpectrum.Intensities)
                    : new List<float>();
                DisplayIntensities = oldSpectrum.DisplayIntensities != null &&
                                     oldSpectrum.DisplayIntensities.Any()
                    ? new List<float>(oldSpectrum.DisplayIntensities)
                    : new List<float>();

                Calibrated = oldSpectrum.Calibrated;

                BatchId = oldSpectrum.BatchId; ;
                LotId = oldSpectrum.LotId; ;
                CasId = oldSpectrum.CasId; ;

                _correlations = oldSpectrum.Correlations != null
                    ? new ObservableCollection<CorrelationItem>(oldSpectrum.Correlations)
                    : new ObservableCollection<CorrelationItem>();

                // Unlike a fresh item, a copy always ends up with non-null RefIntensities and
                // CalParameters, using empty lists when the source had none.
                RefIntensities = oldSpectrum.RefIntensities != null
                    ? new List<float>(oldSpectrum.RefIntensities)
                    : new List<float>();

                MatchScore = oldSpectrum.MatchScore;
                AutoInt = oldSpectrum.AutoInt;
                Referencing = oldSpectrum.Referencing;
                CalParameters = oldSpectrum.CalParameters != null
                    ? new List<double>(oldSpectrum.CalParameters)
                    : new List<double>();
                Baselined = oldSpectrum.Baselined;
                GaussSigma = oldSpectrum.GaussSigma;
                GaussThreshold = oldSpectrum.GaussThreshold;
                LaserPwr = oldSpectrum.LaserPwr;
                Wavelength = oldSpectrum.Wavelength;

                LdTemp = oldSpectrum.LdTemp;
                PcbTemp = oldSpectrum.PcbTemp;
                Averages = oldSpectrum.Averages;
                Bins = oldSpectrum.Bins;
                LastCalDateTime = oldSpectrum.LastCalDateTime;
                SourceLibrary = oldSpectrum.SourceLibrary;
                Id = oldSpectrum.Id;
                VCOMM_ProcessorSequence = oldSpectrum.VCOMM_ProcessorSequence;

                LaserPwrLevel = oldSpectrum.LaserPwrLevel;
                ITemp = oldSpectrum.ITemp;
            }
        }

        /// <summary>
        /// Leaves Name, Path and ResolutionFactor unset. Name then reads as "Spectra", Path as
        /// null, and ResolutionFactor as 1 through the clamping getter.
        /// </summary>
        public SpectrumItem()
        {
            DisplayIntensities = new List<float>();
            Intensities = new List<float>();
            _correlations = new ObservableCollection<CorrelationItem>();
        }

        public SpectrumGroup Parent
        {
            get { return _parent; }
            // Only sets the back-reference. It does not add the item to, or remove it from, any
            // group's Spectra.
            set
            {
                _parent = value;
                OnPropertyChanged();
            }
        }

        public bool IsChecked
        {
            get { return _checked; }
            set
            {
                _checked = value;
                OnPropertyChanged();
            }
        }

        public bool Protected
        {
            get { return _protected; }
            set
            {
                _protected = value;
                OnPropertyChanged();
            }
        }

        public bool Local
        {
            get { return _local; }
            set
            {
                _local = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get
            {
                // Reading a null, empty or whitespace-only name stores "Spectra" and returns it.
                if (string.IsNullOrEmpty(_name) || string.IsNullOrWhiteSpace(_name))
                {
                    _name = "Spectra";
                }

                return _name;
            }
            set
            {
                // Null and empty values are ignored, but a whitespace-only value is accepted and
                // cleaned, so "  " becomes "__". The same characters as in SpectrumGroup.GroupName
                // become underscores, with no length limit, and a parent group is flagged
                // Modified.
                if (string.IsNullOrEmpty(value))
                    return;

                _name = value;

                string[] bannedChar = { "\\", @"'", "\"", "`", "<", ">", "|", ";", " ", "\x009", "\x00A", "(", ")", "[", "]", "?", "#", "$", "^", "&", "*", "=" };
                for (var i = 0; i < bannedChar.ToList().Count(); ++i)
                {
                    _name = _name.Replace(bannedChar[i], "_");
                }
                if (Parent != null)
                    Parent.Modified = true;
                OnPropertyChanged();
            }
        }

        public double IntTime
        {
            get { return _intTime; }
            set
            {
                _intTime = value;
                OnPropertyChanged();
            }
        }

        public string SerialNum
        {
            get { return _serialNum; }
            set
            {
                _serialNum = value;
                OnPropertyChanged();
            }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                _firmwareVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain auto-property: like LaserPwrLevel, setting it raises no PropertyChanged.
        /// </summary>
        public string VCOMM_ProcessorSequence
        {
            get;
            set;
        }

        public DateTime AcquireDateTime
        {
            get { return _acquireDateTime; }
            set
            {
                _acquireDateTime = value;
                OnPropertyChanged();
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                OnPropertyChanged();
            }
        }

        public string Comment
        {
            get
            {
                return _comment;
            }
            set
            {
                // Null is stored as an empty string without raising PropertyChanged. Longer text
                // keeps its first 256 characters, so a 300-character comment loses its last 44.
                if (value == null)
                {
                    _comment = "";
                    return;
                }

                _comment = value.Length > 256 ? value.Substring(0, 256) : value;
                OnPropertyChanged();
            }
        }

        public int FirstWavenumber
        {
            get { return _firstWavenumber; }
            set
            {
                _firstWavenumber = value;
                OnPropertyChanged();
            }
        }

        public int ResolutionFactor
        {
            get
            {
                // Both the getter and the setter clamp to at least 1, so setting 0 or -5 stores 1.
                return _resolutionFactor < 1 ? 1 : _resolutionFactor;
            }
            set
            {
                _resolutionFactor = value > 0 ? value : 1;
                OnPropertyChanged();
            }
        }

        public List<float> Intensities
        {
            // The list is created on first read if it is null, so setting null is allowed and the
            // next read yields a new empty list. Assigning a list raises no separate change for
            // IntensitiesCount.
            get { return _intensities ?? (_intensities = new List<float>()); }
            set
            {
                _intensities = value;
                OnPropertyChanged();
            }
        }

        public List<float> DisplayIntensities
        {
            // There is no lazy creation here, so this can return null, for example on an item
            // copied from null.
            get { return _displayIntensities; }
            set
            {
                _displayIntensities = value;
                OnPropertyChanged();
            }
        }

        public bool Calibrated
        {
            get { return _calibrated; }
            set
            {
                _calibrated = value;
                OnPropertyChanged();
            }
        }

        public string BatchId
        {
            get { return _batchId; }
            set
            {
                _batchId = value;
                OnPropertyChanged();
            }
        }

        public string LotId
        {
            get { return _lotId; }
            set
            {
                _lotId = value;
                OnPropertyChanged();
            }
        }

        public string CasId
        {
            get { return _casId; }
            set
            {
                _casId = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<CorrelationItem> Correlations
        {
            // Read-only reference. Matches are changed by editing the collection itself, which
            // raises its own CollectionChanged events.
            get { return _correlations ?? (_correlations = new ObservableCollection<CorrelationItem>()); }
        }

        public List<float> RefIntensities
        {
            get { return _refIntensities; }
            set
            {
                _refIntensities = value;
                OnPropertyChanged();
            }
        }

        public float MatchScore
        {
            get { return _matchScore; }
            set
            {
                _matchScore = value;
                OnPropertyChanged();
            }
        }

        public bool AutoInt
        {
            get { return _autoInt; }
            set
            {
                _autoInt = value;
                OnPropertyChanged();
            }
        }

        public bool Referencing
        {
            get { return _referencing; }
            set
            {
                _referencing = value;
                OnPropertyChanged();
            }
        }

        public List<double> CalParameters
        {
            get { return _calParameters; }
            set
            {
                _calParameters = value;
                OnPropertyChanged();
            }
        }

        public bool Baselined
        {
            get { return _baselined; }
            set
            {
                _baselined = value;
                OnPropertyChanged();
            }
        }

        public float GaussSigma
        {
            get { return _gaussSigma; }
            set
            {
                _gaussSigma = value;
                OnPropertyChanged();
            }
        }

        public float GaussThreshold
        {
            get { return _gaussThreshold; }
            set
            {
                _gaussThreshold = value;
                OnPropertyChanged();
            }
        }

        public int LaserPwr
        {
            get { return _laserPwr; }
            set
            {
                _laserPwr = value;
                OnPropertyChanged();
            }
        }

        public int LaserPwrLevel
        {
            get;
            set;
        }

        public int Wavelength
        {
            get { return _wavelength; }
            set
            {
                _wavelength = value;
                OnPropertyChanged();
            }
        }

        public float LdTemp
        {
            get { return _ldTemp; }
            set
            {
                _ldTemp = value;
                OnPropertyChanged();
            }
        }

        public float ITemp
        {
            get { return _itemp; }
            set
            {
                _itemp = value;
                OnPropertyChanged();
            }
        }

        public float PcbTemp
        {
            get { return _pcbTemp; }
            set
            {
                _pcbTemp = value;
                OnPropertyChanged();
            }
        }

        public int Averages
        {
            get { return _averages; }
            set
            {
                _averages = value;
                OnPropertyChanged();
            }
        }

        public int IntensitiesCount
        {
            // Always reports the live Intensities count. Assigning any value only raises
            // PropertyChanged, which listeners can use as a refresh signal.
            get { return Intensities.Count; }
            set
            {
                OnPropertyChanged();
            }
        }

        public int Bins
        {
            get { return _bins; }
            set
            {
                _bins = value;
                OnPropertyChanged();
            }
        }

        public DateTime LastCalDateTime
        {
            get { return _lastCalDateTime; }
            set
            {
                _lastCalDateTime = value;
                OnPropertyChanged();
            }
        }

        public string SourceLibrary
        {
            get { return _sourceLibrary; }
            set
            {
                _sourceLibrary = value;
                OnPropertyChanged();
            }
        }

        public int Id
        {
            get { return _id; }
            set
            {
                // Unlike most setters here, it raises PropertyChanged only when the value actually
                // changes.
                if (value == _id)
                    return;

                _id = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Converts each int to float, sets FirstWavenumber to 0, and leaves every other field at
        /// the parameterless-constructor defaults. A null list throws ArgumentNullException from
        /// Select.
        /// </summary>
        public static explicit operator SpectrumItem(List<int> listInts)
        {
            return new SpectrumItem
            {
                Intensities = listInts.Select(i => (float)i).ToList(),
                FirstWavenumber = 0
            };
        }

        /// <summary>
        /// Each double is narrowed to float, so precision is lost and values beyond float range,
        /// such as 1e40, become infinity.
        /// </summary>
        public static explicit operator SpectrumItem(List<double> listdoubles)
        {
            return new SpectrumItem
            {
                Intensities = listdoubles.Select(i => (float)i).ToList(),
                FirstWavenumber = 0
            };
        }

        /// <summary>
        /// Replaces the contents of the existing Intensities list in place instead of assigning a
        /// new list, so anyone holding that list sees the new values.
        /// </summary>
        public void CopyDoubles(double[] doubles)
        {
            Intensities.Clear();
            for (var i = 0; i < doubles.Length; i++)
            {
                Intensities.Add(((float)doubles[i]).CloneObject());
            }
        }

        /// <summary>
        /// Does the same in-place replacement from another item's values. Passing this item itself
        /// clears the list first and so leaves it empty.
        /// </summary>
        public void CopyIntensities(SpectrumItem spectrumItem)
        {
            Intensities.Clear();
            for (var i = 0; i < spectrumItem.Intensities.Count; i++)
            {
                Intensities.Add(spectrumItem.Intensities[i].CloneObject());
            }
        }

        /// <summary>
        /// A new compliance sample (new id, version 1) from this spectrum: its data, the
        /// instrument it came from, the settings it was taken with and its library matches.
        /// </summary>
        public Sample.Sample ToSample()
        {
            // Lists are copied, so the sample and this item do not share them. Name comes through
            // the getter, so a blank name goes in as "Spectra".
            var sample = new Sample.Sample
            {
                Name = Name,
                FirstWavenumber = FirstWavenumber,
                Intensities = Intensities != null ? new List<float>(Intensities) : new List<float>()
            };
            // Both times are converted to UTC before GlobalDateTime turns them into Unix time.
            // ToUniversalTime treats a DateTime of Unspecified kind as local time.
            sample.ComplianceMetaData.Created = new GlobalDateTime(AcquireDateTime.ToUniversalTime()).UnixTime;
            sample.SampleMetaData.LotId = LotId;
            sample.SampleMetaData.Comment = Comment;
            // Null reference data stays null in the sample rather than becoming an empty list.
            sample.SampleMetaData.ReferenceIntensities = RefIntensities != null ? new List<float>(RefIntensities) : null;
            sample.SampleSpectrometerData.SerialNumber = SerialNum;
            sample.SampleSpectrometerData.LastCalibrationDateTime = new GlobalDateTime(LastCalDateTime.ToUniversalTime()).UnixTime;
            sample.SampleSpectrometerData.LaserTemperature = LdTemp;
            sample.SampleSpectrometerData.ImagerTemperature = ITemp;
            sample.SampleSpectrometerData.PcbTemperature = PcbTemp;
            sample.SampleVersionData.MqxFoxCreekVersion = FirmwareVersion;
            // The AcquisitionMethod block has no new, so it sets properties on the object the new
            // OperatingProcedure already holds in AcquisitionMethod. IntTime is narrowed from
            // double to float.
            sample.OperatingProcedure = new OperatingProcedures.OperatingProcedure
            {
                AcquisitionMethod =
                {
                    IntegrationTime = (float)IntTime,
                    LaserPower = LaserPwr,
                    InternalAverages = Averages,
                    AutoIntegration = AutoInt,
                    Calibrated = Calibrated,
                    Reference = Referencing
                },
                PostProcessing = new OperatingProcedures.PostProcessing { Baseline = Baselined }
            };
            // Each correlation becomes a SampleResult with its own copy of intensities and its
            // match score. BatchId, CasId, Wavelength, Bins, GaussSigma, GaussThreshold,
            // CalParameters and DisplayIntensities are not carried into the sample.
            if (Correlations != null)
            {
                sample.Results = Correlations.Select(c => new Sample.SampleResult
                {
                    Name = c.Name,
                    Intensities = c.Intensities != null ? new List<float>(c.Intensities) : new List<float>(),
                    FirstWavenumber = c.FirstWavenumber,
                    SourceLibraryName = c.SourceLibrary,
                    ResultScore = c.MatchScore
                }).ToList();
            }
            return sample;
        }

        /// <summary>
        /// Unlike the int and double conversions, this does not copy the list: Intensities becomes
        /// the caller's list, so later changes to either show in both. A null list means
        /// Intensities is recreated empty on first read.
        /// </summary>
        public static explicit operator SpectrumItem(List<float> listfloats)
        {
            return new SpectrumItem
            {
                Intensities = listfloats,
                FirstWavenumber = 0
            };
        }

        /// <summary>
        /// Each value is truncated toward zero, so 12.7 gives 12 and -3.9 gives -3. A null item
        /// throws NullReferenceException here and in the other implicit conversions.
        /// </summary>
        public static implicit operator List<int>(SpectrumItem spectrumItem)
        {
            return spectrumItem.Intensities.Select(i => (int)i).ToList();
        }

        public static implicit operator List<double>(SpectrumItem spectrumItem)
        {
            return spectrumItem.Intensities.Select(i => (double)i).ToList();
        }

        /// <summary>
        /// Widens each float to double in a new array; the widening is exact.
        /// </summary>
        public static implicit operator double[](SpectrumItem spectrumItem)
        {
            var result = new double[spectrumItem.Intensities.Count];

            for (var i = 0; i < spectrumItem.Intensities.Count; i++)
            {
                result[i] = spectrumItem.Intensities[i];
            }
            return result;
        }

        /// <summary>
        /// Returns the live Intensities list, not a copy, so edits made through the result change
        /// this item.
        /// </summary>
        public static implicit operator List<float>(SpectrumItem spectrumItem)
        {
            return spectrumItem.Intensities;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method has no CallerMemberName attribute and every setter calls it without an
        /// argument, so each event carries a null property name. By INotifyPropertyChanged
        /// convention, that tells listeners any property may have changed.
        /// </summary>
        private void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
