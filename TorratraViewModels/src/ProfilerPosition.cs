/*
 * Bindable record of one profiler position, holding its number, location, integration time and a
 * lock flag. Each property raises PropertyChanged through ViewModelBase when set.
 */
using Torratra.Helpers;

namespace Torratra.ViewModels
{
    public class ProfilerPosition : ViewModelBase
    {
        private int _number;
        private int _location;
        private double _integrationTime;
        private bool _integrationLocked;
        
        public int Number
        {
            get { return _number; }
            set { _number = value; OnPropertyChanged("Number"); }
        }

        public int Location
        {
            get { return _location; }
            set { _location = value; OnPropertyChanged("Location"); }
        }

        public double IntegrationTime
        {
            get { return _integrationTime; }
            set { _integrationTime = value; OnPropertyChanged("IntegrationTime"); }
        }

        public bool IntegrationLocked
        {
            get { return _integrationLocked; }
            set { _integrationLocked = value; OnPropertyChanged("IntegrationLocked"); }
        }
        
        /// <summary>
        /// IntegrationLocked is not set here, so it starts false until a caller sets it. Each
        /// assignment below raises PropertyChanged before any listener can have subscribed.
        /// </summary>
        public ProfilerPosition(int number, int location, double integrationTime)
        {
            Number = number;
            Location = location;
            IntegrationTime = integrationTime;
        }
    }
}
