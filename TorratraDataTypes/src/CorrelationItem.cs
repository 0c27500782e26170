/*
 * Holds one spectrum's intensity values plus acquisition metadata and processing flags, and raises
 * PropertyChanged from its setters so bound views refresh. An instance comes from copying another
 * CorrelationItem or a SpectrumItem, each of which gets its own copy of the intensities, or from
 * an explicit cast of an int, double or float list; implicit casts turn an item back into such
 * lists. Intensities is created on first read so it is never returned as null. DisplayIntensities
 * rebuilds itself as a copy of Intensities whenever it is null or empty, so displayed data stays
 * separate from raw data until set explicitly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Torratra.DataTypes
{
    public sealed class CorrelationItem : INotifyPropertyChanged
    {
        private string _name;
        private DateTime _acquireDateTime;
        private string _serialNum;
        private string _comment;
        private List<float> _intensities;
        private float _matchScore;
        private double _intTime;
        private int _firstWavenumber;
        private bool _autoInt;
        private bool _referencing;
        private bool _calibrated;
        private bool _baselined;
        private int _wavelength;
        private string _path;
        private string _sourceLibrary;
        private List<float> _displayIntensities;
        private bool _checked;
        private bool _local;
        private bool _protected;
        private SpectrumItem _parent;
        private int _id;
        private string _firmwareVersion;

        /// <summary>
        /// Copies every value except Id, which stays 0; Parent refers to the same SpectrumItem,
        /// while the intensities go into a new list so edits to one item's data do not reach the
        /// other.
        /// </summary>
        public CorrelationItem(CorrelationItem oldCorrelation)
        {
            Name = oldCorrelation.Name;
            AcquireDateTime = oldCorrelation.AcquireDateTime;
            SerialNum = oldCorrelation.SerialNum;
            Comment = oldCorrelation.Comment;
            _intensities = new List<float>(oldCorrelation.Intensities);
            MatchScore = oldCorrelation.MatchScore;
            IntTime = oldCorrelation.IntTime;
            FirstWavenumber = oldCorrelation.FirstWavenumber;
            AutoInt = oldCorrelation.AutoInt;
            Referencing = oldCorrelation.Referencing;
            Calibrated = oldCorrelation.Calibrated;
            Baselined = oldCorrelation.Baselined;
            Wavelength = oldCorrelation.Wavelength;
            Path = oldCorrelation.Path;
            SourceLibrary = oldCorrelation.SourceLibrary;
            // Cleared rather than copied, so the first read rebuilds it from this item's copied
            // Intensities.
            DisplayIntensities = null;
            IsChecked = oldCorrelation.IsChecked;
            Local = oldCorrelation.Local;
            Protected = oldCorrelation.Protected;
            Parent = oldCorrelation.Parent;
            FirmwareVersion = oldCorrelation.FirmwareVersion;
        }

        /// <summary>
        /// Takes the spectrum's metadata and a copy of its intensities; MatchScore, Path, Parent,
        /// IsChecked and Id keep their defaults, and SourceLibrary becomes the text form of the
        /// spectrum's Parent.
        /// </summary>
        public CorrelationItem(SpectrumItem spectrumItem)
        {
            Name = spectrumItem.Name;
            AcquireDateTime = spectrumItem.AcquireDateTime;
            SerialNum = spectrumItem.SerialNum;
            Comment = spectrumItem.Comment;
            _intensities = new List<float>(spectrumItem.Intensities);
            IntTime = spectrumItem.IntTime;
            FirstWavenumber = spectrumItem.FirstWavenumber;
            AutoInt = spectrumItem.AutoInt;
            Referencing = spectrumItem.Referencing;
            Calibrated = spectrumItem.Calibrated;
            Baselined = spectrumItem.Baselined;
            Wavelength = spectrumItem.Wavelength;
            SourceLibrary = spectrumItem.Parent.ToString();
            Local = spectrumItem.Local;
            Protected = spectrumItem.Protected;
            FirmwareVersion = spectrumItem.FirmwareVersion;
        }
        /// <summary>
        /// Leaves every field at its default; Name then reads as "Correlation" and Intensities as
        /// an empty list.
        /// </summary>
        public CorrelationItem() { }


        public SpectrumItem Parent
        {
            get => _parent;
            set
            {
                _parent = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// True if the Correlation Item is highlighted green in the Library Browser
        /// </summary>
        public bool IsChecked
        {
            get => _checked;
            set
            {
                _checked = value;
                OnPropertyChanged();
            }
        }

        public bool Protected
        {
            get => _protected;
            set
            {
                _protected = value;
                OnPropertyChanged();
            }
        }

        public bool Local
        {
            get => _local;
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
                // Null, empty and whitespace-only names fall back to "Correlation", which is
                // stored in the field without raising PropertyChanged.
                if (string.IsNullOrEmpty(_name) || string.IsNullOrWhiteSpace(_name))
                {
                    _name = "Correlation";
                }
                return _name;
            }
            set
            {
                // Null or empty input is ignored, keeping the previous name, and raises no
                // notification.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                // Only spaces become underscores: "test sample 1" is stored as "test_sample_1",
                // and "  " becomes "__", so the getter's fallback no longer applies to it; tabs
                // are kept as they are.
                _name = value.Replace(' ', '_');
                OnPropertyChanged();
            }
        }

        public double IntTime
        {
            get => _intTime;
            set
            {
                _intTime = value;
                OnPropertyChanged();
            }
        }

        public string SerialNum
        {
            get => _serialNum;
            set
            {
                _serialNum = value;
                OnPropertyChanged();
            }
        }

        public string FirmwareVersion
        {
            get => _firmwareVersion;
            set
            {
                _firmwareVersion = value; 
                OnPropertyChanged();
            }
        }
        public DateTime AcquireDateTime
        {
            get => _acquireDateTime;
            set
            {
                _acquireDateTime = value;
                OnPropertyChanged();
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                _path = value;
                OnPropertyChanged();
            }
        }

        public string Comment
        {
            get => _comment;
            set
            {
                // Null stores an empty string and returns without notifying listeners.
                if (value == null)
                {
                    _comment = "";
                    return;
                }
                // Caps the text at 256 characters: a 300-character comment keeps only its first
                // 256.
                _comment = value.Length > 256 ? value.Substring(0, 256) : value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The first wavenumber in plot
        /// </summary>
        public int FirstWavenumber
        {
            get => _firstWavenumber;
            set
            {
                _firstWavenumber = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The raw data of the CorrelationItem
        /// </summary>
        public List<float> Intensities
        {
            // Creates and stores an empty list on first read, or after null was assigned, so
            // callers and IntensitiesCount never receive null.
            get => _intensities ?? (_intensities = new List<float>());
            set
            {
                _intensities = value;
                OnPropertyChanged();
            }
        }
        public List<float> DisplayIntensities
        {
            get
            {
                // A null or empty cache is replaced by a new copy of Intensities, so assigning an
                // empty list acts like clearing it; once filled, the cache does not follow later
                // changes to Intensities until it is cleared.
                if (_displayIntensities == null || !_displayIntensities.Any())
                {
                    _displayIntensities = new List<float>(Intensities);
                }
                return _displayIntensities;
            }
            set
            {
                _displayIntensities = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whether to Cal the Correlation
        /// </summary>
        public bool Calibrated
        {
            get => _calibrated;
            set
            {
                _calibrated = value;
                OnPropertyChanged();
            }
        }

        public float MatchScore
        {
            get => _matchScore;
            set
            {
                _matchScore = value;
                OnPropertyChanged();
            }
        }

        public bool AutoInt
        {
            get => _autoInt;
            set
            {
                _autoInt = value;
                OnPropertyChanged();
            }
        }

        public bool Referencing
        {
            get => _referencing;
            set
            {
                _referencing = value;
                OnPropertyChanged();
            }
        }

        public bool Baselined
        {
            get => _baselined;
            set
            {
                _baselined = value;
                OnPropertyChanged();
            }
        }

        public int Wavelength
        {
            get => _wavelength;
            set
            {
                _wavelength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads through Intensities, so a new item reports 0 rather than throwing.
        /// </summary>
        public int IntensitiesCount => Intensities.Count;

        public string SourceLibrary
        {
            get => _sourceLibrary;
            set
            {
                _sourceLibrary = value;
                OnPropertyChanged();
            }
        }

        public int Id
        {
            get => _id;
            set
            {
                // Unlike the other setters, assigning the current value again raises no
                // notification.
                if (value == _id) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No call site passes a name, so every event carries a null PropertyName, which WPF
        /// bindings treat as all properties having changed.
        /// </summary>
        private void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Each int becomes a float on a new item with FirstWavenumber 0; magnitudes above 2^24 can
        /// round, e.g. 16777217 becomes 16777216.
        /// </summary>
        public static explicit operator CorrelationItem (List<int> listInts)
        {
            var correlationItem = new CorrelationItem
            {
                Intensities = listInts.Select(i => (float)i).ToList(),
                FirstWavenumber = 0
            };
            return correlationItem;
        }


        /// <summary>
        /// Doubles are narrowed to float, so 0.1 becomes the nearest float and values beyond float
        /// range become infinity.
        /// </summary>
        public static explicit operator CorrelationItem(List<double> listdoubles)
        {
            var correlationItem = new CorrelationItem
            {
                Intensities = listdoubles.Select(i => (float)i).ToList(),
                FirstWavenumber = 0
            };
            return correlationItem;
        }
        /// <summary>
        /// Stores the given list itself, not a copy, so later changes to that list show up in the
        /// item's intensities and the reverse.
        /// </summary>
        public static explicit operator CorrelationItem(List<float> listfloats)
        {
            var correlationItem = new CorrelationItem
            {
                Intensities = listfloats,
                FirstWavenumber = 0
            };
            return correlationItem;
        }

        /// <summary>
        /// The cast truncates toward zero: 3.9 becomes 3 and -2.7 becomes -2.
        /// </summary>
        public static implicit operator List<int>(CorrelationItem correlationItem)
        {
            var data = correlationItem.Intensities.Select((i => (int)i)).ToList();
            return data;
        }

        /// <summary>
        /// Float to double widening is exact, so every value keeps its number.
        /// </summary>
        public static implicit operator List<double>(CorrelationItem correlationItem)
        {
            var data = correlationItem.Intensities.Select((i => (double)i)).ToList();
            return data;
        }
        /// <summary>
        /// Returns the item's own list, so changes to the result alter the item; on an item with no
        /// data it also creates and keeps that empty list.
        /// </summary>
        public static implicit operator List<float> (CorrelationItem correlationItem)
        {
            var data = correlationItem.Intensities;
            return data;
        }

    }
}
