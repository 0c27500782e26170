/*
 * Holds one spectrum for binding and raises a change notification whenever UpdateProperties
 * replaces it or ClearAllProperties sets it to null.
 */
using Torratra.DataTypes;
using Torratra.Helpers;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The spectrum the spectral info window describes.
    /// </summary>
    public class SpectralInfoViewModel : ViewModelBase
    {
        private SpectrumItem _spectrumItem;

        public SpectrumItem SpectrumItem
        {
            get { return _spectrumItem; }
            // Private, so outside code changes the item only through UpdateProperties and
            // ClearAllProperties.
            private set
            {
                _spectrumItem = value;
                OnPropertyChanged(nameof(SpectrumItem));
            }
        }

        public void UpdateProperties(SpectrumItem spectrumItem)
        {
            SpectrumItem = spectrumItem;
        }

        public void ClearAllProperties()
        {
            SpectrumItem = null;
        }
    }
}
