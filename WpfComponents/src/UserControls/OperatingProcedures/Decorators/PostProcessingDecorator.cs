/*
 * Presents smoothing, baseline removal and a named custom subtraction as bindable properties.
 * SetPostProcessingSettings loads them from a PostProcessing, and GetPostProcessing writes them
 * into a new one. The list of subtraction intensities is carried in a field with no property, so
 * the view can bind to its name but not to its values.
 */
using System.Collections.Generic;
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Helpers;

namespace WpfComponents.UserControls.OperatingProcedures.Decorators
{
    public class PostProcessingDecorator : ViewModelBase
    {
        private bool _smooth;
        private bool _baseline;
        private string _customSubtractionName;
        private List<float> _customSubtractionIntensities;

        public PostProcessingDecorator()
        {
            SetPostProcessingSettings(new PostProcessing());
        }

        public PostProcessingDecorator(PostProcessing postProcessing)
        {
            SetPostProcessingSettings(postProcessing);
        }

        /// <summary>
        /// A null argument throws NullReferenceException at the first read. The intensities list is
        /// assigned by reference, so this object and the source share one list instance.
        /// </summary>
        public void SetPostProcessingSettings(PostProcessing postProcessing)
        {
            Smooth = postProcessing.Smooth;
            Baseline = postProcessing.Baseline;
            CustomSubtractionName = postProcessing.CustomSubtractionName;
            _customSubtractionIntensities = postProcessing.CustomSubtraction;
        }

        public PostProcessing GetPostProcessing()
        {
            // The new object receives that same list reference, so changes made to the list
            // through the result also change the list this decorator holds.
            var postProcessing = new PostProcessing
            {
                Baseline = Baseline,
                Smooth = Smooth,
                CustomSubtractionName = CustomSubtractionName,
                CustomSubtraction = _customSubtractionIntensities
            };

            return postProcessing;
        }

        #region View Exposed Properties
        public bool Smooth
        {
            get => _smooth;
            set
            {
                _smooth = value;
                OnPropertyChanged(nameof(Smooth));
            }
        }

        public bool Baseline
        {
            get => _baseline;
            set
            {
                _baseline = value;
                OnPropertyChanged(nameof(Baseline));
            }
        }

        public string CustomSubtractionName
        {
            get => _customSubtractionName;
            set
            {
                _customSubtractionName = value;
                OnPropertyChanged(nameof(CustomSubtractionName));
            }
        }
        #endregion
    }
}
