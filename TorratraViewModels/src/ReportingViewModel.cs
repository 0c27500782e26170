/*
 * Declares an empty reporting view model with only a parameterless constructor.
 */
using Torratra.DataTypes;
using Torratra.Processing;

namespace Torratra.ViewModels
{
    class ReportingViewModel
    {
        // CONSTRUCTOR
        #region CONSTRUCTOR 
        public ReportingViewModel()
        {

        }
        #endregion
    }
}
