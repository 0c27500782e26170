/*
 * Dispatch control for the sync summary view; its context must be a SyncSummaryViewModel. Entering
 * is always allowed. Leaving needs CanLeaveSync to be true and then SyncFinishLeave to succeed,
 * checked in that order by the dispatcher.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class SyncSummaryDispatchControl : WpfDispatchControlBase
    {
        public SyncSummaryDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int)ViewIndexes.SYNC_SUMMARY_VIEW;
        }

        public override bool BeforeLaunch()
        {
            // alles prima? Dann Ok;
            return true;
        }

        public override bool CanLeave()
        {
            return ((SyncSummaryViewModel)_dataContext).CanLeaveSync;
        }

        public override bool BeforeLeave()
        {
            // Runs only after CanLeaveSync was true; a false result keeps the summary current.
            return ((SyncSummaryViewModel)_dataContext).SyncFinishLeave();
        }
    }
}
