/*
 * Dispatch control for the audit-trail view; its data context must be an EventViewModel. Entering
 * succeeds only if LoadEvents returns true. Leaving runs LeaveAuditTrail, and a false result keeps
 * the audit trail as the current view.
 */
using ComplianceWpf.ViewModels;

namespace Torratra.ViewModels.WpfDispatchControls
{
    public class AuditTrailDispatchControl : WpfDispatchControlBase
    {
        public AuditTrailDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int)ViewIndexes.AUDIT_TRAIL_VIEW;
        }

        public override bool BeforeLaunch()
        {
            // Also runs when the audit trail is requested while it is already current, so the
            // events are loaded again.
            return ((EventViewModel)_dataContext).LoadEvents();
        }

        public override bool CanLeave()
        {
            return true;
        }

        public override bool BeforeLeave()
        {
            return ((EventViewModel)_dataContext).LeaveAuditTrail();
        }
    }
}
