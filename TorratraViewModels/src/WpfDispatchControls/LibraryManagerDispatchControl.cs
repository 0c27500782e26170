/*
 * Dispatch controls for the library manager and library viewer views. The manager allows every
 * switch. The viewer can be left only when Close on its LibraryManagerViewModel context returns
 * true; otherwise the dispatcher skips BeforeLeave and keeps the viewer current.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class LibraryManagerDispatchControl : WpfDispatchControlBase
    {
        public LibraryManagerDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int) ViewIndexes.LIBRARY_MANAGER_VIEW;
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

    public class LibraryViewerDispatchControl : WpfDispatchControlBase
    {
        public LibraryViewerDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int) ViewIndexes.LIBRARY_VIEWER_VIEW;
        }

        public override bool BeforeLaunch()
        {
            // alles prima? Dann Ok;
            return true;
        }

        public override bool CanLeave()
        {
            // Close runs during the leave check, before the target's BeforeLaunch, and its result
            // alone decides whether leaving continues.
            return  ((LibraryManagerViewModel) _dataContext).Close();
        }

        public override bool BeforeLeave()
        {
            return true;
        }
    }
}
