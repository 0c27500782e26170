/*
 * Carries only a settable close command for the preferences window.
 */
using System.Windows.Input;


namespace Torratra.ViewModels
{
    public class PreferencesWindowViewModel
    {
        #region Public vars
        public ICommand CloseCommand { get; set; }
        #endregion
    }
}
