/*
 * Dispatch control for the sample view; all three guards return true, so switching to or from it
 * is never refused.
 */
namespace Torratra.ViewModels.WpfDispatchControls
{
    public class SampleDispatchControl : WpfDispatchControlBase
    {
        public SampleDispatchControl(string key, object dataContext)
        {
            Configure(key, dataContext);
            UcIndex = (int) ViewIndexes.SAMPLE_VIEW;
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
}
