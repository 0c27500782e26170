namespace Torratra.ViewModels
{
    /// <summary>
    /// A main area view that MainAreaDispatch switches to by its key.
    /// </summary>
    public interface IWpfDispatchControl
    {
        /// <summary>
        /// The key SetControl selects this view by.
        /// </summary>
        string DispatchKey { get; }

        /// <summary>
        /// Sets the key; see WpfDispatchControlBase for the result.
        /// </summary>
        bool Configure(string key);

        /// <summary>
        /// Sets the data context and then the key.
        /// </summary>
        bool Configure(string key, object dataContext);

        /// <summary>
        /// Runs before the view is shown; false keeps the current view.
        /// </summary>
        bool BeforeLaunch();

        /// <summary>
        /// Asked before another view is shown; false keeps this one.
        /// </summary>
        bool CanLeave();

        /// <summary>
        /// Runs once leaving is allowed; false keeps this view.
        /// </summary>
        bool BeforeLeave();

        /// <summary>
        /// Returns the view index the main area shows.
        /// </summary>
        int Launch();
    }
}
