/*
 * Dispatch control for the service portal view; its context must be an AlphaViewModel. Entering
 * opens the portal through that view model, and leaving is never refused.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class ServicePortalDispatchControl : WpfDispatchControlBase
    {
        public ServicePortalDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int)ViewIndexes.SERVICE_PORTAL_VIEW;
        }

        public override bool BeforeLaunch()
        {
            ((AlphaViewModel)_dataContext).OpenServicePortal();
            // Nothing from OpenServicePortal is checked, so the switch proceeds. Because the
            // dispatcher calls BeforeLaunch even when this view is already current, reselecting it
            // opens the portal again.
            return true;
        }

        public override bool CanLeave()
        {
            // no restrictions right now
            return true;
        }

        public override bool BeforeLeave()
        {
            return true;
        }
    }
}
