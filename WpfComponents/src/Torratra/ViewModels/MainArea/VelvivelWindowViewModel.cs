/*
 * MVVM Light view model with no state; PreferredConstructor marks this constructor for SimpleIoc.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;

namespace Torratra.ViewModels.MainArea
{
    public class VelvivelWindowViewModel : ViewModelBase
    {
        [PreferredConstructor]
        public VelvivelWindowViewModel()
        {

        }
    }
}
