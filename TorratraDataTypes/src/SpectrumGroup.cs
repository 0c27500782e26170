/*
 * Named, observable group of SpectrumItem objects that hands out child ids and keeps Count in step
 * with its Spectra collection. Most setters raise PropertyChanged only on a real change, with the
 * property name supplied by CallerMemberName, while GroupName and Count raise it on every accepted
 * set. AddChild, RemoveChildWithId and ClearSpectra are the paths that refresh Count. The group
 * name is sanitized, and some reserved names are protected from renaming.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;


namespace Torratra.DataTypes
{
    public class SpectrumGroup : INotifyPropertyChanged
    {
        private string _groupName;
        private string _groupFilePath;
        private bool _enabled;
        private bool _protected;
        private bool _local;
        private bool _modified;
        private string _description;
        private bool _checked;
        private int _count;

        /// <summary>
        /// The GroupName setter ignores a null or empty groupName, so that case leaves the name
        /// null. Enabled, Protected and Modified start false.
        /// </summary>
        public SpectrumGroup(int groupId = -1, string groupName = "New_Group", string groupFilePath = "N/A", bool local = true)
        {
            Id = groupId;
            GroupName = groupName;
            GroupFilePath = groupFilePath;
            Local = local;

            Spectra = new ObservableCollection<SpectrumItem>();
            ChildIdentifierCounter = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds the next id that AddChild will hand out. It only grows: removals and ClearSpectra
        /// do not rewind it, so ids are never reused.
        /// </summary>
        public int ChildIdentifierCounter
        {
            get;
            set;
        }

        public bool IsChecked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Count is not computed from Spectra but cached and refreshed by the add, remove and clear
        /// methods. Replacing Spectra through its setter leaves Count at its old value.
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }

            set
            {
                _count = value;
                OnPropertyChanged();
            }
        }

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                // Rules, checked in order: empty input is ignored; a group already named
                // Recent_Acquisitions or Averages can never be renamed; a group that already has a
                // name cannot take Recent_Acquisitions, although the first assignment made by the
                // constructor can.
                if (string.IsNullOrEmpty(value))
                    return;
                if (_groupName == "Recent_Acquisitions" || _groupName == "Averages")
                    return;
                if (!string.IsNullOrEmpty(_groupName) && value == "Recent_Acquisitions")
                    return;

                // The value is stored first and then cleaned. Each listed character, including
                // space, tab and newline, becomes an underscore, and the result is cut to 64
                // characters. For example, "My Group (2)" becomes "My_Group__2_".
                _groupName = value;

                string[] bannedChar = { "\\", @"'", "\"", "`", "<", ">", "|", ";", " ", "\x009", "\x00A", "(", ")", "[", "]", "?", "#", "$", "^", "&", "*", "=" };
                for (var i = 0; i < bannedChar.ToList().Count(); ++i)
                {
                    _groupName = _groupName.Replace(bannedChar[i], "_");
                }

                if (_groupName.Length > 64)
                    _groupName = _groupName.Substring(0, 64);
                OnPropertyChanged();
            }
        }

        public string GroupFilePath
        {
            get { return _groupFilePath; }
            set
            {
                if (_groupFilePath != value)
                {
                    _groupFilePath = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Protected
        {
            get { return _protected; }
            set
            {
                if (_protected != value)
                {
                    _protected = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Local
        {
            get { return _local; }
            set
            {
                if (_local != value)
                {
                    _local = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Modified
        {
            get { return _modified; }
            set
            {
                if (_modified != value)
                {
                    _modified = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Id
        {
            get;
            set;
        }

        public ObservableCollection<SpectrumItem> Spectra
        {
            get;
            set;
        }

        /// <summary>
        /// Ignores null. Otherwise it stamps the item with the next id and with this group as
        /// Parent before adding it. For example, three adds on a new group give ids 0, 1 and 2 and
        /// leave both ChildIdentifierCounter and Count at 3.
        /// </summary>
        public void AddChild(SpectrumItem spectrumItem)
        {
            if (spectrumItem == null)
                return;
            spectrumItem.Id = (ChildIdentifierCounter);
            ChildIdentifierCounter++;
            spectrumItem.Parent = this;

            Spectra.Add(spectrumItem);
            Count = Spectra.Count;
        }

        public void RemoveChildWithId(int spectrumItemId)
        {
            // Returns unchanged when the group is empty or has never issued an id, or when the id
            // is negative or above the counter.
            if (Spectra == null ||
                ChildIdentifierCounter <= 0 ||
                Spectra.Count <= 0
                )
                return;

            if (spectrumItemId < 0 ||
                spectrumItemId > ChildIdentifierCounter)
                return;

            // Ids from AddChild are unique, so at most one item matches and is removed.
            for (var i = 0; i < Spectra.Count; i++)
            {
                if (Spectra[i].Id == spectrumItemId)
                {
                    Spectra.RemoveAt(i);
                    Count = Spectra.Count;
                }
            }
        }

        /// <summary>
        /// Empties the collection and sets Count to 0 but keeps ChildIdentifierCounter, so later
        /// adds continue the numbering.
        /// </summary>
        public void ClearSpectra()
        {
            if (Spectra == null)
                return;
            Spectra.Clear();
            Count = Spectra.Count;
        }
    }
}
