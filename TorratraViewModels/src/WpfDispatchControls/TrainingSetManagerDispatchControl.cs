/*
 * Dispatch controls for the training-set manager and viewer views. The manager allows every
 * switch. The viewer's context must be a TrainingSetManagerViewModel, and it can be left only when
 * Close on it returns true.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class TrainingSetManagerDispatchControl : WpfDispatchControlBase
    {
        public TrainingSetManagerDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int)ViewIndexes.TRAINING_SET_MANAGER_VIEW;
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

    public class TrainingSetViewerDispatchControl : WpfDispatchControlBase
    {
        public TrainingSetViewerDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int)ViewIndexes.TRAINING_SET_VIEWER_VIEW;
        }

        public override bool BeforeLaunch()
        {
            // alles prima? Dann Ok;
            return true;
        }

        public override bool CanLeave()
        {
            // Called as the leave check; false keeps the viewer current, and the target's
            // BeforeLaunch does not run.
            return ((TrainingSetManagerViewModel)_dataContext).Close();
        }

        public override bool BeforeLeave()
        {
            return true;
        }
    }
}
