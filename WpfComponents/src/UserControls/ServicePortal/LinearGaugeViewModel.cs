/*
 * Holds the state for one linear gauge: a title, units, the current value, an outer display span,
 * an inner range and a visibility flag. Each property setter stores its value and then calls
 * OnPropertyChanged with that property's name, even when the value is unchanged.
 */
namespace WpfComponents.UserControls.ServicePortal
{
    public class LinearGaugeViewModel : Torratra.Helpers.ViewModelBase
    {
        private string _title;
        private double _gaugeValue;
        private double _minDisplay;
        private double _maxDisplay;
        private double _minRange;
        private double _maxRange;
        private string _units;
        private bool _isVisible;

        /// <summary>
        /// Leaves every number at 0, both strings null and IsVisible false.
        /// </summary>
        public LinearGaugeViewModel()
        {
        }

        /// <summary>
        /// The float arguments are widened to double when stored.
        /// </summary>
        public LinearGaugeViewModel(string title, float minDisplay, float minRange, float maxRange, float maxDisplay, string units)
        {
            Title = title;
            // The chained assignment sets MinDisplay first and then GaugeValue to the same number,
            // so the gauge starts at its low end: for example, minDisplay 0 gives GaugeValue 0.
            GaugeValue = MinDisplay = minDisplay;
            MinRange = minRange;
            MaxRange = maxRange;
            MaxDisplay = maxDisplay;
            Units = units;

            // The gauge starts hidden until IsVisible is set to true.
            IsVisible = false;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); }
        }

        public double GaugeValue
        {
            get { return _gaugeValue; }
            // The value is stored as given and is not limited to the MinDisplay to MaxDisplay
            // span.
            set { _gaugeValue = value; OnPropertyChanged("GaugeValue"); }
        }

        public double MinDisplay
        {
            get { return _minDisplay; }
            set { _minDisplay = value; OnPropertyChanged("MinDisplay"); }
        }

        public double MaxDisplay
        {
            get { return _maxDisplay; }
            set { _maxDisplay = value; OnPropertyChanged("MaxDisplay"); }
        }

        public double MinRange
        {
            get { return _minRange; }
            set { _minRange = value; OnPropertyChanged("MinRange"); }
        }

        public double MaxRange
        {
            get { return _maxRange; }
            set { _maxRange = value; OnPropertyChanged("MaxRange"); }
        }

        public string Units
        {
            get { return _units; }
            set { _units = value; OnPropertyChanged("Units"); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; OnPropertyChanged("IsVisible"); }
        }
    }
}
