using Torratra.Helpers;

namespace Torratra.ViewModels
{
    /// <summary>
    /// The data context of the line scan window.
    /// </summary>
    public class LineControlViewModel : ViewModelBase
    {
    }
}
