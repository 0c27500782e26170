/*
 * Dispatch control for the login view; all three guards return true, so the dispatcher never
 * refuses switching to or from it.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class LoginDispatchControl : WpfDispatchControlBase
    {
        public LoginDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int)ViewIndexes.LOGIN_VIEW;
        }

        public override bool BeforeLaunch()
        {
            //do nothing has been done
            return true;
        }

        public override bool CanLeave()
        {
            //do nothing needed
            return true;
        }

        public override bool BeforeLeave()
        {
            //do nothing needed
            return true;
        }
    }
}
