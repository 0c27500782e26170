/*
 * A dispatch control whose guards all return true, so switching to or away from it is never
 * refused. Its constructor does not set UcIndex, so Launch returns 0.
 */
namespace Torratra.ViewModels
{
    public class WpfDispatchControlGeneric : WpfDispatchControlBase
    {
        public WpfDispatchControlGeneric(string key, object dataContext)
        {
            Configure(key, dataContext);
        }

        public override bool BeforeLaunch()
        {
            return true;
        }

        public override bool CanLeave()
        {
            return true;
        }

        public override bool BeforeLeave()
        {
            return true;
        }
    }
}
