/*
 * Exposes the name, threshold, result count and region of interest of a Pearson setting as
 * properties that raise OnPropertyChanged on every set. SetSettings fills them from a Pearson, and
 * GetSettings builds a new Pearson from them through its four-argument constructor.
 */
using Torratra.DataTypes.OperatingProcedures;
using Torratra.Helpers;

namespace WpfComponents.UserControls.OperatingProcedures.Decorators
{
    public class PearsonDecorator : ViewModelBase
    {
        private double _threshold;
        private string _name;
        private int _resultsToDisplay;
        private Region _regionOfInterest;
        public PearsonDecorator()
        {
            SetSettings(new Pearson());
        }

        public PearsonDecorator(Pearson pearson)
        {
            SetSettings(pearson);
        }

        public double Threshold
        {
            get => _threshold;
            set
            {
                _threshold = value;
                OnPropertyChanged(nameof(Threshold));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int ResultsToDisplay
        {
            get => _resultsToDisplay;
            set
            {
                _resultsToDisplay = value;
                OnPropertyChanged(nameof(ResultsToDisplay));
            }
        }

        public Region RegionOfInterest
        {
            get => _regionOfInterest;
            set
            {
                _regionOfInterest = value;
                OnPropertyChanged(nameof(RegionOfInterest));
            }
        }

        /// <summary>
        /// There is no null check, so a null argument throws NullReferenceException on the first
        /// line. Name is read through the BaseModel type, which selects the member declared there
        /// even if Pearson declares its own Name.
        /// </summary>
        public void SetSettings(Pearson pearson)
        {
            Name = ((BaseModel)pearson).Name;
            Threshold = pearson.Threshold;
            ResultsToDisplay = pearson.ResultsToDisplay;
            RegionOfInterest = pearson.RegionOfInterest;
        }

        public Pearson GetSettings()
        {
            // Arguments are passed by position as name, threshold, result count and region.
            var pearson = new Pearson(Name, Threshold, ResultsToDisplay, RegionOfInterest);
            return pearson;
        }
    }
}
