/*
 * Dispatch controls for the operating-procedure manager and viewer views. The manager allows every
 * switch. The viewer's context must be an OperatingProceduresViewModel, and leaving it depends on
 * CanCancel.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class OpManagerDispatchControl : WpfDispatchControlBase
    {
        public OpManagerDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int) ViewIndexes.OP_MANAGER_VIEW;
        }

        public override bool BeforeLaunch()
        {
            // alles prima? Dann Ok;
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

    public class OpViewerDispatchControl : WpfDispatchControlBase
    {
        public OpViewerDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int) ViewIndexes.OP_VIEWER_VIEW;
        }

        public override bool BeforeLaunch()
        {
            // alles prima? Dann Ok;
            return true;
        }

        public override bool CanLeave()
        {
            // A false result stops the dispatcher before BeforeLeave and before the target's
            // BeforeLaunch, so the viewer stays current and SetControl reports false.
            return ((OperatingProceduresViewModel) _dataContext).CanCancel();
        }

        public override bool BeforeLeave()
        {
            return true;
        }
    }
}
