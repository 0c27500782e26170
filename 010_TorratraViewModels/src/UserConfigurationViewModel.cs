using Controllers;
using Torratra.Helpers;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The data context of the user configuration window, which the administrator opens.
    /// </summary>
    public class UserConfigurationViewModel : ViewModelBase
    {
        public UserConfigurationViewModel(ComplianceController complianceController)
        {
            ComplianceController = complianceController;
        }

        public ComplianceController ComplianceController { get; }
    }
}
